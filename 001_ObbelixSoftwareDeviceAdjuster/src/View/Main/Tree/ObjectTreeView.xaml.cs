/*
 * Code-behind for the object tree view; it only loads its XAML.
 */
namespace Obbelix.Software.DeviceAdjuster.View.Main.Tree {
    sealed partial class ObjectTreeView : System.Windows.Controls.UserControl {
        public ObjectTreeView() {
            InitializeComponent();
        }
    }
}
