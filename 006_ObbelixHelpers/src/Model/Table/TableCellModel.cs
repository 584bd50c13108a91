/*
 * Base for table cell view models bound to a required data column. Derived cells supply Text and
 * call DoDataChanged to announce that Text has changed.
 */
using System;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Helpers.Model.Table
{
  public abstract class TableCellModel : BaseViewModel, ITableCell
  {
    protected readonly IDataTableColumn column;

    protected TableCellModel(IDataTableColumn column)
    {
      if (column == null)
        throw new ArgumentNullException("column");

      this.column = column;
    }

    public abstract string Text { get; }

    public IDataTableColumn Column
    {
      get { return column; }
    }

    protected virtual void DoDataChanged()
    {
      DoPropertyChanged("Text");
    }
  }
}
