/*
 * Shows an energy formula of up to two terms, energy1 and energy2, and hides each part whose text
 * equals the friendly name of EnergySummand.None. That name is read once into none at
 * construction. When only energy2 is None, the minus and the brackets go with it and only the
 * first term is left. When both terms are None, the whole control collapses.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.UserControls
{
    /// <summary>
    /// Interaction logic for EnergyFormulaControl.xaml
    /// </summary>
    public partial class EnergyFormulaControl : UserControl
    {
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register(nameof(Foreground), typeof(System.Windows.Media.SolidColorBrush), typeof(EnergyFormulaControl), new PropertyMetadata(System.Windows.Media.Brushes.Black));

        public System.Windows.Media.SolidColorBrush Foreground
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// Holds the cached friendly name of EnergySummand.None, which each term's text is compared
        /// with.
        /// </summary>
        private readonly string none;

        public EnergyFormulaControl()
        {
            InitializeComponent();
            none = global::Obbelix.Helpers.EnumHelper.FriendlyName(Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.EnergySummand.None);
        }

        private void energy_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            if (none == energy1.Text)
            {
                energy1.Visibility = Visibility.Collapsed;
            }
            else
            {
                energy1.Visibility = Visibility.Visible;
            }

            // The minus sign and the brackets belong only to the second term, so they follow its
            // visibility.
            if (none == energy2.Text)
            {
                energy2.Visibility = Visibility.Collapsed;
                minus.Visibility = Visibility.Collapsed;
                open_bracket.Visibility = Visibility.Collapsed;
                close_bracket.Visibility = Visibility.Collapsed;
            }
            else
            {
                energy2.Visibility = Visibility.Visible;
                minus.Visibility = Visibility.Visible;
                open_bracket.Visibility = Visibility.Visible;
                close_bracket.Visibility = Visibility.Visible;
            }

            // This check comes last so it overrides the parts: with both terms None, nothing of
            // the control takes space.
            if (none == energy1.Text && none == energy2.Text)
            {
                Visibility = Visibility.Collapsed;
            }
            else
            {
                Visibility = Visibility.Visible;
            }
        }
    }
}
