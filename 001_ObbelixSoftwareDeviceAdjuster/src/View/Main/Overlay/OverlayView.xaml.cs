/*
 * Code-behind for the overlay view; it only loads its XAML.
 */
namespace Obbelix.Software.DeviceAdjuster.View.Main.Overlay {
    sealed partial class OverlayView : System.Windows.Controls.UserControl {
        public OverlayView() {
            InitializeComponent();
        }
    }
}
