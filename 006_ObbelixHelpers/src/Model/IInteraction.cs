namespace Obbelix.Helpers.Model
{
	/// <summary>
	/// An interaction built by a factory; it keeps the factory it came from.
	/// </summary>
	public interface IInteraction
	{
		IInteractionFactory SourceFactory { get; }
	}
}
