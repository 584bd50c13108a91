/*
 * Hosts the editor for a legacy tariff schedule: a combo of tariff blocks, each with pages, some
 * of which wrap seasons. Seasons can be added and removed here. The whole schedule can be saved to
 * or opened from an XML file or a JSON file. JSON goes through an XmlDocument, so both formats
 * share the XML storage code. After a season's date changes, a 10-second timer waits for further
 * changes before re-sorting that block's pages. The read and write buttons appear only once both
 * commands are set, and Dispose detaches the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using Newtonsoft.Json;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy;
using Obbelix.Helpers;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.Legacy
{
    public sealed partial class TariffPanelView : UserControl, IDisposable
    {
        /// <summary>
        /// Two dialog entries; the switches below treat filter index 1 as XML and 2 as JSON.
        /// </summary>
        private const string FILE_FILTER = "XML файл расписания (*.belrinia.em.tsd.xml)|*.belrinia.em.tsd.xml|JSON файл расписания (*.json)|*.json";

        private readonly DispatcherTimer resortSeasonsTimer;

        public TariffPanelView()
        {
            InitializeComponent();
            readWriteGroup.Visibility = Visibility.Collapsed;
            // One-shot debounce: each date change restarts it, and the tick handler stops it.
            resortSeasonsTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 10) };
            resortSeasonsTimer.Tick += ResortSeasonsTimerHandler;
        }

        private void UpdateReadWriteGroupVisibility()
        {
            readWriteGroup.Visibility = ReadCommand != null && WriteCommand != null ? Visibility.Visible : Visibility.Collapsed;
        }

        public ICommand ReadCommand
        {
            get { return tariffReadButton.Command; }
            set
            {
                tariffReadButton.Command = value;
                UpdateReadWriteGroupVisibility();
            }
        }

        public ICommand WriteCommand
        {
            get { return tariffWriteButton.Command; }
            set
            {
                tariffWriteButton.Command = value;
                UpdateReadWriteGroupVisibility();
            }
        }

        private TariffPanelModel Tariffs
        {
            // A direct cast, so a data context of any other type throws here.
            get { return (TariffPanelModel)DataContext; }
        }

        private TariffPanelModel.TariffBlockViewModel CurrentTariffBlock
        {
            get { return scheduleBlockCombo.SelectedItem as TariffPanelModel.TariffBlockViewModel; }
        }

        private TariffPanelModel.TariffBlockViewModel.Page CurrentTariffPage
        {
            get { return tariffPages.SelectedItem as TariffPanelModel.TariffBlockViewModel.Page; }
            set { tariffPages.SelectedItem = value; }
        }

        private SeasonDaysModel CurrentSeasonDays
        {
            get
            {
                TariffPanelModel.TariffBlockViewModel.Page page = CurrentTariffPage;
                if (page == null)
                    return null;
                return page.Context as SeasonDaysModel;
            }
            set
            {
                // Selects the page wrapping the given season, or clears the selection when no page
                // does. It needs a current block.
                tariffPages.SelectedItem = CurrentTariffBlock.Pages.FirstOrDefault(p => ReferenceEquals(p.Context, value));
            }
        }

        private void AddSeasonClick(object sender, RoutedEventArgs e)
        {
            TariffPanelModel.TariffBlockViewModel block = CurrentTariffBlock;
            if (block == null)
                return;

            SeasonDaysModel season = new SeasonDaysModel();
            IList<SeasonDaysModel> seasons = block.SourceBlock.Seasons;
            seasons.Add(season);
            CurrentSeasonDays = season;
            // The first season of a block gets an end of 31 December.
            if (seasons.Count <= 1)
            {
                season.DayEnd = 31;
                season.MonthEnd = 12;
            }
        }

        private void RemoveSeasonClick(object sender, RoutedEventArgs e)
        {
            TariffPanelModel.TariffBlockViewModel tariff = CurrentTariffBlock;
            // The row's × removes that row's season, whichever page is selected.
            TariffPanelModel.TariffBlockViewModel.Page page = ((FrameworkElement)sender).DataContext as TariffPanelModel.TariffBlockViewModel.Page;
            SeasonDaysModel season = page == null ? null : page.Context as SeasonDaysModel;
            if (season == null || tariff == null)
                return;

            // A season not found in the block is ignored.
            int index = tariff.SourceBlock.Seasons.IndexOf(season);
            if (index < 0)
                return;

            tariff.SourceBlock.Seasons.Remove(season);
            // Keeps the selection near the removed season. Removing the third of three seasons
            // (index 2) leaves 2, so index 1 is selected. Removing the only season gives -1, and
            // the block's first page is selected instead.
            index = Math.Min(index, tariff.SourceBlock.Seasons.Count - 1);
            if (index < 0)
            {
                tariff.SelectedPage = tariff.Pages.First();
                return;
            }
            tariff.SelectedPage = tariff.Pages.First(p => ReferenceEquals(p.Context, tariff.SourceBlock.Seasons[index]));
        }

        private void TariffSaveClick(object sender, RoutedEventArgs e)
        {
            TariffScheduleModel schedule = Tariffs.SourceSchedule;
            // A null result means no errors; otherwise the user is asked whether to save anyway.
            string errors = schedule.Validation();
            if (errors != null && !AppHelper.ShowQuery("В тарифном расписании присутствуют ошибки!" + Environment.NewLine + Environment.NewLine + errors + "Продолжить?"))
                return;

            int filterIndex;
            string path = AppHelper.ShowSaveFileDialog(out filterIndex, FILE_FILTER, null);
            if (path == null)
                return;

            switch (filterIndex)
            {
                case 1:
                    if (XmlStorage.SaveToXmlFile(schedule, path))
                        return;
                    break;
                case 2:
                    if (SaveToJsonFile(schedule, path))
                        return;
                    break;
                // An unknown index shows this message and then also the general save-failure
                // message below.
                default:
                    AppHelper.ShowMessage("Не поддерживаемый формат фала тарифного расписания!", true);
                    break;
            }
            AppHelper.ShowMessage("Не удалсь сохранить файл тарифного расписания!", true);
        }

        private void TariffOpenClick(object sender, RoutedEventArgs e)
        {
            TariffScheduleModel schedule = Tariffs.SourceSchedule;
            int filterIndex;
            string path = AppHelper.ShowOpenFileDialog(out filterIndex, FILE_FILTER);
            if (path == null)
                return;

            // Cleared before loading, and again on failure, so a partly loaded schedule is not
            // left behind.
            schedule.Clear();
            switch (filterIndex)
            {
                case 1:
                    // A non-null result from the XML loader counts as success.
                    if (XmlStorage.LoadFromXmlFile(schedule, path) != null)
                        return;
                    break;
                case 2:
                    if (LoadFromJsonFile(path, schedule))
                        return;
                    break;
                default:
                    AppHelper.ShowMessage("Не поддерживаемый формат фала тарифного расписания!", true);
                    // Returns without the failure message; the schedule is already cleared.
                    return;
            }
            schedule.Clear();
            AppHelper.ShowMessage("Не удалсь открыть файл тарифного расписания!", true);
        }

        private static bool LoadFromJsonFile(string path, TariffScheduleModel source)
        {
            try
            {
                // The JSON is converted to XML and loaded through the same XML reader, so any
                // conversion, read or load exception returns false.
                XmlDocument document = JsonConvert.DeserializeXmlNode(File.ReadAllText(path));
                XmlStorage.LoadFromXmlDocument(source, document);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        private bool SaveToJsonFile(object content, string path)
        {
            XmlDocument document = new XmlDocument();
            // Serialization runs outside the try, so only directory creation and the file write
            // are turned into a false result.
            XmlStorage.SaveToXmlDocument(content, document);
            string json = JsonConvert.SerializeXmlNode(document, Newtonsoft.Json.Formatting.Indented);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, json);
                return true;
            }
            catch
            {
            }
            return false;
        }

        private void TariffSeasonDateChanged(object sender, SelectionChangedEventArgs e)
        {
            resortSeasonsTimer.Stop();
            resortSeasonsTimer.Start();
            // Records which block was being edited, so the tick re-sorts only that block.
            resortSeasonsTimer.Tag = CurrentTariffBlock;
        }

        private void ResortSeasonsTimerHandler(object sender, EventArgs e)
        {
            resortSeasonsTimer.Stop();
            TariffPanelModel.TariffBlockViewModel block = resortSeasonsTimer.Tag as TariffPanelModel.TariffBlockViewModel;
            // Sorts only if that block is still the one selected; otherwise the pending re-sort is
            // dropped.
            if (block != null && ReferenceEquals(CurrentTariffBlock, block))
                block.SortPages();
        }

        public void Dispose()
        {
            // Unhooks and stops the timer so it no longer calls back into this view.
            resortSeasonsTimer.Tick -= ResortSeasonsTimerHandler;
            if (resortSeasonsTimer.IsEnabled)
                resortSeasonsTimer.Stop();
        }
    }
}
