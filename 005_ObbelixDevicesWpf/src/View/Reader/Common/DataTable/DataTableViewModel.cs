/*
 * Builds a header tree of group and parameter columns from a parameter list, keeps column
 * visibility in step with collection change events, and writes the table to an Excel worksheet.
 * The constructor fills Columns and the leaf order in OrderedParameterColumns.
 * AddCrossedHeaderCell must then put the corner cell at index 0, because the header export titles
 * the first sheet column from CrossHeadColumn and skips Columns[0]. ExportToExcel asks for a path,
 * writes the header, hands the first data row to the subclass's ExportRowsToExcel, and saves the
 * package.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;
using Obbelix.Wpf.Themes.Controls.Dialogs.Message;
using Color = System.Drawing.Color;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable
{
    internal abstract class DataTableViewModel<TCrossedCell> : BaseViewModel
        where TCrossedCell : CrossedCell
    {
        /// <summary>
        /// Maps each parameter to its leaf column so visibility changes can find it; filled once by
        /// CreateTableHeader, where a duplicate parameter makes Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<ParamDataInfo, ParameterColumn> parameters = new Dictionary<ParamDataInfo, ParameterColumn>();

        /// <summary>
        /// Top-level columns in display order; groups hold their children in ChildColumns, and
        /// AddCrossedHeaderCell places the corner cell at index 0.
        /// </summary>
        public List<BaseColumn> Columns { get; } = new List<BaseColumn>();

        /// <summary>
        /// Leaf parameter columns in left-to-right order, found by a depth-first walk of the header
        /// tree.
        /// </summary>
        protected List<ParameterColumn> OrderedParameterColumns { get; } = new List<ParameterColumn>();

        public DataTableViewModel(IList<ParamDataInfo> parameters)
        {
            CreateTableHeader(parameters);
        }
        public TCrossedCell? CrossHeadColumn { get; private set; }

        /// <summary>
        /// Hides the columns of removed items and shows the columns of added items; a null OldItems
        /// or NewItems counts as empty. Hiding runs first, so an item in both lists ends visible. A
        /// parameter with no column throws KeyNotFoundException.
        /// </summary>
        public void ChangeTableColumnsVisibility(NotifyCollectionChangedEventArgs e)
        {
            foreach (var deletedParameter in e.OldItems?.Cast<ParamDataInfo>() ?? new List<ParamDataInfo>(0))
            {
                if (!parameters.TryGetValue(deletedParameter, out var parameterColumn))
                    throw new KeyNotFoundException("Попытка изменить состояние колонки, не существующей в таблице.");
                parameterColumn.IsVisible = false;
            }

            foreach (var deletedParameter in e.NewItems?.Cast<ParamDataInfo>() ?? new List<ParamDataInfo>(0))
            {
                if (!parameters.TryGetValue(deletedParameter, out var parameterColumn))
                    throw new KeyNotFoundException("Попытка изменить состояние колонки, не существующей в таблице.");
                parameterColumn.IsVisible = true;
            }
        }

        /// <summary>
        /// Stores the corner cell and puts it before all other top-level columns, where the Excel
        /// header export expects it.
        /// </summary>
        public void AddCrossedHeaderCell(TCrossedCell column)
        {
            CrossHeadColumn = column;
            Columns.Insert(0, column);
        }

        private void CreateTableHeader(IList<ParamDataInfo> parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // A group column appears where the first parameter needing it appears; later
            // parameters with the same group object join it through this lookup.
            var parentColumns = new Dictionary<ParamGroupInfo, GroupColumn>();
            foreach (var info in parameters)
            {
                GroupColumn? parentColumn = null;
                ICollection<BaseColumn> columns = Columns;
                // Parents are taken in the order GetParents yields them, each nested inside the
                // previous one, so the first becomes a top-level column and the parameter lands in
                // the innermost group's children; with no parents it goes straight into Columns.
                foreach (var parent in info.GetParents().Cast<ParamGroupInfo>())
                {
                    if (!parentColumns.TryGetValue(parent, out var groupColumn))
                    {
                        groupColumn = new GroupColumn(parent, parentColumn);
                        columns.Add(groupColumn);
                        parentColumns.Add(parent, groupColumn);
                    }

                    parentColumn = groupColumn;
                    columns = groupColumn.ChildColumns;
                }

                var paramColumn = new ParameterColumn(info, parentColumn);
                columns.Add(paramColumn);
                this.parameters.Add(info, paramColumn);
            }

            OrderedParameterColumns.Clear();
            GetOrderedColumns(Columns);

            // Adds leaves in visit order and descends into each group at its own position, so for
            // A, G(B, C), D the order is A, B, C, D.
            void GetOrderedColumns(ICollection<BaseColumn> childs)
            {
                foreach (var child in childs)
                {
                    if (child is ParameterColumn paramColumn) OrderedParameterColumns.Add(paramColumn);
                    if (child is GroupColumn groupColumn) GetOrderedColumns(groupColumn.ChildColumns);
                }
            }
        }

        public virtual void ExportToExcel(string deviceInfo = "")
        {
            // A null path means the dialog was cancelled, and nothing is written.
            var path = AppHelper.ShowSaveFileDialog("Файлы Excel (*.xlsx)|*.xlsx");
            if (path == null) return;

            using (var package = new ExcelPackage())
            {
                using (var page = package.Workbook.Worksheets.Add("Данные"))
                {
                    var cells = page.Cells;
                    // The table starts at row 2, column 2, leaving row 1 for the device
                    // description and column 1 empty.
                    var coord = new Coord(2, 2);
                    coord = ExportTableHeaderToExcel(coord, page);
                    // The header export returns the first row below the header, where the subclass
                    // starts writing data.
                    ExportRowsToExcel(coord, page);
                    page.Column(2).AutoFit();
                    
                    // The description is merged over row 1, columns 2 to 10, only when a non-empty
                    // text is given.
                    if (deviceInfo != "")
                    {
                        var desc = cells[1, 2, 1, 10];
                        desc.Merge = true;
                        desc.Value = deviceInfo;
                        ExcelHelper.SetCellStyle(desc, ExcelBorderStyle.None);
                    }

                    var pg = page.PrinterSettings;
                    pg.FitToPage = true;
                    // Scales printing to one page wide; a height of 0 puts no limit on the page
                    // count down the sheet.
                    pg.FitToWidth = 1;
                    pg.FitToHeight = 0;

                    // A failed save is reported in an error dialog instead of propagating.
                    try
                    {
                        package.SaveAs(new FileInfo(path));
                        MessageDialog.ShowSuccess("Успешно сохранено!", "Экспорт данных");
                    }
                    catch
                    {
                        MessageDialog.ShowError("Не удалось записать в файл!", "Экспорт данных");
                    }
                }
            }
        }

        protected virtual Coord ExportTableHeaderToExcel(Coord start, ExcelWorksheet page)
        {
            // Counts header rows a column needs: a parameter, a hidden group or an empty group
            // takes one row, a visible group adds one to its deepest child. A visible group of
            // plain parameters gives 2.
            int GetMaxNestedLevel(BaseColumn column, int nodeLevel)
            {
                if (column is GroupColumn {IsVisible: true, ChildColumns.Count: > 0} groupColumn)
                {
                    return groupColumn.ChildColumns.Max(child => GetMaxNestedLevel(child, nodeLevel + 1));
                }
                else return nodeLevel;
            }

            int startHeightOffset = start.Row - 1;
            var cells = page.Cells;
            // Last header row: with start row 2 and a depth of 2, startHeightOffset is 1, so this
            // is 3 and the header spans rows 2 and 3.
            var tableHeaderHeightOffset = startHeightOffset + Columns.Max(column => GetMaxNestedLevel(column, 1));

            Coord startCoord = new Coord(start.Row, start.Column);

            var cell = cells[startCoord.Row, startCoord.Column, tableHeaderHeightOffset, startCoord.Column];
            
            // Draws one column at coord and returns coord moved to the last sheet column it used,
            // so the caller adds one for the next column.
            Coord DrawColumn(BaseColumn column, Coord coord)
            {
                if (column is ParameterColumn parameter)
                {
                    cell = cells[coord.Row, coord.Column, tableHeaderHeightOffset, coord.Column];
                    cell.Merge = true;
                    cell.Value = parameter.ParamDataInfo.Name + ", " + parameter.ParamDataInfo.Unit!.Name;
                    ExcelHelper.SetCellStyle(cell, ExcelBorderStyle.Medium, Color.FromArgb(242, 242, 242));
                    // Divides the on-screen default width by 6 to set the Excel column width.
                    page.Column(coord.Column).Width = parameter.DefaultWidth / 6;
                }

                if (column is GroupColumn spanned)
                {
                    List<BaseColumn> childColumns = spanned.ChildColumns.Where(child => child.IsVisible).ToList();
                    // Children go one row lower, side by side from the group's first column. For a
                    // group at row 2, column 3 with two visible parameters, they fill columns 3
                    // and 4, paramCoord ends at 5, and the title merges row 2, columns 3 to 4.
                    Coord paramCoord = new Coord(coord.Row + 1, coord.Column);
                    foreach (var childColumn in childColumns)
                    {
                        paramCoord = DrawColumn(childColumn, paramCoord);
                        paramCoord.Column++;
                    }

                    int offsetedColumn = paramCoord.Column - 1;
                    cell = cells[coord.Row, coord.Column, coord.Row, offsetedColumn];
                    cell.Merge = true;
                    cell.Value = spanned.ParamGroupInfo.Name;
                    ExcelHelper.SetCellStyle(cell, ExcelBorderStyle.Medium, Color.FromArgb(242, 242, 242));
                    coord.Column = offsetedColumn;
                }

                return coord;
            }

            // The corner cell is finished before the loop because DrawColumn reassigns the shared
            // cell variable.
            cell.Merge = true;
            cell.Value = CrossHeadColumn.GetExcelFriendlyTitle();
            ExcelHelper.SetCellStyle(cell, ExcelBorderStyle.Medium, Color.FromArgb(242, 242, 242));
            // Skips Columns[0], the corner cell already drawn; hidden columns take no sheet
            // column.
            foreach (var column in Columns.Skip(1))
            {
                if (column.IsVisible)
                {
                    // Each top-level column starts on the first header row, one sheet column right
                    // of the previous column's last.
                    startCoord.Row = start.Row;
                    startCoord.Column++;
                    startCoord = DrawColumn(column, startCoord);
                }
            }
            
            // First data row: with start row 2 and last header row 3 this is row 4, in the
            // starting column.
            return new Coord(start.Row + tableHeaderHeightOffset - startHeightOffset, start.Column);
        }

        /// <summary>
        /// Subclasses write their data rows starting at the given coordinate, the first row below
        /// the header.
        /// </summary>
        protected abstract Coord ExportRowsToExcel(Coord start, ExcelWorksheet page);
    }
}
