/*
 * Code-behind for the root device node view; it only loads its XAML.
 */
namespace Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes {
    sealed partial class DevicesNodeView : System.Windows.Controls.UserControl {
        public DevicesNodeView() {
            InitializeComponent();
        }
    }
}
