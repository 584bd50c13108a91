namespace Obbelix.Software.DeviceAdjuster.View.Main.Overlay.Dialogs.Panels {
    /// <summary>
    /// Interaction logic for HeaderPanel.xaml
    /// </summary>
    sealed partial class HeaderPanel : System.Windows.Controls.UserControl {
        /// <summary>
        /// Builds the XAML-declared content; nothing else runs at construction.
        /// </summary>
        public HeaderPanel() {
            InitializeComponent();
        }
    }
}
