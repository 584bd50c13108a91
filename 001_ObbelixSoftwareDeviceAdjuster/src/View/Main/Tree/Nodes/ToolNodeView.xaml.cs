namespace Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes {
    /// <summary>
    /// Interaction logic for ToolNodeView.xaml
    /// </summary>
    sealed partial class ToolNodeView : System.Windows.Controls.UserControl {
        /// <summary>
        /// Builds the XAML-declared content; nothing else runs at construction.
        /// </summary>
        public ToolNodeView() {
            InitializeComponent();
        }
    }
}
