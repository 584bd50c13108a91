namespace Obbelix.Helpers.Model
{
	/// <summary>
	/// Контракт для имен, к коим привязываются иконки.
	/// </summary>
	public interface IIconicHeader
	{
		/// <summary>
		/// Content labels the item, IconKey names the icon bound to it.
		/// </summary>
		object Content { get; }
		string IconKey { get; }
	}
}
