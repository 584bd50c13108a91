/*
 * Edits a meter's tariff schedule. The read and write buttons appear only once both commands are
 * set. Seasons can be added to or removed from the selected tariff block, and the whole schedule
 * can be saved to or loaded from an XML file. Edits to season dates are debounced: the block's
 * pages are re-sorted 10 seconds after the last change, and only if that block is still the
 * selected one.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel {
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Threading;
	
	using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;
	using Obbelix.Helpers;
	using Obbelix.Wpf.Helpers;
		
	
	/// <summary>Панель тарифного расписания электросчётчика.</summary>
	public sealed partial class TariffPanelView: UserControl, IDisposable {
		/// <summary>
		/// The filter is used for both the open and the save dialog.
		/// </summary>
		private const String FILE_FILTER= "XML файл расписания (*.tvh.em.ts.xml)|*.tvh.em.ts.xml";
		
		private readonly DispatcherTimer resortSeasonsTimer;
		
		public TariffPanelView() {
			InitializeComponent();
			readWriteGroup.Visibility= Visibility.Collapsed;
			resortSeasonsTimer= new DispatcherTimer() { Interval= new TimeSpan(0, 0, 0, 10) };
			resortSeasonsTimer.Tick+= ResortSeasonsTimerHandler;
		}
		
		private void UpdateReadWriteGroupVisibility() {
			// The group stays hidden until both ReadCommand and WriteCommand are non-null.
			readWriteGroup.Visibility= ReadCommand==null || WriteCommand==null? Visibility.Collapsed: Visibility.Visible;
		}
			
		
		
		#region Props
		
		/// <summary>Команда чтения расписания из прибора.</summary>
		public ICommand ReadCommand {
			get {
				return tariffReadButton.Command;
			}
			set {
				tariffReadButton.Command= value;
				UpdateReadWriteGroupVisibility();
			}
		}
		
		/// <summary>Команда записи расписания в прибор.</summary>
		public ICommand WriteCommand {
			get {
				return tariffWriteButton.Command;
			}
			set {
				tariffWriteButton.Command= value;
				UpdateReadWriteGroupVisibility();
			}
		}
		
		#endregion
		#region Model and it's accessors

		private TariffPanelModel Tariffs {
			get {
				return (TariffPanelModel)this.DataContext;
			}
		}
		
		private TariffPanelModel.TariffBlockViewModel CurrentTariffBlock {
			get {
				return sheduleBlockCombo.SelectedItem as TariffPanelModel.TariffBlockViewModel;
			}
		}
		
		private TariffPanelModel.TariffBlockViewModel.Page CurrentTariffPage {
			get {
				return tariffPages.SelectedItem as TariffPanelModel.TariffBlockViewModel.Page;
			}
			set {
				tariffPages.SelectedItem= value;
			}
		}
		
		private SeasonDaysModel CurrentSeasonDays {
			get {
				var page= this.CurrentTariffPage;
				if (page==null) return null;
				return page.Context as SeasonDaysModel;
			}
			set {
				// Selects the page of the current block whose Context is the given season.
				tariffPages.SelectedItem= this.CurrentTariffBlock.Pages.FirstOrDefault(p => p.Context==value);
			}
		}
		
		#endregion
		#region Block XAML handlers
		
		private void AddSeasonClick(Object sender, RoutedEventArgs e) {
			var tariff= this.CurrentTariffBlock;
			if (tariff==null) return;
			var days= new SeasonDaysModel();
			// Добавить в конец коллекции
			var col= tariff.SourceBlock.Seasons;
			col.Add(days);
			this.CurrentSeasonDays= days;
			// Если первый — год не двигается
			if(col.Count<=1){
				days.DayEnd= 31;
				days.MonthEnd= 12;
			}
		}
		
		private void RemoveSeasonClick(Object sender, RoutedEventArgs e) {
			var tariff= this.CurrentTariffBlock;
			var days= this.CurrentSeasonDays;
			if(days==null || tariff==null) return;
			// Подобрать следующий или предыдущий
			var index= tariff.SourceBlock.Seasons.IndexOf(days);
			if(index < 0) return;
			tariff.SourceBlock.Seasons.Remove(days);
			// Selects the season that now sits at the removed index, or the new last one. For
			// example, removing index 2 of 3 seasons gives min(2, 1) = 1. If no seasons are left,
			// the index is -1 and the first page is selected.
			index= Math.Min(index, tariff.SourceBlock.Seasons.Count-1);
			tariff.SelectedPage= index<0?
				tariff.Pages.First():
				tariff.Pages.First(p => p.Context==tariff.SourceBlock.Seasons[index]);
		}
		
		private void TariffSaveClick(Object sender, RoutedEventArgs e) {
			var model= this.Tariffs.SourceSchedule;
			// Проверить тарифное расписание на корректность
			var err= model.Validation();
			// A non-null validation result lists the errors, and the user is asked whether to save
			// anyway.
			if(err!=null && !AppHelper.ShowQuery("В тарифном расписании присутствуют ошибки!" + Environment.NewLine + Environment.NewLine + err + "Продолжить?")) return;
			// Сохранить
			var fileName= AppHelper.ShowSaveFileDialog(FILE_FILTER, null);
			if(fileName==null) return;
			if(!XmlStorage.SaveToXmlFile(model, fileName)) AppHelper.ShowMessage("Не удалсь сохранить файл тарифного расписания!", true);
		}
		
		private void TariffOpenClick(Object sender, RoutedEventArgs e) {
			var model= Tariffs.SourceSchedule;
			// Ввод имени файла
			var fileName= AppHelper.ShowOpenFileDialog(FILE_FILTER);
			if (fileName==null) return;
			// Загрузка
			model.Clear();
			if(XmlStorage.LoadFromXmlFile(model, fileName)!=null) return;
			model.Clear();
			AppHelper.ShowMessage("Не удалсь открыть файл тарифного расписания!", true);
		}
		
		private void TariffSeasonDateChanged(Object sender, SelectionChangedEventArgs e) {
			// Restarting the timer moves the resort to 10 seconds after the latest date change.
			resortSeasonsTimer.Stop();
			resortSeasonsTimer.Start();
			// Remembers the block that was being edited, so the tick can tell whether the
			// selection has moved to another block.
			resortSeasonsTimer.Tag= this.CurrentTariffBlock;
		}
		
		private void ResortSeasonsTimerHandler(Object sender, EventArgs e) {
			resortSeasonsTimer.Stop();
			var block= resortSeasonsTimer.Tag as TariffPanelModel.TariffBlockViewModel;
			if (block != null && this.CurrentTariffBlock==block)
				block.SortPages();
		}
		
		#endregion
		#region IDisposable implementation
		
		public void Dispose() {
			// Unhooking the Tick handler keeps a pending tick from reaching this panel after
			// disposal.
			resortSeasonsTimer.Tick-= ResortSeasonsTimerHandler;
			if (resortSeasonsTimer.IsEnabled) resortSeasonsTimer.Stop();
		}
		
		#endregion
	}
}
