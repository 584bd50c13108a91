/*
 * Code-behind for a configurator view that passes mouse-wheel scrolling from inner controls up to
 * their parent, and that shows or hides a reset dialog together with its shadow panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public partial class DataBaseConfiguratorView : UserControl
    {
        public DataBaseConfiguratorView()
        {
            InitializeComponent();
        }


        private void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                // Marking the preview event handled keeps the inner control from using the wheel,
                // and a new MouseWheel event with the same delta is raised on the parent so that
                // an enclosing container can scroll.
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent,
                    Source = sender,
                };

                var parent = (sender as Control).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }


        private void OpenResetDialog(object sender, RoutedEventArgs e)
        {
            this.SetDialogVisibility(Visibility.Visible);
        }


        private void CloseResetDialog(object sender, RoutedEventArgs e)
        {
            this.SetDialogVisibility(Visibility.Hidden);
        }


        /// <summary>
        /// Both elements always get the same visibility, so the shadow panel shows only while the
        /// dialog does.
        /// </summary>
        private void SetDialogVisibility(Visibility visibility)
        {
            this.shadow_panel.Visibility = visibility;
            this.reset_dialog.Visibility = visibility;
        }
    }
}
