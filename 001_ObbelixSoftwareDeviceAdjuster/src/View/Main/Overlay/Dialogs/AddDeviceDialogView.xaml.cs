/*
 * Code-behind for the add-device dialog view; it only loads its XAML.
 */
namespace Obbelix.Software.DeviceAdjuster.View.Main.Overlay.Dialogs {
    sealed partial class AddDeviceDialogView : System.Windows.Controls.UserControl {
        public AddDeviceDialogView() {
            InitializeComponent();
        }
    }
}
