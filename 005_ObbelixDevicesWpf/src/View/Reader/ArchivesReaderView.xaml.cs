/*
 * Hosts a grid that reads a device's archived parameter values over a chosen date range. The
 * control builds a nested ViewModel from a parameter set and a provider, binds it as DataContext
 * and disposes it with itself. UpdateArchives builds the list of archive types the active columns
 * can be read in, and the Archive property keeps both date pickers on one type. Read first aligns
 * the date rows with the range, then, column by column, requests each run of unread cells from the
 * provider and fills them as results arrive, marking failures and updating a progress bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;
using Obbelix.Wpf.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Devices.Wpf.View.Reader.Internal;
using Obbelix.Helpers.Model.Table;
using Obbelix.Helpers.Model.Table.Event;

namespace Obbelix.Devices.Wpf.View.Reader
{
    public sealed partial class ArchivesReaderView : UserControl, IDisposable
    {
        #region Внутренние архитектурные компоненты
        private readonly ViewModel model;
        #endregion

        #region Конструкторы базовые
        public ArchivesReaderView(IList<ParamKindInfo> paramSet, IParamProvider provider)
        {
            InitializeComponent();
            // The model is kept in a field as well as set as DataContext, so that Dispose can
            // release the same instance.
            DataContext = this.model = new ViewModel(paramSet, provider);
        }
        #endregion

        public void Dispose()
        {
            model.Dispose();
        }

        /// <summary>
        /// Неактивные параметры.
        /// </summary>
        public static readonly HashSet<Guid> DeselectedParams = new HashSet<Guid>();

        #region View model

        private sealed partial class ViewModel : ReaderViewModel
    {
        #region Вспомогательные классы

        public enum ArchiveKind { Implict, Partial, Full }

        /// <summary>
        /// Элемент выбора архива.
        /// </summary>
        public sealed class ArchiveSelectorItem
        {
            /// <summary>
            /// Конструктор.
            /// </summary>
            internal ArchiveSelectorItem(ArchiveType type, ArchiveKind kind)
            {
                Type = type;
                Kind = kind;
            }

            /// <summary>
            /// Вид включения данного архива в начальные данные.
            /// </summary>
            public ArchiveKind Kind { get; private set; }

            /// <summary>
            /// Тип архива.
            /// </summary>
            public ArchiveType Type { get; private set; }

            /// <summary>
            /// Наименование архива.
            /// </summary>
            public string Name { get { return EnumHelper<ArchiveType>.FriendlyName(Type); } }
        }
        #endregion

        #region Внутренние архитектурные компоненты, Свойства

        /// <summary>
        /// Архив, который считывается.
        /// </summary>
        public ArchiveType Archive
        {
            // The selected archive type is stored only in the date pickers; DateStart is read as
            // the source.
            get { return DateStart.ArchiveType; }
            set 
            {
                if (DateStart.ArchiveType == value)
                    return;
                // Both pickers get the same type, so start and end dates always step by the same
                // interval. The notification is raised only on an actual change.
                DateEnd.ArchiveType = DateStart.ArchiveType = value;
                DoPropertyChanged("Archive");
            }
        }
        public override bool IsPeriodReadingAllow { get { return false; } }

        /// <summary>
        /// Список наименований архивов для выбора.
        /// </summary>
        public IList<ArchiveSelectorItem> Archives { get; private set; }

        /// <summary>
        /// Выбор начальной даты чтения данных.
        /// </summary>
        public ArchiveDateViewModel DateStart { get; private set; }
        /// <summary>
        /// Выбор конечной даты чтения данных.
        /// </summary>
        public ArchiveDateViewModel DateEnd { get; private set; }
        #endregion

        #region Комманды
        /// <summary>
        /// Метод, перестраивающий таблицу данных и считывающий архивные данные.
        /// </summary>
        public async void Read()
        {
            // The range and archive type are copied once so the whole read uses the same values,
            // even if the user edits the pickers while awaits are pending.
            var context = new
            {
                archiveType = Archive,
                dateStart = DateStart.Value,
                dateEnd = DateEnd.Value
            };
            int[] totals;

            if (context.dateStart > context.dateEnd)
            {
                AppHelper.ShowMessage("Дата начала больше конечной даты!", true);
                // The read command is finalized here as well as at the end; skipping it on this
                // early return would leave the command unfinished.
                AsyncCommandHelper.AsyncFinalize(ReadCommand);
                return;
            }

            // Rows are aligned with the range in place. Example: rows at steps 1, 2, 4 and a range
            // of steps 2 to 4. Step 2 gets row 0 (its date 1 is earlier), relabeled and cleared.
            // Step 3 gets row 1 (date 2), also relabeled and cleared. Step 4 matches row 2 and
            // keeps its values.
            var i = 0;
            for (var d = context.dateStart; d <= context.dateEnd; d = context.archiveType.Increment(d), ++i)
            {
                if (i < rows.Count)
                {
                    var row = rows[i];
                    var cellValue = row.DateCell.DateTime;
                    if (cellValue < d)
                    {
                        row.DateCell.DateTime = d;
                        foreach (var cell in row.Cells.OfType<DataCellModel>())
                            cell.Clear();
                    }
                    else if (cellValue > d)
                        rows.Insert(i, new DateRowModel(this, d));
                }
                else
                    rows.Add(new DateRowModel(this, d));
            }

            // After the loop, i equals the number of dates in the range, so any rows beyond it
            // belong to an older, longer range.
            while (rows.Count > i)
                rows.RemoveAt(rows.Count - 1);

            var columns = ActiveValueColumns;
            // Reading needs at least one active value column; with none, an exception is thrown.
            if (!(columns.Count > 0)) throw new InvalidOperationException();
            // totals[ci] counts the cells still to read in column ci. The progress handlers
            // decrease it, so the bar's maximum equals the sum.
            totals = columns.Select(column => CleanColumnValues(column)).ToArray();

            ReadProgressBar.Maximum = totals.Sum();

            for (var ci = 0; ci < columns.Count; ++ci)
            {
                var column = columns[ci];
                var kinds = kindsByParam[column.Info];

                // From the reversed list, the first kind whose archive type does not exceed the
                // selected one is taken. With kinds of types A < B < C and B selected, that is B.
                // First throws if every kind is coarser than the selection.
                var kind = kinds.Select(k => k).Reverse().First(k => context.archiveType >= GetArchiveType(k));
                var archiveType = GetArchiveType(kind);
                // With an exact match, a whole run of rows is requested in one task. Otherwise
                // each request covers a single date, stepping by the selected type.
                var archiveTypeEquality = archiveType == context.archiveType;
                var index = DataColumns.IndexOf(column);

                var error = false; // Если ошибка с одним из значений при чтении параметра, то оно прерывается.

                for (int rowIndex = 0; rowIndex < rows.Count; )
                {
                    // Cells not in state None were already read or marked and are skipped. Only
                    // cells cleared by CleanColumnValues remain None.
                    while (rowIndex < rows.Count && rows[rowIndex].Cells[index].State != CellState.None)
                        ++rowIndex;
                    if (rowIndex >= rows.Count) break;

                    // rowCount is the length of the run of consecutive unread cells starting at
                    // rowIndex; each run is requested separately.
                    var rowCount = 1;
                    while (rowIndex + rowCount < rows.Count && rows[rowIndex + rowCount].Cells[index].State == CellState.None)
                        ++rowCount;

                    // The lambda captures rowIndex itself, so it always returns the cell at the
                    // current position as rowIndex advances.
                    Func<DataCellModel> getCell = () => (DataCellModel)rows[rowIndex].Cells[index];

                    Action<int> doProgress = n =>
                    {
                        ReadProgressBar.Progress += n;
                        totals[ci] -= n;
                    };
                    // Marks every cell left in the current run as Error, counts them as progress
                    // and moves rowIndex past the run, which ends the request loop.
                    Action doError = () =>
                    {
                        doProgress(rowCount);
                        while (rowCount > 0)
                        {
                            getCell().SetState(CellState.Error);
                            --rowCount; ++rowIndex;
                        }
                    };

                    // After one failure in this column, later runs are not requested; they are
                    // marked Error straight away.
                    if (error)
                    {
                        doError();
                        continue;
                    }

                    var success = false;

                    for (var dateStart = rows[rowIndex].DateCell.DateTime; rowCount > 0; )
                    {
                        // Уточняем диапазон дат, с учетом возможной имитации недостающих архивов
                        var dateEnd = archiveTypeEquality ? context.archiveType.Shift(dateStart, rowCount - 1) : dateStart;

                        // Выполняем чтение архивных данных по параметру в диапазоне дат (в соответствии с типом архива)
                        var asyncCalls = new List<System.Threading.Tasks.Task>();
                        var task = new ReadArchiveParamTaskInfo(kind, dateStart, dateEnd);

                        // Each received result is handled inside a call from Caller.Async. The
                        // returned tasks are collected so that the loop can await them before it
                        // checks rowCount again.
                        task.ResultReceived += (IParamProvider s, ParamTaskInfo t, ParamTaskResult result) =>
                        {
                            asyncCalls.Add(Caller.Async(() =>
                            {
                                // A provider error fails the rest of the run and sets the flag
                                // that fails later runs of this column.
                                if (result.Error != null)
                                {
                                    error = true;
                                    doError();
                                    return;
                                }

                                foreach (var value in result.Values)
                                {
                                    // Values must arrive in strict step order from dateStart. A
                                    // gap or a shifted timestamp fails the rest of the run instead
                                    // of putting a value in the wrong row.
                                    if (value.Timestamp != dateStart)
                                    {
                                        error = true;
                                        doError();
                                        break;
                                    }
                                    dateStart = context.archiveType.Increment(dateStart);

                                    var cell = getCell();
                                    cell.Data = value.Data;
                                    // A value without data is shown as Imitation rather than Good.
                                    cell.SetState(value.Data.HasValue ? CellState.Good : CellState.Imitation);
                                    doProgress(1);

                                    ++rowIndex; --rowCount;
                                }
                            }, false, 0));
                        };

                        // Чтение выполняется в отдельном потоке, нормальное продолжение после ожидания.
                        await provider.CreateParamTask(taskJob, task);

                        // If no result arrived at all, the column is treated as having no further
                        // data: its whole remaining total is added to the progress, and reading of
                        // this column stops.
                        if (asyncCalls.Count > 0)
                            await System.Threading.Tasks.Task.WhenAll(asyncCalls);
                        else
                        {
                            doProgress(totals[ci]);
                            success = true;
                            break;
                        }
                    }

                    if (success) break; // Если данных по параметру больше нет, чтение параметра завершается.
                }
            }

            AsyncCommandHelper.AsyncFinalize(ReadCommand);

            // A maximum of zero resets the progress bar after the read.
            ReadProgressBar.Maximum = 0;

            UpdateHighlight();
        }
        #endregion

        #region Управление таблицей

        /// <summary>
        /// Column for the row timestamps. It has a fixed caption and width, and its cell factory
        /// supplies the DateCellModel that DateRowModel expects as its first cell.
        /// </summary>
        private sealed class DateColumnModel : ColumnModel, IDataTableColumn
        {
            public override string Name { get { return "Дата и время"; } }

            public override ColumnKind Kind { get { return ColumnKind.Item; } }

            public override SelectableBehavior Behavior { get { return null; } }

            public override string Unit { get { return string.Empty; } }

            public double Width { get { return 120; } }

            ITableCell IDataTableColumn.CellFactory()
            {
                return new DateCellModel(this);
            }
        }

        private sealed class DateRowModel : RowModel
        {
            public DateRowModel(ReaderViewModel viewModel, DateTime dateTime) : base(viewModel)
            {
                DateCell.DateTime = dateTime;
            }

            /// <summary>
            /// The cast relies on the first cell of each row being created by DateColumnModel's
            /// factory.
            /// </summary>
            public DateCellModel DateCell { get { return (DateCellModel)FirstCell; } }
        }

        private sealed class DateCellModel : BaseCellModel
        {
            internal DateCellModel(DateColumnModel column) : base(column) { }

            /// <summary>
            /// Date cells always report Normal; only data cells move through the None, Good,
            /// Imitation and Error states.
            /// </summary>
            public override CellState State { get { return CellState.Normal; } }

            private DateTime dateTime;
            /// <summary>
            /// Shows a two-digit year and the time down to seconds.
            /// </summary>
            public override string Text { get { return dateTime.ToString("dd.MM.yy HH:mm:ss"); } }

            public DateTime DateTime
            {
                get { return dateTime; }
                set
                {
                    // Notifications are raised only on an actual change, so relabeling a row with
                    // its own date causes no refresh.
                    if (dateTime == value)
                        return;
                    dateTime = value;
                    DoDataChanged();
                    DoPropertyChanged("DateTime");
                }
            }
        }
        #endregion

        #region Конструкторы базовые
        public ViewModel(IList<ParamKindInfo> paramSet, IParamProvider provider) : base(paramSet, provider)
        {
            Archives = new ObservableCollection<ArchiveSelectorItem>();
            // The range starts and ends at the current UTC time.
            var now = DateTime.UtcNow;
            // Both pickers start with the Minute archive type.
            DateStart = new ArchiveDateViewModel(ArchiveType.Minute, now);
            DateEnd = new ArchiveDateViewModel(ArchiveType.Minute, now);
        }
        #endregion

        #region Формирование структуры сетки считывания данных

        private static ArchiveType GetArchiveType(ParamKindInfo kind)
        {
            // The cast throws if a kind's ValueKind is not an ArchiveValueKind.
            return ((ArchiveValueKind)kind.ValueKind).Type;
        }

        /// <summary>
        /// Rebuilds the archive choices from the active columns. Each offered type must be imitable
        /// from the coarsest first kind among the columns, and each is labeled Full, Partial or
        /// Implict by how many columns have a kind of exactly that type.
        /// </summary>
        private void UpdateArchives()
        {
            // Set when any column is not an integral AccountValueGroup, or has no such group at
            // all.
            var hasNotIntegral = false;
            ArchiveType? minimum = null;
            foreach (var column in ActiveValueColumns)
            {
                var group = column.Info.Group as AccountValueGroup;
                if (group == null || group.Type != AccountValueGroup.ValueType.Integral)
                    hasNotIntegral = true;
                // Only each column's first kind is used. After the loop, minimum holds the
                // greatest of these archive types.
                var archive = GetArchiveType(kindsByParam[column.Info].First());
                if (!minimum.HasValue) minimum = archive;
                else if (minimum < archive) minimum = archive;
            }

            Archives.Clear();
            // With no active columns, the list stays empty and Archive is left unchanged.
            if (!minimum.HasValue)
                return;

            foreach (var type in EnumHelper<ArchiveType>.Values.Where(t => t.CanImitateFrom(minimum.Value)))
            {
                // Возможные варианты считывания данных по каждому параметру для данного архива.
                var kinds = ActiveValueColumns.Where(c => kindsByParam[c.Info].Any(k => GetArchiveType(k) == type));
                // If any column is not integral, only types that every column supports directly
                // are offered. Partial and Implict types are skipped in that case.
                if (hasNotIntegral && kinds.Count() != ActiveValueColumns.Count)
                    continue;

                var kind = ArchiveKind.Implict;
                if (kinds.Count() == ActiveValueColumns.Count)
                    kind = ArchiveKind.Full;
                else if (kinds.Count() > 0)
                    kind = ArchiveKind.Partial;
                Archives.Add(new ArchiveSelectorItem(type, kind));
            }

            // A selection below the new minimum is raised to it. Otherwise the change event is
            // still raised, so bindings re-match the selection against the rebuilt list.
            if (Archive < minimum)
                Archive = minimum.Value;
            else DoPropertyChanged("Archive");
        }
        #endregion

        #region Считывание данных

        /// <summary>
        /// Clears the cells in this column that still need reading and returns their count.
        /// Example: of five cells, two Good, one Error and two None, the three Error and None cells
        /// are cleared and 3 is returned. Good and Imitation values are kept, so they are not read
        /// again.
        /// </summary>
        private int CleanColumnValues(DataColumnModel column)
        {
            var total = 0;
            var columnIndex = DataColumns.IndexOf(column);
            foreach (var row in rows)
            {
                var cell = (DataCellModel)row.Cells[columnIndex];
                var s = cell.State;
                if (s != CellState.None && s != CellState.Error)
                    continue;
                cell.Clear();
                ++total;
            }
            return total;
        }
        #endregion
    }
        #endregion
}
}
