/*
 * Base for standalone header cells with no parent group; each is visible from creation and
 * supplies an export title.
 */
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.CrossedCells {
    internal abstract class CrossedCell : BaseColumn {
        public CrossedCell(double width) : base(width) {
            IsVisible = true;
        }

        public abstract string GetExcelFriendlyTitle();
    }
}
