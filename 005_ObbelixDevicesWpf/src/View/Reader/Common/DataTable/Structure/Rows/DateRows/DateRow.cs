/*
 * Row of parameter cells under a date header cell; the indexer finds a cell by parameter Id, and
 * Fill applies one highlight to the header and every cell.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.DateRows
{
    internal class DateRow
    {
        public DateRow(DateColumn headerColumn, System.DateTime date)
        {
            Header = new DateRowHeaderCell(headerColumn, date);
        }

        public List<ParameterDataCell> ParametersCells { get; } = new List<ParameterDataCell>();

        public DateRowHeaderCell Header { get; }

        public System.DateTime Date => Header.Date;

        /// <summary>
        /// Matches on Id rather than object identity and returns null when no cell has that
        /// parameter.
        /// </summary>
        public ParameterDataCell this[ParamDataInfo parameter] =>
            ParametersCells.FirstOrDefault(cell => cell.Parameter.Id == parameter.Id);

        /// <summary>
        /// Width defaults to 1 and must stay within 0 to 1, as HighlightWidth requires. A null
        /// brush throws before any cell changes.
        /// </summary>
        public void Fill(Brush brush, double width = 1)
        {
            if (brush == null) { throw new System.ArgumentNullException(nameof(brush)); }
            
            Header.HighlightColor = brush;
            Header.HighlightWidth = width;

            foreach (var cell in ParametersCells)
            {
                cell.HighlightColor = brush;
                cell.HighlightWidth = width;
            }
        }
    }

    /// <summary>
    /// Header cell of a date row; setting Date raises a change notification.
    /// </summary>
    internal class DateRowHeaderCell : BaseCell<DateColumn>
    {
        public DateRowHeaderCell(DateColumn column, System.DateTime date) : base(column)
        {
            Date = date;
        }
        private System.DateTime date;

        public System.DateTime Date
        {
            get => date;
            set => Set(ref date, value);
        }
    }
}
