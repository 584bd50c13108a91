/*
 * Code-behind for a measurement units view that shows or hides a reset dialog with its shadow
 * panel, through open and close handlers or when the energy unit selection changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public partial class MeasurementUnitsView : UserControl
    {
        public MeasurementUnitsView()
        {
            InitializeComponent();
        }


        private void CloseResetDialog(object sender, RoutedEventArgs e)
        {
            this.SetDialogVisibility(Visibility.Hidden);
        }

        private void OpenResetDialog(object sender, RoutedEventArgs e)
        {
            this.SetDialogVisibility(Visibility.Visible);
        }

        /// <summary>
        /// Becomes true after the first selection change and is never reset.
        /// </summary>
        private bool count = false;

        /// <summary>
        /// The first SelectionChanged only sets count, and each later change opens the reset
        /// dialog.
        /// </summary>
        private void EnergyUnitChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!count)
                count = true;

            else
                this.SetDialogVisibility(Visibility.Visible);            
        }


        private void SetDialogVisibility(Visibility visibility)
        {
            this.shadow_panel.Visibility = visibility;
            this.reset_dialog.Visibility = visibility;
        }
    }
}
