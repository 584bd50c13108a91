namespace Obbelix.Software.DeviceAdjuster.View.Main {
    /// <summary>
    /// Interaction logic for TabsView.xaml
    /// </summary>
    public partial class TabsView : System.Windows.Controls.UserControl {
        /// <summary>
        /// InitializeComponent must run first so XAML-declared elements exist.
        /// </summary>
        public TabsView() {
            InitializeComponent();
        }
    }
}
