namespace Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes {
    /// <summary>
    /// Interaction logic for LoggerNodeView.xaml
    /// </summary>
    sealed partial class LoggerNodeView : System.Windows.Controls.UserControl {
        /// <summary>
        /// Builds the XAML-declared content; nothing else runs at construction.
        /// </summary>
        public LoggerNodeView() {
            InitializeComponent();
        }
    }
}
