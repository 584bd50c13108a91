/*
 * Shows the days of one season and can open a single day in an overlay zoom editor. The editor can
 * also copy one day's settings onto every day of the season.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel {
	using System;
	using System.Windows;
	using System.Windows.Controls;
	
	using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;


	internal sealed partial class SeasonDaysView: UserControl {
		public SeasonDaysView() {
			InitializeComponent();
		}
		
		
		
		#region Zoom editor
		
		private void ZoomClose() {
			zoomEditor.Visibility= Visibility.Collapsed;
			// Clearing DataContext detaches the editor from the day it was editing.
			zoomEditor.DataContext= null;
		}
		
		private void ZoomClick(Object sender, RoutedEventArgs e) {
			var button= (Button)sender;
			zoomEditor.DataContext= button.DataContext;
			zoomEditor.Visibility= Visibility.Visible;
		}
		
		private void BackClick(Object sender, RoutedEventArgs e) {
			ZoomClose();
		}
		
		private void PanelDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e) {
			ZoomClose();
		}
		
		private void CopyOnAllDaysClick(Object sender, RoutedEventArgs e) {
			var button= (Button)sender;
			var model= mainGrid.DataContext as SeasonDaysModel;
			var day= button.DataContext as SeasonDayModel;
			// The editor closes even if the copy is skipped because the data contexts are of the
			// wrong type.
			ZoomClose();
			if (model==null || day==null) return;
			// Every day, including the source day itself, receives Assign(day).
			foreach (var w in model.Days) w.Assign(day);
		}
		
		#endregion
	}
}
