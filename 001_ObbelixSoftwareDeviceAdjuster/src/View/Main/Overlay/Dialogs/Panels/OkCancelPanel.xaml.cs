namespace Obbelix.Software.DeviceAdjuster.View.Main.Overlay.Dialogs.Panels {
    /// <summary>
    /// Interaction logic for OkCancelPanel.xaml
    /// </summary>
    sealed partial class OkCancelPanel : System.Windows.Controls.UserControl {
        /// <summary>
        /// Builds the XAML-declared content; nothing else runs at construction.
        /// </summary>
        public OkCancelPanel() {
            InitializeComponent();
        }
    }
}
