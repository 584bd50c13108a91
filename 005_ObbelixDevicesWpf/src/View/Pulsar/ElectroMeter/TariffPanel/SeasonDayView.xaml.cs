/*
 * Lets the user pick a run of time sectors of one day by dragging over them, then assign a tariff
 * to all of them through a context menu. The mouse handlers share one mutable selection struct. A
 * left button press sets the start. Moving the pointer over other sectors moves the end and fixes
 * the direction of travel. Releasing the button takes a snapshot of the selected sectors and opens
 * the menu. A menu click writes the tariff into that snapshot, and closing the menu clears the
 * selection.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	
	using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;


	internal sealed partial class SeasonDayView: UserControl {
		public SeasonDayView() {
			InitializeComponent();
			// The tariff menu opens next to the sector list, not next to the sector that was
			// clicked.
			tariffMenu.PlacementTarget= pieList;
		}
		
		
		
		#region Data accessors
		
		private SeasonDayModel Model {
			get {
				return this.DataContext as SeasonDayModel;
			}
		}
		
		private SeasonTimeModel GetTime(Object sender) {
			var item= (ListBoxItem)sender;
			return (SeasonTimeModel)item.DataContext;
		}
		
		/// <summary>
		/// Shows the range from the first sector's Time to the last sector's TimeNext. With no
		/// arguments the label is cleared, and giving an end without a start throws.
		/// </summary>
		private void SetSelectionLabel(SeasonTimeModel startTime= null, SeasonTimeModel endTime= null) {
			if (startTime==null) {
				if (endTime!=null) throw new ArgumentOutOfRangeException("endTime");
				selectedTimeLabel.Content= null;
				return;
			}
			var st= startTime.Time;
			var en= startTime.TimeNext;
			if (endTime!=null && endTime!=startTime) en= endTime.TimeNext;
			selectedTimeLabel.Content= String.Format("{0}{2}ー{2}{1}", st, en, Environment.NewLine);
		}
		
		#endregion
		#region Selection
		
		/// <summary>
		/// Direction is 0 while only the start sector is picked, +1 when walking up by index and -1
		/// when walking down. Last is the snapshot that the menu applies the tariff to.
		/// </summary>
		private struct Selection {
			public Int32 Direction;
			public SeasonTimeModel Start;
			public SeasonTimeModel End;
			public IList<SeasonTimeModel> Last;
		}
		
		// Struct is mutable. Don't forget ref.
		private Selection selection;
		
		private void ClearSelection() {
			selection.Start= null;
			SetSelectionLabel();
			RefreshSelectedSectors();
		}
		
		private void RefreshSelectedSectors() {
			if (Model==null) return;
			foreach (var w in Model.Times) w.Selected= false;
			if (selection.Start==null) return;
			// There are 48 sectors with indexes 0 to 47, and the walk wraps around. For example,
			// Start 46, Direction +1 and End 1 marks sectors 46, 47, 0 and 1.
			const Int32 max= 47;
			var time= selection.Start;
			for (;;) {
				time.Selected= true;
				if (time==selection.End) break;
				var n= time.Index+selection.Direction;
				if (n<0) n= max; else if (n>max) n= 0;
				time= Model.Times[n];
			}
			// When walking downward, End is the earliest sector in time, so it is passed as the
			// label's start.
			if (selection.Direction==0)
				SetSelectionLabel(selection.Start);
			else if (selection.Direction<0)
				SetSelectionLabel(selection.End, selection.Start);
			else
				SetSelectionLabel(selection.Start, selection.End);
		}
		
		private void SectorMouseEnter(Object sender, System.Windows.Input.MouseEventArgs e) {
			var time= GetTime(sender);
			if (selection.Start==null) {
				SetSelectionLabel(time);
				return;
			}
			selection.End= time;
			// The direction is chosen once, when the pointer first leaves the start sector, and
			// stays until the pointer comes back to the start. Moving back past the start
			// therefore wraps around the day instead of reversing.
			if (selection.Start==selection.End)
				selection.Direction= 0;
			else if (selection.Direction==0)
				selection.Direction= selection.Start.Index<selection.End.Index? 1: -1;
			RefreshSelectedSectors();
		}
		
		private void SectorMouseLeave(Object sender, System.Windows.Input.MouseEventArgs e) {
			if (selection.Start==null) SetSelectionLabel();
		}
		
		private void SectorMouseDown(Object sender, System.Windows.Input.MouseButtonEventArgs e) {
			if (e.ChangedButton!=System.Windows.Input.MouseButton.Left) return;
			selection.End= selection.Start= GetTime(sender);
			selection.Direction= 0;
			selection.Last= null;
			RefreshSelectedSectors();
		}
		
		private void SectorMouseUp(Object sender, System.Windows.Input.MouseButtonEventArgs e) {
			// Releasing any other button, or releasing with no model, drops the selection without
			// opening the menu.
			if (e.ChangedButton!=System.Windows.Input.MouseButton.Left || Model==null) {
				ClearSelection();
				return;
			}
			// The snapshot keeps the menu's target fixed even if the sectors change while the menu
			// is open.
			selection.Last= Model.Times.Where(w => w.Selected).ToList();
			tariffMenu.IsOpen= true;
		}
		
		#endregion
		#region Handlers
		
		private void TariffMenuClick(Object sender, RoutedEventArgs e) {
			var item= (FrameworkElement)sender;
			var tariff= Int32.Parse(item.Tag.ToString());
			foreach (var w in selection.Last) w.Tariff= tariff;
		}

		private void TariffMenuClosed(Object sender, RoutedEventArgs e) {
			// Last is set only in SectorMouseUp, so the selection is cleared only for a menu that
			// was opened by a completed drag.
			if (selection.Last!=null) ClearSelection();
		}
		
		private void PanelDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e) {
			ClearSelection();
		}
		
		#endregion
	}
}
