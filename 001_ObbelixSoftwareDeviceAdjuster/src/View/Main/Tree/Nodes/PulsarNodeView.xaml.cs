/*
 * Code-behind for the Pulsar node view; it only loads its XAML.
 */
namespace Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes {
    sealed partial class PulsarNodeView : System.Windows.Controls.UserControl {
        public PulsarNodeView() {
            InitializeComponent();
        }
    }
}
