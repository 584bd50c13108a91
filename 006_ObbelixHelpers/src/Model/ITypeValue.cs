namespace Obbelix.Helpers.Model
{
	/// <summary>
	/// Marks a key whose stored value has the type TValue (see TypeValueStorageHelper).
	/// </summary>
	public interface ITypeValue<TValue>
	{
	}
}
