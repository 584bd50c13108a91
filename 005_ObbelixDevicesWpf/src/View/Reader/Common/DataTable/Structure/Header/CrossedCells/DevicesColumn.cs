/*
 * Header cell holding one three-state check for all device row header cells: setting it pushes the
 * value to every cell, and UpdateSelection pulls it back, becoming null when cells disagree.
 */
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.ProviderRow;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells {
    internal class DevicesColumn : CrossedCell {
        private bool? isDevicesSelected = true;

        public DevicesColumn(double width) : base(width) { }

        public List<DevicesRowHeaderCell> DevicesCells { get; } = new List<DevicesRowHeaderCell>();

        public bool? IsDevicesSelected {
            get {
                return isDevicesSelected;
            }
            set {
                // A null coming in is stored as false, so leaving the mixed state unchecks every
                // device.
                if (!value.HasValue) { value = false; }
                Set(ref isDevicesSelected, value);

                foreach (DevicesRowHeaderCell deviceCell in DevicesCells) {
                    deviceCell.IsDeviceSelected = value.Value;
                }
            }
        }

        public void UpdateSelection() {
            List<bool> distinct = DevicesCells.Select(cell => cell.IsDeviceSelected).Distinct().ToList();

            // With no device cells the list is empty, and neither branch changes the state.
            if (distinct.Count() > 1) { Set(ref isDevicesSelected, null); }

            if (distinct.Count() == 1) { Set(ref isDevicesSelected, distinct[0]); }
        }

        public override string GetExcelFriendlyTitle() {
            return "Устройства";
        }
    }
}
