/*
 * Declares a table column that creates its own cells through a factory method.
 */
namespace Obbelix.Helpers.Model.Table
{
	public interface IDataTableColumn : ITableColumn
	{
		ITableCell CellFactory();
	}
}
