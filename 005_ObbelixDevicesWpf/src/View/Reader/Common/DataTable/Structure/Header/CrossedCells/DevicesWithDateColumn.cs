/*
 * Devices header cell that also carries a date, which serves as its export title.
 */
using System;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells {
    internal class DevicesWithDateColumn : DevicesColumn {
        public DevicesWithDateColumn(double width) : base(width) { }

        private DateTime? date;
        public DateTime? Date {
            get { return date; }
            set { Set(ref date, value); }
        }

        public override string GetExcelFriendlyTitle() {
            // Date must be set before export; with Date null, .Value throws
            // InvalidOperationException.
            return Date.Value.ToString("dd.MM.yy HH:mm:ss");
        }
    }
}
