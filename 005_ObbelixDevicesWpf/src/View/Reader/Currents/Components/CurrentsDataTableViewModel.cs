/*
 * Builds a table with one row per device provider and one data cell per ordered parameter column,
 * under a crossed header column sized to the widest provider column width. Rows are created once
 * in the constructor, and every second row is tinted. Clearing and Excel export only touch cells
 * whose column is visible. Export writes each row's friendly name, then its visible cell texts,
 * moving a coordinate down one row per device.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.ProviderRow;

namespace Obbelix.Devices.Wpf.View.Reader.Currents.Components
{
    internal class CurrentsDataTableViewModel : DataTableViewModel<DevicesColumn>
    {
        public ObservableCollection<DeviceRow> Rows { get; } = new ObservableCollection<DeviceRow>();

        public CurrentsDataTableViewModel(IList<ParamDataInfo> parameters, IList<IVisualParamProvider> providers)
            : base(parameters)
        {
            // Providers must not be empty, because Max on an empty sequence throws.
            double maxColumnWidth = providers.Max(provider => provider.ParamProviderVisualInfo.TableColumnWidth);
            AddCrossedHeaderCell(new DevicesColumn(ScaleHelper.GetParameterWidth(maxColumnWidth)));
            CreateDevicesRows(providers);
        }

        /// <summary>
        /// Matches the provider by reference and returns null when no row holds it.
        /// </summary>
        public DeviceRow GetRowByDevice(IVisualParamProvider provider) =>
            Rows.FirstOrDefault(row => row.Header.Device == provider);

        public void Clear()
        {
            foreach (DeviceRow row in Rows)
            {
                // Cells in hidden columns keep their data.
                foreach (var cell in row.ParametersCells.Where(cell => cell.Column.IsVisible))
                {
                    cell.Clear();
                }
            }
        }

        private void CreateDevicesRows(IList<IVisualParamProvider> providers)
        {
            foreach (IVisualParamProvider provider in providers)
            {
                // Each row gets one cell per ordered column, whether visible or not, so cell order
                // is the same in every row.
                var row = new DeviceRow(CrossHeadColumn, provider);
                foreach (ParameterColumn column in OrderedParameterColumns)
                {
                    var cell = new ParameterDataCell(column);
                    row.ParametersCells.Add(cell);
                }

                // Count before Add is the new row's index, so odd indexes are filled: the second
                // provider (Count 1) is tinted, and the third (Count 2) is not.
                if (Rows.Count % 2 == 1)
                {
                    row.Fill(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(191, 233, 255)), 1d);
                }

                Rows.Add(row);
            }
        }

        /// <summary>
        /// Writes one worksheet row per device starting at start and returns the coordinate of the
        /// row just below the last one written.
        /// </summary>
        protected override Coord ExportRowsToExcel(Coord start, ExcelWorksheet page)
        {
            int startColumn = start.Column;
            ExcelRange cells = page.Cells;
            void DrawDataRow(DeviceRow row, Coord coord)
            {
                // The post-increment writes at the current column, then moves one column right for
                // the next cell.
                ExcelRange cell = cells[coord.Row, coord.Column++];
                cell.Value = row.Header.FriendlyName;
                cell.SetCellStyle(ExcelBorderStyle.Thin);
                foreach (ParameterDataCell dataCell in row.ParametersCells.Where(p => p.Column.IsVisible))
                {
                    cell = cells[coord.Row, coord.Column++];
                    cell.Value = dataCell.Text;
                    cell.SetCellStyle(ExcelBorderStyle.Thin);
                }
            }

            foreach (var dataRow in Rows)
            {
                DrawDataRow(dataRow, start);
                start.Row++;
                // Resets the column so every device row begins under the same first column.
                start.Column = startColumn;
            }

            return start;
        }
    }
}
