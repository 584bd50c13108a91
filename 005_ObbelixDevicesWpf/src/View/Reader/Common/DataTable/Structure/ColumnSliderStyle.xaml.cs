/*
 * Resizes a header column from its slider thumb: dragging passes the horizontal change to the
 * column, and a double click drags by the gap to the default width, so default 100 and actual 140
 * give Drag(-40).
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure
{
    public partial class ColumnSliderStyle : ResourceDictionary
    {
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var column = (BaseColumn) ((Thumb) sender).DataContext;
            column.Drag(e.HorizontalChange);
        }

        private void Thumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var column = (BaseColumn) ((Thumb) sender).DataContext;
            column.Drag(column.DefaultWidth - column.ActualWidth);
        }
    }
}
