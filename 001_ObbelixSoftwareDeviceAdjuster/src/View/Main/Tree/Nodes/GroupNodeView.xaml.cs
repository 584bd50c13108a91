namespace Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes {
    /// <summary>
    /// Interaction logic for GroupNodeView.xaml
    /// </summary>
    sealed partial class GroupNodeView : System.Windows.Controls.UserControl {
        /// <summary>
        /// Builds the XAML-declared content; nothing else runs at construction.
        /// </summary>
        public GroupNodeView() {
            InitializeComponent();
        }
    }
}
