using System.Windows.Input;

namespace Obbelix.Helpers.Model
{
	/// <summary>
	/// Контракт для имен, к коим привязываются иконки.
	/// </summary>
	public interface IIconicHeader
	{
		/// <summary>
		/// Name and Description label the item an icon is bound to.
		/// </summary>
		string Name { get; }
		string Description { get; }
		ICommand HelpCommand { get; }
	}
}
