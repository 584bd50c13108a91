namespace Obbelix.Helpers.Model.Table
{
	/// <summary>
	/// Marks a table column.
	/// </summary>
	public interface ITableColumn
	{
	}
}
