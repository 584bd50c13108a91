/*
 * Code-behind for a verification view. It passes mouse-wheel events from inner controls to their
 * parent and scrolls main_scroll to the top when the view or a ListInputParameterControl loads. It
 * closes dialogs by clearing flags on the VerificationViewModel held in DataContext.
 */
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public partial class VerificationView : UserControl
    {
        public VerificationView()
        {
            InitializeComponent();
        }

        private void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                // Marking the preview event handled and raising MouseWheel on the parent lets the
                // enclosing container scroll instead of the inner control.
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

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.main_scroll.ScrollToTop();
        }

        private void ListInputParameterControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.main_scroll.ScrollToTop();
        }

        /// <summary>
        /// Closing here clears view-model flags instead of setting element visibility directly.
        /// </summary>
        private void CloseResetDialog(object sender, RoutedEventArgs e)
        {
            (this.DataContext as VerificationViewModel).IsDisplayNotServiceMode = false;

        }
        private void ClosePipeDialog(object sender, RoutedEventArgs e)
        {
            (this.DataContext as VerificationViewModel).IsDisplayPipeDialogVisible = false;

        }
    }
}
