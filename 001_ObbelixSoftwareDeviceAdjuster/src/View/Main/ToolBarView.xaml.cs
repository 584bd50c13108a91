/*
 * Code-behind for the toolbar view. Its click handler opens the TaskJobContextMenu resource as a
 * popup anchored to the clicked menu item.
 */
namespace Obbelix.Software.DeviceAdjuster.View.Main {
    /// <summary>
    /// Interaction logic for ToolBarView.xaml
    /// </summary>
    sealed partial class ToolBarView : System.Windows.Controls.UserControl {
        public ToolBarView() {
            InitializeComponent();
        }

        void TaskJobMenuClick(object sender, System.Windows.RoutedEventArgs e) {
            // FindResource throws if the key is not found in scope, and the cast throws if the
            // resource is not a ContextMenu.
            System.Windows.Controls.ContextMenu menu = (System.Windows.Controls.ContextMenu)FindResource("TaskJobContextMenu");
            // A sender that is not a MenuItem leaves the placement target null.
            menu.PlacementTarget = sender as System.Windows.Controls.MenuItem;
            menu.IsOpen = true;
        }
    }
}
