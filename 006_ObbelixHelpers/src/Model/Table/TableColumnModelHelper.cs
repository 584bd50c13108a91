/*
 * Flattens trees of table columns, where group columns hold child columns, into lists chosen by a
 * filter. CreateRow builds one cell per data column, in the flattened order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Helpers.Model.Table
{
  public static class TableColumnModelHelper
  {
    public static IList<ITableCell> CreateRow(this IEnumerable<ITableColumn> columns)
    {
      return columns.DataColumns().Select((c) => c.CellFactory()).ToList();
    }

    public static IList<ITableColumn> FilterColumns(this IEnumerable<ITableColumn> columns, Func<ITableColumn, bool> filter)
    {
      var result = new List<ITableColumn>();
      Action<ITableColumn> visit = null;
      // Visits depth-first, parent before children. Children of a group are visited even when the
      // group itself fails the filter. Example: [A, G(B, C)] with only B and C matching gives [B,
      // C].
      visit = (column) =>
      {
        if (filter(column))
          result.Add(column);

        var group = column as IGroupTableColumn;
        if (group != null)
        {
          foreach (var child in group.Columns)
            visit(child);
        }
      };

      foreach (var column in columns)
        visit(column);

      return result;
    }

    public static IList<T> FilterColumns<T>(this IEnumerable<ITableColumn> columns)
      where T : ITableColumn
    {
      return columns.FilterColumns((c) => c is T).Select((t) => (T)t).ToList();
    }

    public static IList<IDataTableColumn> DataColumns(this IEnumerable<ITableColumn> columns)
    {
      return columns.FilterColumns((c) => c is IDataTableColumn).Cast<IDataTableColumn>().ToList();
    }
  }
}
