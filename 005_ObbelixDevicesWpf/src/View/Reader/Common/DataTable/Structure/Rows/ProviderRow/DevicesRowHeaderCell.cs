/*
 * Row header cell for a device that registers itself with its column and tells the column whenever
 * its selection is set.
 */
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.ProviderRow
{
    internal class DevicesRowHeaderCell : BaseCell<DevicesColumn>
    {
        public DevicesRowHeaderCell(DevicesColumn column, IVisualParamProvider provider)
            : base(column)
        {
            Device = provider;
            // Registers with the column so the column can see every device cell.
            column.DevicesCells.Add(this);
        }

        public IVisualParamProvider Device { get; }
        private bool isDeviceSelected = true;

        public string FriendlyName => Device.ParamProviderName;

        public bool IsDeviceSelected
        {
            get => isDeviceSelected;
            // UpdateSelection runs on every set, even when Set finds the value unchanged.
            set
            {
                Set(ref isDeviceSelected, value);
                Column.UpdateSelection();
            }
        }
    }
}
