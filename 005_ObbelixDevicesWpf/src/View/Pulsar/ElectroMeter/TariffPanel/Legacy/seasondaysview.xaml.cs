/*
 * Drives a zoom overlay for one season day: a button click binds the overlay to that button's day
 * and shows it. Back, a panel data-context change or a copy hides and unbinds it, and copy assigns
 * the chosen day onto every day of the panel's model.
 */
using System.Windows;
using System.Windows.Controls;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.Legacy {
    /// <summary>
    /// SeasonDaysView.xaml 的交互逻辑
    /// </summary>
    internal sealed partial class SeasonDaysView : UserControl {
        public SeasonDaysView() {
            InitializeComponent();
        }

        private void ZoomClose() {
            this.zoomEditor.Visibility = Visibility.Collapsed;
            // Clearing the context detaches the overlay from the day it last showed.
            this.zoomEditor.DataContext = null;
        }

        private void ZoomClick(object sender, RoutedEventArgs e) {
            var button = (Button)sender;
            this.zoomEditor.DataContext = button.DataContext;
            this.zoomEditor.Visibility = Visibility.Visible;
        }
        
        private void BackClick(object sender, RoutedEventArgs e) => this.ZoomClose();

        /// <summary>
        /// A new panel model closes the overlay so it does not keep showing a day from the previous
        /// model.
        /// </summary>
        private void PanelDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => this.ZoomClose();

        private void CopyOnAllDaysClick(object sender, RoutedEventArgs e) {

            var button = (Button)sender;
            var panel = this.mainGrid.DataContext as SeasonDaysModel;
            var day = button.DataContext as SeasonDayModel;

            this.ZoomClose();
            // The overlay closes before this check, so it closes even when either context is not
            // the expected model.
            if (panel == null || day == null) {
                return;
            }

            foreach (var pDay in panel.Days) {
                pDay.Assign(day);
            }
        }
    }
}
