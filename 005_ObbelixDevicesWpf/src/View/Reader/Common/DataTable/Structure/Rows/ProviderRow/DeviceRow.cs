/*
 * Row of parameter cells headed by a device cell; the indexer finds a cell by parameter Id,
 * IsActive follows the header's selection, and Fill applies one highlight to the header and every
 * cell.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.ProviderRow
{
    internal class DeviceRow
    {
        public DeviceRow(DevicesColumn headerColumn, IVisualParamProvider provider)
        {
            Header = new DevicesRowHeaderCell(headerColumn, provider);
        }

        public List<ParameterDataCell> ParametersCells { get; } = new List<ParameterDataCell>();

        public DevicesRowHeaderCell Header { get; }

        public IVisualParamProvider Device => Header.Device;

        public bool IsActive => Header.IsDeviceSelected;

        /// <summary>
        /// Matches on Id and returns null when no cell has that parameter.
        /// </summary>
        public ParameterDataCell this[ParamDataInfo parameter] =>
            ParametersCells.FirstOrDefault(cell => cell.Parameter.Id == parameter.Id);

        /// <summary>
        /// Width defaults to 1 and must lie within 0 to 1; a null brush throws before anything is
        /// changed.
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
}
