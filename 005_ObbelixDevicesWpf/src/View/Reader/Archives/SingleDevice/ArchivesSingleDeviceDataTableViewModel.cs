/*
 * Backs a table of one device's archive data in which each row is a timestamp and holds one cell
 * per ordered parameter column. Rows can be looked up by exact time, by calendar day or by month.
 * CreateRow builds a row whose cells follow the current column order, but it does not add the row
 * to Rows. Changing Highlight repaints every row according to the chosen mode: no fill,
 * alternating stripes, or per-column bars scaled either to each value's place between the column's
 * minimum and maximum or to its change from the previous row. The Excel export writes the date and
 * the visible cells' text for each row, one worksheet row per table row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.DateRows;
using Obbelix.Helpers;


namespace Obbelix.Devices.Wpf.View.Reader.Archives.SingleDevice;


class ArchivesSingleDeviceDataTableViewModel : DataTableViewModel<DateColumn>
{


    public ObservableCollection<DateRow> Rows { get; } = new ObservableCollection<DateRow>();
    /// <summary>
    /// Every HighlightMode value, as the untyped Array that Enum.GetValues returns.
    /// </summary>
    public Array HighlightsModes { get; } = Enum.GetValues(typeof(HighlightMode));
    
    private HighlightMode highlight;

    /// <summary>
    /// Eighteen pale brushes built with hue i*20 for i from 0 to 17, saturation 0.25 and value 1.
    /// Parameter column p uses brush p % 18, so the nineteenth column reuses the first colour.
    /// </summary>
    private Brush[] highlightColors;

    public ArchivesSingleDeviceDataTableViewModel(IList<ParamDataInfo> parameters) : base(parameters)
    {
        // The date column is registered as the crossed header cell before any row exists, because
        // CreateRow passes CrossHeadColumn to every new DateRow.
        AddCrossedHeaderCell(new DateColumn());
        highlightColors = new Brush[18];
        for (int i = 0; i < highlightColors.Length; i++)
        {
            var color = MathHelper.HsvToColor(i * 20, 0.25, 1);
            highlightColors[i] = new SolidColorBrush(Color.FromRgb(color.Item1, color.Item2, color.Item3));
        }
    }

    /// <summary>
    /// Linear scans that return the first match or null. GetRowByDay ignores the time of day, and
    /// GetRowByMonth also ignores the day.
    /// </summary>
    public DateRow GetRowByDate(DateTime date) => Rows.FirstOrDefault(row => row.Date == date);
    public DateRow GetRowByDay(DateTime date) => Rows.FirstOrDefault(row =>
        row.Date.Year == date.Year && row.Date.Month == date.Month && row.Date.Day == date.Day);
    public DateRow GetRowByMonth(DateTime date) => Rows.FirstOrDefault(row =>
        row.Date.Year == date.Year && row.Date.Month == date.Month );

    
    /// <summary>
    /// Adds one ParameterDataCell per entry of OrderedParameterColumns, so a cell's position in
    /// ParametersCells matches its column's position in that order.
    /// </summary>
    public DateRow CreateRow(DateTime date)
    {
        var row = new DateRow(CrossHeadColumn!, date);
        foreach (var orderedParameterColumn in OrderedParameterColumns)
        {
            var cell = new ParameterDataCell(orderedParameterColumn);
            row.ParametersCells.Add(cell);
        }

        return row;
    }


    public HighlightMode Highlight
    {
        get => highlight;
        set
        {
            // UpdateHighlight runs only when Set reports a change, so setting the same mode again
            // does not repaint.
            if (Set(ref highlight, value))
            {
                UpdateHighlight();
            }
        }
    }

    /// <summary>
    /// Recomputes every fill and width from the current data and mode, so it can be called again
    /// after the rows or their values change.
    /// </summary>
    public void UpdateHighlight()
    {
        switch (highlight)
        {
            case HighlightMode.None:
                foreach (var dateRow in Rows)
                {
                    dateRow.Fill(Brushes.Transparent, 0);
                }
                break;
            case HighlightMode.Row:
                for (int i = 0; i < Rows.Count; i++)
                {
                    // Rows with even indexes stay transparent, and rows with odd indexes get a
                    // light blue fill.
                    Rows[i].Fill(i % 2 == 0 ? Brushes.Transparent : new SolidColorBrush(Color.FromRgb(191, 233, 255)), 1);
                }
                break;
            case HighlightMode.Ratio:
            {
                var parameters = OrderedParameterColumns.Select(column => column.ParamDataInfo).ToList();
                // The row headers are reset to zero width, so only the parameter cells show bars.
                foreach (var row in Rows.Select(row => row.Header)) row.HighlightWidth = 0;
                for (var p = 0; p < parameters.Count; p++)
                {
                    // This is a lazy query, so each foreach below walks Rows again and picks that
                    // parameter's cell from each row.
                    var cells = Rows.Select(row => row[parameters[p]]);
                    // Only numeric values are supported
                    if (parameters[p].Format is not NumericValueFormat format)
                    {
                        foreach (var cell in cells)
                        {
                            cell.HighlightWidth = 0;
                        }
                        continue;
                    }
                    // Finding min and max
                    var max = double.MinValue;
                    var min = double.MaxValue;
                    foreach (var cell in cells)
                    {
                        if (cell.Data is null) continue;
                        var value = format.ToDouble(cell.Data.Value);
                        if (value > max) max = value;
                        if (value < min) min = value;
                    }
                    // Setting colors and widths
                    var color = highlightColors[p % highlightColors.Length];
                    foreach (var cell in cells)
                    {
                        if (cell.Data is not null)
                        {
                            var value = format.ToDouble(cell.Data.Value);
                            if (!double.IsNaN(value))
                            {
                                cell.HighlightColor = color;
                                // Widths are scaled to the column's range. For example, the values
                                // 10, 15 and 20 give widths 0, 0.5 and 1. If all values are equal,
                                // max equals min and the width is 0.
                                cell.HighlightWidth = max > min ? (value - min) / (max - min) : 0;
                                continue;
                            }
                        }
                        cell.HighlightWidth = 0;
                    }
                }
                break;
            }
            case HighlightMode.Change:
            {
                var parameters = OrderedParameterColumns.Select(column => column.ParamDataInfo).ToList();
                foreach (var row in Rows.Select(row => row.Header)) row.HighlightWidth = 0;
                for (var p = 0; p < parameters.Count; p++)
                {
                    // The cells are materialized into a list so that neighbouring rows can be read
                    // by index.
                    var cells = Rows.Select(row => row[parameters[p]]).ToList();
                    // Only numeric values are supported
                    if (parameters[p].Format is not NumericValueFormat format)
                    {
                        foreach (var cell in cells)
                        {
                            cell.HighlightWidth = 0;
                        }
                        continue;
                    }
                    // Finding min and max
                    var max = double.MinValue;
                    var min = double.MaxValue;
                    // Only pairs in which both neighbouring values are present and not NaN count
                    // toward the largest absolute change between consecutive rows.
                    for (var i = 1; i < cells.Count; i++)
                    {
                        if (cells[i - 1].Data is null || cells[i].Data is null) continue;
                        var v1 = format.ToDouble(cells[i - 1].Data!.Value);
                        var v2 = format.ToDouble(cells[i].Data!.Value);
                        if (double.IsNaN(v1) || double.IsNaN(v2)) continue;
                        var value = Math.Abs(v1 - v2);
                        if (value > max) max = value;
                        if (value < min) min = value;
                    }
                    // Setting colors and widths
                    var color = highlightColors[p % highlightColors.Length];
                    // The cell at index i gets the width |v[i] - v[i-1]| / max. For example, the
                    // values 10, 14 and 12 give changes 4 and 2, so max is 4 and the widths are 1
                    // and 0.5. The first row has no predecessor and gets no bar from this loop.
                    for (var i = 1; i < cells.Count; i++)
                    {
                        if (cells[i - 1].Data is null)
                        {
                            // Without a previous value, neither this cell nor its predecessor can
                            // show a change.
                            cells[i - 1].HighlightWidth = 0;
                            cells[i].HighlightWidth = 0;
                            continue;
                        }
                        if (cells[i].Data is null)
                        {
                            cells[i].HighlightWidth = 0;
                            continue;
                        }
                        var v1 = format.ToDouble(cells[i - 1].Data!.Value);
                        var v2 = format.ToDouble(cells[i].Data!.Value);
                        if (double.IsNaN(v1) || double.IsNaN(v2))
                        {
                            cells[i - 1].HighlightWidth = 0;
                            cells[i].HighlightWidth = 0;
                            continue;
                        }
                        var value = Math.Abs(v1 - v2);
                        cells[i].HighlightColor = color;
                        cells[i].HighlightWidth = max > 0 ? value / max : 0;
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Only the cells of visible columns are cleared, and the rows themselves stay in Rows.
    /// </summary>
    public void Clear()
    {
        foreach (var row in Rows)
        {
            foreach (var cell in row.ParametersCells.Where(cell => cell.Column.IsVisible))
            {
                cell.Clear();
            }
        }
    }

    /// <summary>
    /// Writes the rows beginning at start, with the date first and then the text of each visible
    /// parameter cell in column order.
    /// </summary>
    protected override View.Internal.Coord ExportRowsToExcel(View.Internal.Coord start, ExcelWorksheet page)
    {
        int columnStart = start.Column;
        var cells = page.Cells;
        void DrawDataRow(DateRow row, View.Internal.Coord coord)
        {
            var text = cells[coord.Row, coord.Column];
            // The date is written as formatted text, not as an Excel date value.
            text.Value = row.Date.ToString("dd.MM.yy HH:mm:ss");
            View.Internal.ExcelHelper.SetCellStyle(text);
            coord.Column++;
            foreach (var cell in row.ParametersCells.Where(r => r.Column.IsVisible))
            {
                var parameterValue = cells[coord.Row, coord.Column];
                parameterValue.Value = cell.Text;
                View.Internal.ExcelHelper.SetCellStyle(parameterValue);
                coord.Column++;
            }
        }
        foreach (var row in Rows)
        {
            DrawDataRow(row, start);
            // Column is reset to the left edge after each row, so the next row starts aligned
            // whether or not DrawDataRow's column moves carried over to start.
            start.Row++; start.Column = columnStart;
        }
        // The returned coordinate is the row just below the last one written, at the starting
        // column. If Rows is empty, start comes back unchanged.
        return start;
    }
    

}
