/*
 * Declares storage that reads and writes untyped values through an indexer keyed by TKey.
 */
namespace Obbelix.Helpers.Model
{
	public interface ITypeValueStorage<TKey>
	{
		object this[TKey index] { get; set; }
	}
}
