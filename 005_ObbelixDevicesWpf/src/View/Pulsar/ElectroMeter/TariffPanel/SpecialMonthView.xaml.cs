/*
 * A left click on a day remembers that day and opens a menu. The chosen menu item's Tag sets the
 * day's kind.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel {
	using System;
	using System.Windows;
	using System.Windows.Controls;
	
	using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;


	internal sealed partial class SpecialMonthView: UserControl {
		/// <summary>
		/// This is the day the menu acts on. It is reset whenever the panel's data context changes.
		/// </summary>
		private SpecialDayModel selected;
		
		public SpecialMonthView() {
			InitializeComponent();
			dayMenu.PlacementTarget= daysListBox;
		}
		
		private void DayMenuClick(Object sender, RoutedEventArgs e) {
			var tag= Int32.Parse(((MenuItem)sender).Tag.ToString());
			// A negative Tag clears the kind. Any other number is cast to DayKind.
			if (tag<0)
				selected.Kind= null;
			else
				selected.Kind= (DayKind)tag;
		}
		
		private void DayMouseUp(Object sender, System.Windows.Input.MouseButtonEventArgs e) {
			if (e.ChangedButton!=System.Windows.Input.MouseButton.Left) return;
			selected= (SpecialDayModel)((ListBoxItem)sender).DataContext;
			dayMenu.IsOpen= true;
		}
		
		private void PanelDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e) {
			selected= null;
		}
	}
}
