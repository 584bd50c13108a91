namespace Obbelix.Connections.Model {
	/// <summary>
	/// Marks the objects a provider hands out through its service locator.
	/// </summary>
	public interface IConnectionService {
	}
}
