/*
 * Fixed date and time header cell, 110 wide, with a constant export title.
 */
namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells {
    internal class DateColumn : CrossedCell {
        public DateColumn() : base(110) { }

        public override string GetExcelFriendlyTitle() {
            return "Дата и время";
        }
    }
}
