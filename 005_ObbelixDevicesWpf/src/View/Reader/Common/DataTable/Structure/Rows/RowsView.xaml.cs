/*
 * Code-behind for a WPF user control whose layout comes from its XAML markup.
 */
namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows
{
    using System.Windows.Controls;

    public partial class RowsView : UserControl
    {
        public RowsView()
        {
            // Builds the XAML-defined children; they are not available before this call.
            InitializeComponent();
        }
    }
}
