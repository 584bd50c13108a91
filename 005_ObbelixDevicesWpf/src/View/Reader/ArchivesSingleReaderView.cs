/*
 * Shows a table of archive readings for a chosen date range, with one row per archive step and one
 * column per parameter. The view builds a nested view model and sets it as its DataContext, and
 * disposing the view disposes that model. The read command first rebuilds the date rows for the
 * interval. Then, for each active column, it groups consecutive unread cells into runs and
 * requests each run from the provider as one archive read. Results are written back through queued
 * calls that are awaited before the next request, and a date column at position 0 holds each row's
 * timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;

using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Table;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;

using Obbelix.Devices.Drivers;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;

using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Devices.Wpf.View.Reader;
using Obbelix.Devices.Wpf.View.Reader.Internal;

namespace Obbelix.Devices.Wpf.View.Reader
{
    /// <summary>
    /// Интерфейс взаимодействия для ArchivesSingleReaderView.xaml
    /// </summary>
    public sealed partial class ArchivesSingleReaderView : UserControl, IDisposable
    {
        /// <summary>
        /// The view model kept so that Dispose can release it.
        /// </summary>
        readonly ViewModel model;

        public ArchivesSingleReaderView(IList<ParamKindInfo> paramSet, IParamProvider provider)
        {
            InitializeComponent();

            DataContext = model = new ViewModel(paramSet, provider);
        }

        public void Dispose()
        {
            model.Dispose();
        }

        /// <summary>
        /// Adds an end date and a leading date column to the archive reader model, and defines the
        /// read command that fills the value columns row by row.
        /// </summary>
        private sealed class ViewModel : ArchiveReaderViewModel
        {
            /// <summary>
            /// End of the read interval; the start comes from DateStart in the base model.
            /// </summary>
            public ArchiveDateViewModel DateEnd { get; private set; }

            public override ArchiveType Archive
            {
                get
                {
                    return base.Archive;
                }
                set
                {
                    // Assigns the value to the base property and to DateEnd, so the end date uses
                    // the same archive type as the selected archive.
                    DateEnd.ArchiveType = base.Archive = value;
                }
            }

            public ViewModel(IList<ParamKindInfo> paramSet, IParamProvider provider)
                : base(paramSet)
            {
                DateEnd = new ArchiveDateViewModel()
                {
                    Value = DateTime.Now
                };

                // The date column must stay at index 0, because DateRowModel.DateCell casts the
                // row's first cell to DateCellModel.
                Columns.Insert(0, new DateColumnModel());

                Rows = new System.Collections.ObjectModel.ObservableCollection<RowModel>();

                // A typed view over Rows, so the read can treat every row as a DateRowModel.
                var rows = new ListWrapperCast<RowModel, DateRowModel>(Rows);

                // The command can run only while IsHasActiveValueColumns is true; each run
                // replaces any earlier job and registers a new one for progress display.
                ReadCommand = new AsyncCommand(async () =>
                {
                    TaskJob?.Cancel();
                    TaskJob = new TaskJobVisual(
                        new IconicHeader("Чтение архивных показаний", "Device.Pulsar.Console.Archives"),
                        ReadProgressBar.Maximum);
                    TaskJobRegister.Add(TaskJob);

                    // The archive type and both dates are captured once, so edits made during the
                    // read do not change the interval being processed.
                    var archiveType = Archive;

                    var start = DateStart.Value;
                    var end = DateEnd.Value;

                    // A reversed interval shows a message and finalizes the command before any row
                    // is changed.
                    if (start > end)
                    {
                        AppHelper.ShowMessage("Дата начала больше конечной даты!", true);
                        ReadCommand.AsyncFinalize();
                        return;
                    }


                    // удаляем записи, которые выходят за рамки интервала дат
                    int dateCount = 0;
                    // Aligns rows with the dates from start to end. A row with an equal date keeps
                    // its data, an older row is reused and cleared, and a newer row gets a new row
                    // inserted before it. Example, hourly archive with rows 10:00 and 12:00 and
                    // range 10:00–12:00: index 0 matches, an 11:00 row is inserted at index 1, and
                    // the 12:00 row then matches at index 2.
                    for (DateTime date = start; date <= end; date = archiveType.Increment(date), dateCount++)
                    {
                        if (dateCount >= rows.Count)
                        {
                            rows.Add(new DateRowModel(this, date));
                            continue;
                        }

                        DateRowModel row = rows[dateCount];

                        DateTime d = row.DateCell.DateTime;

                        if (d < date)
                        {
                            row.DateCell.DateTime = date;
                            foreach (var cell in row.Cells.OfType<DataCellModel>())
                                cell.Clear();

                            continue;
                        }

                        if (d > date)
                            rows.Insert(dateCount, new DateRowModel(this, date));
                    }
                    // Drops rows left after the last date of the interval.
                    while (rows.Count > dateCount)
                        rows.RemoveAt(rows.Count - 1);

                    var columns = ActiveValueColumns;

                    if (columns.Count <= 0)
                        throw new InvalidOperationException();

                    // For each active column, clears every cell that is Normal or Error and counts
                    // it. That count is the column's share of the progress bar and the amount
                    // still to report.
                    int[] totals = columns.Select(column =>
                    {
                        int count = 0;
                        int columnIndex = DataColumns.IndexOf(column);

                        foreach (var row in rows)
                        {
                            var dataCell = (DataCellModel)row.Cells[columnIndex];
                            var state = dataCell.State;

                            if (state == CellState.Normal || state == CellState.Error)
                            {
                                dataCell.Clear();
                                count++;
                            }
                        }

                        return count;
                    }).ToArray();

                    ReadProgressBar.Maximum = totals.Sum();

                    for (int ci = 0; ci < columns.Count && !TaskJob.IsCanceled; ci++)
                    {
                        var column = columns[ci];

                        // Takes the last kind in the parameter's list whose archive type is not
                        // above the selected one. First throws if no kind qualifies.
                        var kinds = kindsByParam[column.Info];
                        int index = DataColumns.IndexOf(column);
                        var kind = kinds.Select(k => k).Reverse().First(k => archiveType >= GetArchiveTypeByKind(k));
                        // When the chosen kind belongs to a lower archive type, each request
                        // covers a single date instead of a whole run.
                        bool isArchiveKind = GetArchiveTypeByKind(kind) == archiveType;

                        int rowIndex = 0;

                        // The local function reads rowIndex when it is called, so it always
                        // returns the cell of the row being processed now.
                        DataCellModel getCell() => (DataCellModel)rows[rowIndex].Cells[index];

                        // Advances the shared progress bar and lowers this column's remaining
                        // total by the same amount.
                        Action<int> doProgress = n =>
                        {
                            ReadProgressBar.Progress += n;
                            totals[ci] -= n;
                        };

                        // Once set, every later run in this column is marked Error without sending
                        // a request.
                        bool error = false;
                        for (; rowIndex < rows.Count; )
                        {
                            // Skips cells that are already filled or failed; only Normal cells are
                            // requested.
                            while (rowIndex < rows.Count && rows[rowIndex].Cells[index].State != CellState.Normal)
                                rowIndex++;

                            if (rowIndex >= rows.Count)
                                break;

                            var rowCount = 1;

                            // Extends the run over the following consecutive Normal cells, so a
                            // gap of three unread rows becomes one request with rowCount = 3.
                            while (rowIndex + rowCount < rows.Count && rows[rowIndex + rowCount].Cells[index].State == CellState.Normal)
                                rowCount++;

                            // Marks the rest of the current run as Error, reports it as progress,
                            // and moves rowIndex past it.
                            Action doError = () =>
                            {
                                error = true;

                                doProgress(rowCount);

                                while (rowCount > 0)
                                {
                                    getCell().SetState(CellState.Error);

                                    rowIndex++;
                                    rowCount--;
                                }
                            };

                            if (error)
                            {
                                doError();
                                continue;
                            }

                            bool isComplete = false;

                            // Requests the run from the floored date of its first row. Each
                            // received value advances dateStart, so the loop asks again for
                            // whatever part of the run is still unread.
                            for (DateTime dateStart = archiveType.Floor(rows[rowIndex].DateCell.DateTime); rowCount > 0;)
                            {
                                // For a matching archive kind the end is rowCount - 1 steps after
                                // the start, for example 10:00 to 12:00 for three hourly rows.
                                DateTime dateEnd = isArchiveKind
                                    ? archiveType.Shift(dateStart, rowCount - 1)
                                    : dateStart;

                                var asyncCalls = new List<Task>();

                                var task = new ReadArchiveParamTaskInfo(kind, dateStart, dateEnd);
                                task.ResultReceived += (s, t, result) =>
                                {
                                    // Each result is handled through Caller.Async and the returned
                                    // task is collected, so the request loop can await all updates
                                    // before it checks rowCount.
                                    asyncCalls.Add(Caller.Async(() =>
                                    {
                                        if (result.Error != null)
                                        {
                                            // A cancellation reported by the device leaves the
                                            // cells as they are instead of marking them Error.
                                            if (!(result.Error is OperationCanceledDeviceException))
                                                doError();

                                            return;
                                        }

                                        bool received = false;
                                        foreach (var value in result.Values)
                                        {
                                            received = true;
                                            if (!value.Timestamp.HasValue)
                                            {
                                                doError();
                                                return;
                                            }

                                            DateTime timestamp = value.Timestamp.Value;

                                            // The row takes the device's timestamp, which can
                                            // differ from the requested date.
                                            rows[rowIndex].DateCell.DateTime = timestamp;
                                            dateStart = archiveType.Increment(dateStart);

                                            var dataCell = getCell();
                                            dataCell.Data = value.Data;
                                            // A value without data is shown as Empty, not as
                                            // Error.
                                            dataCell.SetState(value.Data.HasValue ? CellState.Good : CellState.Empty);
                                            doProgress(1);

                                            rowIndex++;
                                            rowCount--;
                                        }

                                        // A result with no values would repeat the same request,
                                        // so the rest of the run is marked Error.
                                        if (!received)
                                            doError();
                                    }));
                                };

                                if (TaskJob.IsCanceled)
                                    break;

                                // A new TaskJobBase is passed for the request, not the visual
                                // TaskJob, so cancelling this read is checked only between
                                // requests.
                                await provider.CreateParamTask(new TaskJobBase(), task);

                                if (asyncCalls.Count > 0)
                                    await Task.WhenAll(asyncCalls);
                                else
                                {
                                    // No result event means the device returned nothing, so the
                                    // column's remaining total is reported as done and the column
                                    // is left.
                                    doProgress(totals[ci]);

                                    isComplete = true;
                                    break;
                                }
                            }

                            // Leaves this column after an empty response or a cancellation and
                            // moves on to the next column.
                            if (isComplete || TaskJob.IsCanceled)
                                break;
                        }
                    }

                    // The command is finalized and the job is cancelled and unregistered whether
                    // the read ended normally or was cancelled.
                    ReadCommand.AsyncFinalize();
                    TaskJob.Cancel();
                    TaskJobRegister.Remove(TaskJob);

                    ReadProgressBar.Maximum = 0;

                    UpdateHighlight();
                },
                    () => IsHasActiveValueColumns
                );
            }

            /// <summary>
            /// The leading column. It has no readout selection, a fixed width of 120, and cells
            /// that show the row's timestamp.
            /// </summary>
            private sealed class DateColumnModel : ItemColumnModel
            {
                public override string Name
                {
                    get
                    {
                        return "Дата и время";
                    }
                }

                public override SelectionGroupModel ReadoutSelection
                {
                    get
                    {
                        return null;
                    }
                }

                public override double Width
                {
                    get
                    {
                        return 120;
                    }
                }

                public override ITableCell CellFactory()
                {
                    return new DateCellModel(this);
                }
            }

            /// <summary>
            /// A row whose first cell is the date cell; the constructor sets the date right after
            /// the base constructor has built the cells.
            /// </summary>
            private sealed class DateRowModel : RowModel
            {
                public DateCellModel DateCell
                {
                    get
                    {
                        return (DateCellModel)FirstCell;
                    }
                }

                public DateRowModel(ReaderViewModel viewModel, DateTime dateTime)
                    : base(viewModel)
                {
                    DateCell.DateTime = dateTime;
                }
            }

            /// <summary>
            /// Holds a row's timestamp and reports it as text; its state never changes.
            /// </summary>
            private sealed class DateCellModel : BaseCellModel
            {
                DateTime dateTime;

                internal DateCellModel(DateColumnModel column)
                    : base(column)
                { }

                public override SelectionModel ReadoutSelection
                {
                    get
                    {
                        return null;
                    }
                }

                public override CellState State
                {
                    get
                    {
                        // Always Normal, so the date cell never shows a read state of its own.
                        return CellState.Normal;
                    }
                }

                public override string Text
                {
                    get
                    {
                        // Formats, for example, 5 March 2024 14:30:00 as "05.03.24 14:30:00".
                        return dateTime.ToString("dd.MM.yy HH:mm:ss");
                    }
                }

                public DateTime DateTime
                {
                    get
                    {
                        return dateTime;
                    }
                    set
                    {
                        // Setting the same value raises no notifications, so rows whose date
                        // already matches are not redrawn.
                        if (dateTime == value)
                            return;

                        dateTime = value;

                        DoDataChanged();
                        DoPropertyChanged(nameof(DateTime));
                    }
                }
            }
        }
    }
}
