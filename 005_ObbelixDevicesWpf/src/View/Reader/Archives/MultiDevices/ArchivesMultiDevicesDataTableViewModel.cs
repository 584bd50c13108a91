/*
 * A data table with one row per device and one cell per parameter column, plus a crossed header
 * column for device names and dates. The header column takes its width from the widest table width
 * among the providers. Rows alternate background colour. Cells in visible columns can be cleared
 * or exported to an Excel worksheet through EPPlus.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Obbelix.Devices;
using OfficeOpenXml;
using System.Linq;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.ProviderRow;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells;
using Obbelix.Helpers.Model.View;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Helpers;
using System.Windows;
using Color = System.Drawing.Color;
using WindowsColor = System.Windows.Media.Color;
using System.Windows.Media;

namespace Obbelix.Devices.Wpf.View.Reader.Archives.MultiDevices
{
    internal class ArchivesMultiDevicesDataTableViewModel : DataTableViewModel<DevicesWithDateColumn>
    {
        public ArchivesMultiDevicesDataTableViewModel(IList<ParamDataInfo> parameters, IList<IVisualParamProvider> providers) : base(parameters)
        {
            var maxTableWidth = providers.Max(provider => provider.ParamProviderVisualInfo.TableColumnWidth);
            // The header cell is added before the rows are built, and every row is given
            // CrossHeadColumn.
            AddCrossedHeaderCell(new DevicesWithDateColumn(ScaleHelper.GetParameterWidth(maxTableWidth)));

            CreateDevicesRows(providers);
        }

        public ObservableCollection<DeviceRow> Rows { get; } = new ObservableCollection<DeviceRow>();

        public DeviceRow GetRowByDevice(IVisualParamProvider provider)
        {
            // Returns null when no row belongs to the given provider.
            return Rows.FirstOrDefault(row => row.Header.Device == provider);
        }

        public void Clear()
        {
            foreach (var row in Rows)
            {
                // Cells in hidden columns are left untouched.
                foreach (var cell in row.ParametersCells.Where(cell => cell.Column.IsVisible))
                {
                    cell.Clear();
                }
            }
        }

        private void CreateDevicesRows(IList<IVisualParamProvider> providers)
        {
            foreach (var provider in providers)
            {
                DeviceRow row = new DeviceRow(CrossHeadColumn, provider);

                // Cells follow OrderedParameterColumns, so a cell's position in a row matches its
                // column's position.
                foreach (var column in OrderedParameterColumns)
                {
                    ParameterDataCell dataCell = new ParameterDataCell(column);
                    row.ParametersCells.Add(dataCell);
                }

                // Rows.Count is the new row's index, so rows at indices 1, 3, 5 and so on get the
                // light blue fill, while row 0 stays plain.
                if (Rows.Count % 2 == 1)
                {
                    row.Fill(new SolidColorBrush(WindowsColor.FromRgb(191, 233, 255)), 1);
                }
                Rows.Add(row);
            }
        }

        /// <summary>
        /// Writes each row's device name at the current column, followed by the text of its visible
        /// cells to the right, one worksheet row per device.
        /// </summary>
        protected override Coord ExportRowsToExcel(Coord start, ExcelWorksheet page)
        {
            int startColumn = start.Column;
            ExcelRange cells = page.Cells;

            void DrawDataRow(DeviceRow row, Coord coord)
            {
                var device = cells[coord.Row, coord.Column];
                device.Value = row.Header.FriendlyName;
                ExcelHelper.SetCellStyle(device);
                coord.Column++;

                foreach (var column in row.ParametersCells.Where(p => p.Column.IsVisible))
                {
                    var cell = cells[coord.Row, coord.Column];
                    cell.Value = column.Text;
                    ExcelHelper.SetCellStyle(cell);
                    coord.Column++;
                }
            }

            foreach (var row in Rows)
            {
                DrawDataRow(row, start);
                start.Row++;
                // The next row starts again at the original column.
                start.Column = startColumn;
            }
            // The returned coordinate is the row below the last one written; with no rows it
            // equals the input.
            return start;
        }
    }
}
