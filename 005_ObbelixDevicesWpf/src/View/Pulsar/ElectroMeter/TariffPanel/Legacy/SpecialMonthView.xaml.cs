/*
 * Lets the user left-click a day in a month list and set its special day kind from a pop-up menu.
 * The click stores the day's model, and the menu handler writes the kind parsed from the chosen
 * item's Tag to that stored day.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.Legacy
{
    internal sealed partial class SpecialMonthView : UserControl
    {
        private SpecialDayModel selected;

        public SpecialMonthView()
        {
            InitializeComponent();
            dayMenu.PlacementTarget = daysListBox;
        }

        private void DayMenuClick(object sender, RoutedEventArgs e)
        {
            int kind = int.Parse(((MenuItem)sender).Tag.ToString());
            // A negative Tag clears the kind; any other value is cast to DayKind.
            if (kind < 0)
            {
                selected.Kind = null;
                return;
            }
            selected.Kind = (DayKind)kind;
        }

        private void DayMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            // Remembered so the menu handler knows which day to change.
            selected = (SpecialDayModel)((ListBoxItem)sender).DataContext;
            dayMenu.IsOpen = true;
        }

        private void PanelDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Forgets the stored day when the panel's data context changes.
            selected = null;
        }
    }
}
