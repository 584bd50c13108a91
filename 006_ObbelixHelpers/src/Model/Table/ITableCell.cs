/*
 * Declares a table cell that is linked to its data column.
 */
namespace Obbelix.Helpers.Model.Table
{
	public interface ITableCell
	{
		IDataTableColumn Column { get; }
	}
}
