/*
 * Lists cell states; None is 0, the default, and is separate from Empty.
 */
namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells
{
    public enum CellState
    {
        None,
        Empty,
        Error,
        Normal
    }
}
