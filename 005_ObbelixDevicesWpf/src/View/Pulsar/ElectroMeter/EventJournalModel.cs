/*
 * A view model for an electricity meter's event journal. EventInfo describes each kind of event,
 * and Event wraps one with a selection checkbox and a status. Record is one occurrence of an
 * event, with start and end times and detail bytes decoded to text. AllRecords is filtered down to
 * the records of selected events, and the result is shown through a view sorted by start time that
 * can also be grouped by event name. Selection changes in any Event call back into the parent,
 * which refilters the records and recomputes the "all events" flag. The export command writes the
 * displayed records to an Excel sheet with EPPlus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;
using static Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.EventJournalModel.EventInfo;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter
{
    public sealed class EventJournalModel : BaseViewModel
    {
        /// <summary>
        /// Describes one kind of journal event: an index in 0..65535, a name, a category, and a
        /// function that turns raw detail bytes into readable text.
        /// </summary>
        public sealed class EventInfo
        {
            public enum CategoryKind
            {
                [Description("Критичные события")]
                Critical,
                [Description("События качества сети")]
                Quality,
                [Description("Прочие события")]
                Other
            }

            public EventInfo(int index, string name, CategoryKind category, Func<byte[], string> decodeDetails)
            {
                // An index outside 0..ushort.MaxValue throws. A null or empty name throws
                // ArgumentNullException, so an empty name is rejected the same way as null.
                if (index < 0 || index > ushort.MaxValue)
                    throw new ArgumentOutOfRangeException(nameof(index));

                if (string.IsNullOrEmpty(name))
                    throw new ArgumentNullException(nameof(name));

                if (decodeDetails == null)
                    throw new ArgumentNullException(nameof(decodeDetails));

                Name = name;
                Index = index;
                Category = category;
                DecodeDetails = decodeDetails;
            }

            public int Index { get; private set; }

            public string Name { get; private set; }

            public CategoryKind Category { get; private set; }

            public Func<byte[], string> DecodeDetails { get; private set; }
        }

        /// <summary>
        /// One occurrence of an event. Info is read through the parent Event, so decoding, grouping
        /// and export colouring all use that event's descriptor.
        /// </summary>
        public sealed class Record : BaseViewModel<Event>
        {
            public Record(Event parent, DateTime timeStart)
                : base(parent)
            {
                StartDateTime = timeStart;
            }

            public DateTime StartDateTime { get; private set; }

            private DateTime? endDateTime;
            public DateTime? EndDateTime
            {
                get
                {
                    return endDateTime;
                }
                set
                {
                    if (endDateTime == value)
                        return;

                    endDateTime = value;
                    // EndDateTimeString is computed from EndDateTime and has no setter of its own,
                    // so its change notification must be raised here.
                    DoPropertyChanged("EndDateTime");
                    DoPropertyChanged("EndDateTimeString");
                }
            }

            public string EndDateTimeString
            {
                get
                {
                    // A record with no end time is shown as "∞".
                    if (!EndDateTime.HasValue)
                        return "∞";

                    return EndDateTime.Value.ToString("dd.MM.yy HH:mm:ss");
                }
            }

            private byte[] detailsRaw;
            public byte[] DetailsRaw
            {
                get
                {
                    return detailsRaw;
                }
                // If the same array instance is assigned, nothing happens. Null resets the text to
                // "нет данных". If DataHelper.ComapreLists returns true for the old and new
                // arrays, the old array is kept and decoding is skipped. Only DetailsText raises a
                // change notification; DetailsRaw itself raises none.
                set
                {
                    if (detailsRaw == value)
                        return;

                    if (value == null)
                    {
                        DetailsText = "нет данных";
                        detailsRaw = null;
                        return;
                    }

                    if (detailsRaw != null && DataHelper.ComapreLists(detailsRaw, value))
                        return;

                    detailsRaw = value;
                    DetailsText = Info.DecodeDetails(value);
                }
            }

            private string detailsText = "нет данных";
            public string DetailsText
            {
                get
                {
                    // Never returns null, because a null stored text reads as an empty string.
                    return detailsText ?? string.Empty;
                }
                private set
                {
                    if (detailsText == value)
                        return;

                    detailsText = value;
                    DoPropertyChanged("DetailsText");
                }
            }

            public EventInfo Info
            {
                get { return Parent.Info; }
            }
        }

        /// <summary>
        /// One event kind in the journal, carrying the user's selection and the last reported
        /// status.
        /// </summary>
        public sealed class Event : BaseViewModel<EventJournalModel>
        {
            public Event(EventInfo info, EventJournalModel parent)
                : base(parent)
            {
                Info = info;
            }

            public EventInfo Info { get; private set; }

            private string status;
            /// <summary>
            /// Статус журнала событий, настройка флага "Включить в список активных".
            /// </summary>
            public string Status
            {
                get
                {
                    return status ?? "нет данных";
                }
                set
                {
                    // Updates are ignored while the event is unselected, so an unselected event
                    // keeps its old status. The getter shows "нет данных" until a status has been
                    // set.
                    if (status == value || !IsSelected)
                        return;

                    status = value;
                    DoPropertyChanged("Status");
                }
            }

            public const string STATUS_NO_EVENTS = "нет событий";

            private bool isStatusError;
            public bool IsStatusError
            {
                get
                {
                    return isStatusError;
                }
                set
                {
                    // Like Status, this flag can only change while the event is selected.
                    if (isStatusError == value || !IsSelected)
                        return;

                    isStatusError = value;
                    DoPropertyChanged("IsStatusError");
                }
            }

            private bool isSelected = true;
            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    if (isSelected == value)
                        return;

                    isSelected = value;
                    DoPropertyChanged("IsSelected");
                    // Tells the parent to refilter the displayed records and recompute
                    // TotalSelected. The parent skips this while it is setting every event at
                    // once.
                    Parent.UpdateTotalSelected();
                }
            }
        }

        /// <summary>
        /// Groups records by event name. Names match through object.Equals, so two groups are the
        /// same when their name strings are equal.
        /// </summary>
        private sealed class RecordGrouping : PropertyGroupDescription
        {
            public override bool NamesMatch(object thisgroup, object othergroup)
            {
                return object.Equals(thisgroup, othergroup);
            }

            public override object GroupNameFromItem(object item, int level, CultureInfo culture)
            {
                return ((Record)item).Info.Name;
            }
        }

        private EventJournalModel.RecordGrouping grouping;
        private readonly ObservableCollection<Record> displayedRecords;
        private readonly ListCollectionView displayedRecordsView;
        /// <summary>
        /// Used only in the export file name and the sheet name.
        /// </summary>
        private uint deviceAddress;
        /// <summary>
        /// true, когда все события выбраны и записи каждого события отображаются. Устанавливается в true при создании объекта.
        /// </summary>
        private bool totalSelected = true;
        /// <summary>
        /// true, когда свойство <see cref="TotalSelected"/> меняется объектом. Во время выполнения этой блокировки <see cref="UpdateTotalSelected"/> не выполняется.
        /// </summary>
        private bool totalSelectedLock;

        public EventJournalModel(uint deviceAddress)
        {
            this.deviceAddress = deviceAddress;

            var events = new ObservableCollection<Event>();
            // Реагируем на добавление новых источников, наблюдая коллекцию, а не событие.
            events.CollectionChanged += (s, e) => UpdateTotalSelected();
            // Events start empty, and TotalSelected starts true.
            Events = events;

            var allRecords = new ObservableCollection<Record>();
            // Во время добавления источников во время выполнения абсолютно необходимо выполнять перепроверку выделения.
            allRecords.CollectionChanged += (s, e) => UpdateFilteredRecords();
            AllRecords = allRecords;
            displayedRecords = new ObservableCollection<Record>();
            // The view wraps only the filtered collection and sorts it by StartDateTime in
            // ascending order, whatever the insertion order.
            displayedRecordsView = new ListCollectionView(displayedRecords);
            displayedRecordsView.SortDescriptions.Add(new SortDescription(nameof(Record.StartDateTime), ListSortDirection.Ascending));
            // displayedRecordsView не содержит GroupDescription, поэтому группировка не отображается.

            RefreshProgressBar = new ProgressViewModel();
            RemoveProgressBar = new ProgressViewModel();
            ExportExcelCommand = new RelayCommand(ExportExcel);
        }

        /// <summary>
        /// Each descriptor becomes a new, selected Event. Each Add raises CollectionChanged and so
        /// triggers its own UpdateTotalSelected. Duplicate descriptors are not checked.
        /// </summary>
        public void AddEvents(params EventInfo[] infoItems)
        {
            foreach(var item in infoItems)
                Events.Add(new Event(item, this));
        }

        /// <summary>
        /// Brings displayedRecords in line with AllRecords and the selection, in two passes.
        /// Removal walks backwards, so RemoveAt does not shift the items that are still to be
        /// checked. The second pass appends selected records that are missing. For example, if
        /// displayed is [A, B], B's event is deselected and C of a selected event is added to
        /// AllRecords, the result is [A, C]. Both passes use a linear Contains, so the cost grows
        /// with the product of the two collection sizes.
        /// </summary>
        private void UpdateFilteredRecords()
        {
            for (int i = displayedRecords.Count - 1; i >= 0; i--)
            {
                var row = displayedRecords[i];
                if (!row.Parent.IsSelected || !AllRecords.Contains(row))
                {
                    displayedRecords.RemoveAt(i);
                }
            }
            foreach (var row in AllRecords)
            {
                if (!row.Parent.IsSelected)
                    continue;

                if (!displayedRecords.Contains(row))
                {
                    displayedRecords.Add(row);
                }
            }
        }

        /// <summary>
        /// Обновление выделения чек-бокса "Все события" на основе выделения чек-боксов конкретных событий.
        /// </summary>
        private void UpdateTotalSelected()
        {
            // While TotalSelected is looping over the events, both the filtering and the flag
            // update are skipped. The setter makes one call after it releases the lock.
            if (totalSelectedLock)
                return;

            UpdateFilteredRecords();

            // All returns true when Events is empty, so with no events the flag settles at true.
            bool value = Events.All(e => e.IsSelected);
            if (totalSelected == value)
                return;

            totalSelected = value;
            DoPropertyChanged("TotalSelected");
        }

        public IList<Event> Events { get; private set; }

        public IList<Record> AllRecords { get; private set; }

        public IEnumerable RecordsView
        {
            get { return displayedRecordsView; }
        }

        public bool TotalSelected
        {
            get
            {
                return totalSelected;
            }
            // Sets every event to the same value under the lock, so N events cause one refilter
            // instead of N. For example, setting false with three events makes three IsSelected
            // changes that each return early, then one final update that sets totalSelected to
            // false and raises the notification. With no events, the final recompute gives true
            // again, so setting false has no lasting effect.
            set
            {
                if (totalSelected == value)
                    return;

                totalSelectedLock = true;
                try
                {
                    foreach (var source in Events)
                        source.IsSelected = value;
                }
                finally
                {
                    totalSelectedLock = false;
                    UpdateTotalSelected();
                }
            }
        }

        public bool IsGrouping
        {
            get { return grouping != null; }
            set
            {
                // True adds a name grouping to the view. False clears every group description on
                // the view, not only this grouping.
                if (IsGrouping == value)
                    return;

                if (value)
                {
                    grouping = new RecordGrouping();
                    displayedRecordsView.GroupDescriptions.Add(grouping);
                }
                else
                {
                    grouping = null;
                    displayedRecordsView.GroupDescriptions.Clear();
                }
            }
        }

        public ProgressViewModel RefreshProgressBar { get; private set; }

        public ProgressViewModel RemoveProgressBar { get; private set; }

        public ICommand ExportExcelCommand { get; }

        private void ExportExcel()
        {
            // Exports only displayedRecords, so the records of unselected events are left out.
            string nameFile = $"Журнал событий электросчётчика {this.deviceAddress}.xlsx";
            var path = AppHelper.ShowSaveFileDialog("Файлы Excel (*.xlsx)|*.xlsx", nameFile);
            // A null path means the save dialog was cancelled.
            if (path == null)
                return;

            using (var package = new ExcelPackage())
            using (var page = package.Workbook.Worksheets.Add($"{deviceAddress} {DateTime.Now:d}"))
            {
                var cells = page.Cells;

                var columns = new List<string>() { "Событие", "Дата начала", "Дата завершения", "Детали" };

                Coord legendCoord = new Coord(2, 2); // Заполнение таблицы начинается с ячейки B2.
                // The legend takes row 2, and the first table starts two rows below it.
                legendCoord = AddLegendType(legendCoord, page, cells, columns);

                if (!IsGrouping)
                {
                    // Ungrouped export is one table with no title row, newest first. This is the
                    // reverse of the on-screen ascending sort.
                    AddTable(legendCoord, displayedRecords.OrderByDescending(record => record.StartDateTime), page: page, cells: cells, columns: columns);
                }
                else
                {
                    // Grouped export writes one titled table per event name. Groups come in order
                    // of first appearance in displayedRecords, and records within a group keep
                    // that collection's order rather than being sorted by time.
                    foreach (var group in displayedRecords.GroupBy(row => row.Info.Name))
                    {
                        var tableName = group.First().Info.Name;

                        // Перемещаем строку описания и легенду типов таблиц для каждого источника.
                        legendCoord = AddTable(legendCoord, group, tableName, page, cells, columns);
                    }
                }

                // Columns 2 to 5 (B to E) hold the four table columns and are autofitted to their
                // content.
                for (int i = 2; i < 2 + columns.Count; i++)
                {
                    page.Column(i).AutoFit();
                }

                // When printed, the sheet fits one page wide with no limit on the number of pages
                // down.
                page.PrinterSettings.FitToPage = true;
                page.PrinterSettings.FitToWidth = 1;
                page.PrinterSettings.FitToHeight = 0;

                try
                {
                    package.SaveAs(new FileInfo(path));
                }
                catch (Exception)
                {
                    // Any failure while saving, such as a file locked by another program, is
                    // reported to the user, and no file is written.
                    AppHelper.ShowMessage("Не удалось записать файл!", true);
                    return;
                }
            }
        }

        /// <summary>
        /// Writes one bold, white-on-colour cell per category in enum order, Critical, Quality and
        /// Other. Starting at B2 these fill B2, C2 and D2. It returns row 4, column 2, leaving one
        /// blank row before the tables.
        /// </summary>
        private static Coord AddLegendType(Coord legendCoord, ExcelWorksheet page, ExcelRange cells, List<string> headerCols)
        {
            var values = Enum.GetValues(typeof(EventInfo.CategoryKind));
            foreach (var value in values)
            {
                var cell = cells[legendCoord.Row, legendCoord.Column];
                cell.Value = EnumHelper.FriendlyName((EventInfo.CategoryKind)value);
                cell.Style.Font.Bold = true;
                ExcelHelper.SetCellStyle(cell, ExcelBorderStyle.None, backcolor: GetColor((EventInfo.CategoryKind)value), color: Color.White);

                ++legendCoord.Column;
            }

            legendCoord.Row += 2;
            legendCoord.Column = 2;

            return legendCoord;
        }

        /// <summary>
        /// Writes the header, then the rows. AddTableContent returns the row after the last record,
        /// so the row is stepped back to the last data row before the border is drawn. The border
        /// range starts at the first data row in column 2 and ends at that last row and at the
        /// column the content step returned. Adding 2 leaves one blank row before the next table.
        /// For example, a table starting at row 4 with no title and three records has its header on
        /// row 4, data on rows 5 to 7, and the next table starting at row 9.
        /// </summary>
        private static Coord AddTable(Coord tableCoord, IEnumerable<Record> records, string tableName = null, ExcelWorksheet page = null, ExcelRange cells = null, List<string> columns = null)
        {
            var newCoord = AddTableHeader(tableCoord, tableName, page, cells, columns);
            tableCoord = AddTableContent(newCoord, records, page, cells, columns);

            tableCoord.Row--;
            cells[newCoord.Row, 2, tableCoord.Row, tableCoord.Column].Style.Border.BorderAround(ExcelBorderStyle.Medium);

            tableCoord.Row += 2;
            return tableCoord;
        }

        /// <summary>
        /// An optional merged title row 20 high, spanning all the columns, comes before the header
        /// row of column names, which is 27 high. The result always points to the next row at
        /// column 2, whatever column the header started in.
        /// </summary>
        private static Coord AddTableHeader(Coord headerCoord, string tableName = null, ExcelWorksheet page = null, ExcelRange cells = null, List<string> columns = null)
        {
            if (tableName != null)
            {
                page.Row(headerCoord.Row).Height = 20;
                var range = cells[headerCoord.Row, headerCoord.Column, headerCoord.Row, headerCoord.Column + columns.Count - 1];
                range.Merge = true;
                range.Value = tableName;
                ExcelHelper.SetCellStyle(range, ExcelBorderStyle.Medium, backcolor: Color.FromArgb(242, 242, 242));

                headerCoord.Row++;
            }

            page.Row(headerCoord.Row).Height = 27;
            foreach (var col in columns)
            {
                var cell = cells[headerCoord.Row, headerCoord.Column];
                cell.Value = col;
                ExcelHelper.SetCellStyle(cell, ExcelBorderStyle.Medium, backcolor: Color.FromArgb(242, 242, 242));

                ++headerCoord.Column;
            }

            headerCoord.Row++;
            headerCoord.Column = 2;
            return headerCoord;
        }

        /// <summary>
        /// Writes one row, 20 high, for each record: name, start, end and decoded details. Each
        /// cell is outlined in its category's colour. A missing end time is written as a null
        /// value. The returned coordinate is the row after the last record, at column 2.
        /// </summary>
        private static Coord AddTableContent(Coord coord, IEnumerable<Record> records, ExcelWorksheet page, ExcelRange cells, List<string> columns)
        {
            foreach (var record in records)
            {
                var borderColor = GetColor(record.Info.Category);

                var cell = cells[coord.Row, coord.Column];
                cell.Value = record.Info.Name;
                ExcelHelper.SetCellStyle(cell, ExcelBorderStyle.Thin, color: borderColor);
                ++coord.Column;

                cell = cells[coord.Row, coord.Column];
                cell.Value = record.StartDateTime;
                cell.Style.Numberformat.Format = "dd.MM.yyyy hh:mm:ss";
                ExcelHelper.SetCellStyle(cell, ExcelBorderStyle.Thin, color: borderColor);
                ++coord.Column;

                cell = cells[coord.Row, coord.Column];
                cell.Value = record.EndDateTime;
                cell.Style.Numberformat.Format = "dd.MM.yyyy hh:mm:ss";
                ExcelHelper.SetCellStyle(cell, ExcelBorderStyle.Thin, color: borderColor);
                ++coord.Column;

                cell = cells[coord.Row, coord.Column];
                cell.Value = record.DetailsText;
                ExcelHelper.SetCellStyle(cell, ExcelBorderStyle.Thin, color: borderColor);
                cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

                page.Row(coord.Row).Height = 20;
                coord.Row++;
                coord.Column = 2;
            }

            coord.Column = 2;

            return coord;
        }

        /// <summary>
        /// These colours are used both for the legend backgrounds and for the borders of the record
        /// cells. Any value outside the three categories throws.
        /// </summary>
        internal static Color GetColor(EventInfo.CategoryKind category)
        {
            switch (category)
            {
                case EventInfo.CategoryKind.Critical:
                    return Color.FromArgb(240, 60, 60);
                case EventInfo.CategoryKind.Quality:
                    return Color.FromArgb(162, 109, 30);
                case EventInfo.CategoryKind.Other:
                    return Color.FromArgb(44, 129, 187);
                default:
                    throw new ArgumentOutOfRangeException(nameof(category));
            }
        }
    }
}
