/*
 * Declares a table column that groups nested columns, and these may themselves be groups.
 */
using System.Collections.Generic;

namespace Obbelix.Helpers.Model.Table
{
	public interface IGroupTableColumn : ITableColumn
	{
		IEnumerable<ITableColumn> Columns { get; }
	}
}
