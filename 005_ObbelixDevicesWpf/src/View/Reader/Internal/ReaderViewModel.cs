/*
 * Presents the readings of several devices as a table: one row per provider and one leaf column
 * per parameter, with the parameter groups forming a tree of header columns and checkboxes. The
 * constructor builds that column tree. A subclass then calls ProviderTableSetup once, which
 * inserts the device column and creates the rows. It must also assign ReadCommand, because the
 * other commands and IsBusyByReading are derived from it. UpdateHighlight turns the chosen
 * HighlightKind into column brushes and per-cell opacities, and ExcelCommand writes the visible
 * columns to an .xlsx file with a merged multi-level header. The caller's deselectedParams set is
 * shared and kept in step with the column checkboxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Table;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Devices.Wpf.View.Reader.Internal
{
    /// <summary>
    /// Base view model for the reader table; the subclass supplies ReadCommand,
    /// IsPeriodReadingAllow and the provider rows.
    /// </summary>
    abstract class ReaderViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Backing field for Highlight; its default is None, so the first assignment of any other
        /// kind always triggers UpdateHighlight.
        /// </summary>
        private HighlightKind highlight;
        
        /// <summary>
        /// Factor applied to TableColumnWidth to get column widths in visual units; the Excel
        /// export divides those units by 6.
        /// </summary>
        protected const double WIDTH_SCALE = 100;
        /// <summary>
        /// Lazily filled by DataColumns and never reset, so it reflects Columns as they were at its
        /// first read; ProviderTableSetup inserts the device column before creating rows, which is
        /// where it is first read.
        /// </summary>
        private IList<IDataTableColumn> dataColumns;
        
        /// <summary>
        /// Ids of parameters the user has unchecked; owned by the caller and updated by every
        /// InfoColumnModel when its checkbox changes.
        /// </summary>
        private readonly HashSet<Guid> deselectedParams;

        // Набор разнообразных цветов для подсветки столбцов.
        private static readonly Brush[] columnBrushes;

        /// <summary>
        /// Fills the palette with 18 pale colours whose hue steps by 20 (i * 20 gives 0 to 340) at
        /// saturation 0.25 and value 1; HsvToColor returns a tuple read as R, G, B.
        /// </summary>
        static ReaderViewModel()
        {
            columnBrushes = new Brush[18];
            for(int i = 0; i < columnBrushes.Length; i++)
            {
                var color = MathHelper.HsvToColor(i * 20, 0.25, 1);
                columnBrushes[i] = new SolidColorBrush(Color.FromRgb(color.Item1, color.Item2, color.Item3));
            }
        }

        /// <summary>
        /// Builds one DataColumnModel per distinct parameter and nests it under GroupColumnModels
        /// for its parent groups, creating each group only once.
        /// </summary>
        protected internal ReaderViewModel(IList<ParamKindInfo> paramSet,
            HashSet<Guid> deselectedParams)
        {
            // A null paramSet fails here with a NullReferenceException rather than an
            // ArgumentException.
            if (paramSet.Count <= 0)
                throw new ArgumentException("paramSet");
            if (deselectedParams == null)
                throw new ArgumentNullException("deselectedParams");
            
            this.deselectedParams = deselectedParams;

            // Словарь к выбору способа выделения таблицы.
            Highlights = EnumHelper<HighlightKind>.Values.Select(v =>
                new KeyValuePair<HighlightKind, string>(v, EnumHelper<HighlightKind>.FriendlyName(v))).ToArray();

            // The root selection holds only info columns, so every child it enumerates has a
            // selection model.
            Root = new SelectionColumnGroupModel();
            // Maps each group info to its column, so parameters in the same group share one header
            // column instead of creating duplicates.
            var dictionary = new Dictionary<ParamGroupInfo, GroupColumnModel>();
            // Several ParamKindInfo entries can share one Parent; Distinct gives each parameter a
            // single column.
            foreach (var data in paramSet.Select(p => p.Parent).Distinct())
            {
                var group = Root;
                // GetParents is walked as a path from the top down: each parent is created under
                // the previous one. For two parameters in G1/G2, the first creates G1 under Root
                // and G2 under G1, and the second reuses both.
                foreach (ParamGroupInfo parent in data.GetParents())
                {
                    GroupColumnModel groupColumn;
                    if (!dictionary.TryGetValue(parent, out groupColumn))
                    {
                        groupColumn = new GroupColumnModel(this, parent, group);
                        group.Columns.Add(groupColumn);
                        dictionary.Add(parent, groupColumn);
                    }
                    // The next level and, finally, the data column are attached to the group's own
                    // selection, which is also its child list.
                    group = groupColumn.Selection; 
                }
                group.Columns.Add(new DataColumnModel(this, data, group));
            }

            // Any checkbox change anywhere in the tree re-queries the three commands. ReadCommand
            // must already be assigned by the time a selection changes.
            Root.BubbleSelectionChanged += () =>
                {
                    ReadCommand.DoCanExecuteChanged();
                    ClearCommand.DoCanExecuteChanged();
                    ExcelCommand.DoCanExecuteChanged();
                };
            
            // A separate list from Root.Columns, so the device column that ProviderTableSetup
            // inserts at index 0 is displayed but stays outside the selection tree.
            Columns = new List<ColumnModel>();
            Columns.AddRange(Root.Columns);

            ReadProgressBar = new ProgressViewModel();
            // Clears only the checked value columns, and is disabled while a read runs.
            ClearCommand = new RelayCommand(
                () => ClearColumns(ActiveValueColumns),
                () => !IsBusyByReading);
            // Cancels through TaskJob, so it expects a job to have been assigned while reading.
            CancelReadingCommand = new RelayCommand(() => TaskJob.Cancel(), () => IsBusyByReading);
            // Exports the table as seen: unchecked columns are left out and the rest are packed
            // side by side under a merged header whose depth follows the deepest visible group
            // path.
            ExcelCommand = new RelayCommand(
                () =>
                {
                    // A null file name means the dialog was cancelled, and nothing is written.
                    var filename = AppHelper.ShowSaveFileDialog("Файлы Excel (*.xlsx)|*.xlsx");
                    if (filename == null) return;

                    using(var excel = new ExcelPackage())
                    using(var sheet = excel.Workbook.Worksheets.Add("Данные"))
                    {
                        // Columns without a selection model, such as the device column, always
                        // count as enabled.
                        Func<ColumnModel, bool> isDisabledColumn =
                            c => c.Selection != null && !c.Selection.IsSelected;
                        // visit returns the header rows a column needs: 0 if it is unchecked,
                        // otherwise 1 plus the deepest of its children. A group holding one data
                        // column gives 1 + 1 = 2.
                        Func<ColumnModel, int, int> visit = null;
                        // get takes the maximum over sibling columns; Max throws on an empty list,
                        // so each group must have at least one child, which the constructor
                        // ensures.
                        Func<IEnumerable<ColumnModel>, int> get =
                            columns => columns.Select(c => visit(c, 0)).Max();
                        visit = (column, height) =>
                            {
                                if (isDisabledColumn(column)) return 0;

                                // Дадим и себе строку на заголовок.
                                height++;
                                // Если это группа, то работаем и с нижними уровнями.
                                var group = column as GroupColumnModel;
                                if (group != null) height += get(group.Columns);

                                return height;
                            };
                        var headerHeight = get(Columns);
                        
                        // Текущий диапазон, с которым работают вспомогательные действия.
                        ExcelRange range = null;
                        Action<ExcelBorderStyle> makeBorder =
                            style => range.Style.Border.BorderAround(style);
                        Action<ExcelBorderStyle, string> makeMerge =
                            (border, text) =>
                                {
                                    range.Merge = true;
                                    range.Value = text;
                                    range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                                    range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                    makeBorder(border);
                                };
                        
                        // Таблица начинается не с (1;1), а с (2;2).
                        var basePos = new Coord(2, 2);

                        // Строим заголовок.
                        int n = 0;
                        {
                            Func<ColumnModel, Coord, int> visit2 = null;
                            // Draws a column at a 0-based position inside the header and returns
                            // how many leaf columns it spans. A group lays out its children side
                            // by side one row lower, and a leaf stretches down to the last header
                            // row.
                            visit2 = (column, coord) =>
                                {
                                    int cw = 0; // cw - Column Width
                                    int ch = 1;

                                    // Unchecked columns take no width, so the following siblings
                                    // move left and leave no gap.
                                    if(isDisabledColumn(column)) return cw;
                                    
                                    var group = column as GroupColumnModel;
                                    if(group != null)
                                    {
                                        // Each child starts after the width already used by its
                                        // earlier siblings.
                                        foreach(var c in group.Columns)
                                            cw += visit2(c, new Coord(coord.X + cw, coord.Y + 1));

                                        // A group whose children are all unchecked draws no header
                                        // cell.
                                        if (cw <= 0) return cw;
                                    }
                                    else
                                    {
                                        // With headerHeight 3, a top-level leaf at Y = 0 spans 3
                                        // rows and a leaf inside one group (Y = 1) spans 2 rows.
                                        ch = headerHeight - coord.Y;
                                        cw = 1;
                                        
                                        // Для колонки ширину.
                                        var visualColumn = column as IVisualTableColumn;
                                        // Sets the sheet column width from visual units; a
                                        // TableColumnWidth of 1.2 gives 120 units, which becomes
                                        // 20.
                                        if (visualColumn != null)
                                            sheet.Column(coord.X + basePos.X).Width =
                                                visualColumn.Width / 6;
                                    }

                                    // coord is a struct passed by value, so adding the offset here
                                    // does not move the caller's position.
                                    coord.X += basePos.X;
                                    coord.Y += basePos.Y;

                                    var name = column.Name;
                                    if (!String.IsNullOrEmpty(column.Unit))
                                        name += $" [{column.Unit}]";

                                    // Cells takes fromRow, fromCol, toRow, toCol; the range covers
                                    // ch rows and cw columns.
                                    range = sheet.Cells[coord.Y, coord.X, coord.Y + ch - 1, coord.X + cw - 1];
                                    makeMerge(ExcelBorderStyle.Medium, name);
                                    range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                    range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.FromArgb(0xF2, 0xF2, 0xF2));

                                    return cw;
                                };

                            // Top-level columns are placed one after another, and n accumulates
                            // their widths.
                            foreach(var column in Columns) n += visit2(column, new Coord(n, 0));
                        }

                        // Определяем, где начинается таблица.
                        basePos.Y += headerHeight;
                        
                        // Строим данные.
                        var pos = basePos;
                        // Index i into DataColumns is also used as the index into each row's
                        // Cells, so this relies on the rows having been built from this same list.
                        var id = DataColumns.Cast<ColumnModel>().ToList();
                        for(var i = 0; i < id.Count; i++)
                        {
                            var column = id[i];
                            // Skipped without advancing pos.X, matching the zero width the header
                            // gave unchecked columns.
                            if (isDisabledColumn(column)) continue;

                            pos.Y = basePos.Y;
                            foreach(var row in Rows)
                            {
                                var cell = row.Cells[i];

                                // A single-cell range; makeMerge is reused here only for its
                                // value, centring and thin border.
                                range = sheet.Cells[pos.Y, pos.X, pos.Y, pos.X];
                                makeMerge(ExcelBorderStyle.Thin, cell.Text);
                                
                                // Выравнивание для конечной ячейки.
                                if(column.Kind == ColumnKind.Item)
                                    range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                                pos.Y++;
                            }
                            pos.X++;
                        }

                        // Обводим границей таблицу.
                        range = sheet.Cells[basePos.Y, basePos.X, basePos.Y + Rows.Count - 1, basePos.X + n - 1];
                        makeBorder(ExcelBorderStyle.Medium);

                        // Установка параметров печати.
                        var ps = sheet.PrinterSettings;
                        // One page wide and as many pages high as needed (FitToHeight 0).
                        ps.FitToPage = true;
                        ps.FitToWidth = 1;
                        ps.FitToHeight = 0;

                        // Сохранение.
                        try
                        {
                            // Any exception during saving, such as a file locked by another
                            // program, is reported to the user instead of propagating.
                            excel.SaveAs(new FileInfo(filename));
                        }
                        catch
                        {
                            AppHelper.ShowMessage("Не удалось записать файл!", true);
                        }
                    }
                    
                    
                }, () => IsHasActiveValueColumns && !IsBusyByReading);
        }

        /// <summary>
        /// Null until ProviderTableSetup runs; UpdateHighlight and SelectionReadoutGroupModel
        /// depend on it being set.
        /// </summary>
        public IList<RowModel> Rows { get; protected set; }
        
        public SelectionColumnGroupModel Root { get; private set; }
        
        public IList<ColumnModel> Columns { get; private set; }

        /// <summary>
        /// Leaf columns as returned by TableColumnModelHelper.DataColumns, cached on first read.
        /// </summary>
        public IList<IDataTableColumn> DataColumns
        {
            get
            {
                return dataColumns ??
                    (dataColumns = TableColumnModelHelper.DataColumns(Columns).ToArray());
            }
        }

        /// <summary>
        /// Builds a fresh list on each read and drops item columns such as the device column.
        /// </summary>
        protected IList<DataColumnModel> ValueColumns { get { return DataColumns.OfType<DataColumnModel>().ToList(); }}

        /// <summary>
        /// Every DataColumnModel has a non-null selection (InfoColumnModel rejects null), so
        /// IsSelected is always readable.
        /// </summary>
        protected IList<DataColumnModel> ActiveValueColumns
        {
            get { return ValueColumns.Where(p => p.Selection.IsSelected).ToList(); }
        }

        protected bool IsHasActiveValueColumns { get { return ActiveValueColumns.Count > 0; }}

        /// <summary>
        /// Setting the current value does nothing; any other value raises the notification and
        /// recolours the table.
        /// </summary>
        public HighlightKind Highlight
        {
            get { return highlight; }
            set
            {
                if (highlight == value) return;
                highlight = value;
                DoPropertyChanged("Highlight");
                UpdateHighlight();
            }
        }
        
        /// <summary>
        /// A plain property without change notification.
        /// </summary>
        public bool IsPeriodReading { get; set; }

        public abstract bool IsPeriodReadingAllow { get; }

        /// <summary>
        /// Busy means ReadCommand cannot currently execute; the ReadCommand setter raises the
        /// change notification for this property.
        /// </summary>
        public bool IsBusyByReading { get { return !ReadCommand.CanExecute(null); }}

        /// <summary>Выполняемая работа.</summary>
        protected TaskJobVisual TaskJob
        {
            get { return taskJob; }
            set
            {
                // The job being replaced is cancelled first, so only the last assigned job keeps
                // running.
                if (taskJob != null) taskJob.Cancel();
                taskJob = value;
            }
        }

        /// <summary>
        /// Pairs of HighlightKind and display name, for choosing the highlight mode.
        /// </summary>
        public IList<KeyValuePair<HighlightKind, string>> Highlights { get; private set; }

        public ICommand ReadCommand
        {
            get { return readCommand; }
            // Assigned by the subclass after the base constructor, when ClearCommand already
            // exists.
            protected set
            {
                readCommand = value;
                // Both IsBusyByReading and ClearCommand's enabled state derive from
                // ReadCommand.CanExecute, so they are refreshed together.
                readCommand.CanExecuteChanged += (sender, e) =>
                    {
                        DoPropertyChanged("IsBusyByReading");
                        ClearCommand.DoCanExecuteChanged();
                    };
            }
        }

        public ICommand ClearCommand { get; protected set; }

        public ICommand CancelReadingCommand { get; private set; }

        public ICommand ExcelCommand { get; private set; }
        /// <summary>
        /// Backing field for TaskJob.
        /// </summary>
        private TaskJobVisual taskJob;
        /// <summary>
        /// Backing field for ReadCommand.
        /// </summary>
        private ICommand readCommand;

        // Полоса прогресса чтения.
        public ProgressViewModel ReadProgressBar { get; private set; }

        /// <summary>
        /// Cancels the running job and disposes the device cells, which detaches them from their
        /// providers' PropertyChanged. It expects Rows to have been created.
        /// </summary>
        public void Dispose()
        {
            if(TaskJob != null) TaskJob.Cancel();
            foreach (var cell in Rows.Select(r => r.FirstCell).OfType<IDisposable>()) cell.Dispose();
        }

        /// <summary>
        /// Детали инициализации модели, которые относятся к фичам строки провайдеров моделей.
        /// </summary>
        /// <returns>Строки с ячейками провайдеров.</returns>
        protected ProviderRowModel[] ProviderTableSetup(IList<IVisualParamProvider> providers)
        {
            // May run only once, before any rows exist, and needs at least one provider.
            if (Rows != null) throw new InvalidOperationException();
            if (providers.Count <= 0) throw new ArgumentException("providers");

            // Инициализируем нулевую колонку, контекстом которой является первая ячейка.
            Columns.Insert(0, new ProviderColumnModel(this, providers.Max(p => p.ParamProviderVisualInfo.TableColumnWidth)));
            // Rows are created after the insert, so each row's first cell belongs to the device
            // column. The device column's width is the widest provider's TableColumnWidth; with
            // 1.5 and 2 it becomes 2, scaled to 200.
            var result = providers.Select(p => new ProviderRowModel(this, p)).ToArray();
            Rows = result;

            foreach(var row in result)
            {
                var pc = row.ProviderCell;
                // Each device's readout checkbox starts out matching whether the provider is
                // accessible.
                pc.ReadoutSelection.IsSelected = pc.Provider.IsParamProviderAccessible;
            }

            // The initial value is None, so this always runs UpdateHighlight, now with rows
            // present.
            Highlight = HighlightKind.Row;

            return result;
        }

        /// <summary>
        /// For every row, clears the cell of each given column: its data becomes null and its state
        /// None.
        /// </summary>
        protected void ClearColumns(IList<DataColumnModel> columns)
        {
            foreach (var row in Rows)
            {
                foreach (var column in columns)
                    row.CellByParam(column.Info).Clear();
            }
        }

        /// <summary>
        /// Runs in two passes: first the background brush of each column, then the opacity of each
        /// cell for the current mode.
        /// </summary>
        protected void UpdateHighlight()
        {
            // Does nothing before rows exist; ProviderTableSetup calls it again once they do.
            if(Rows == null) return;
            var columns = DataColumns.Cast<ColumnModel>().ToArray();
            switch (Highlight)
            {
                // None leaves the column brushes as they were; only the cell opacities are cleared
                // below.
                case HighlightKind.None:
                    break;
                case HighlightKind.Row:
                    // Row mode gives every column the same colour (palette entry 10).
                    foreach(var column in columns) column.Highlight = columnBrushes[10];
                    break;
                case HighlightKind.Change:
                case HighlightKind.Ratio:
                    {
                        // i counts only data columns, so the third data column gets palette entry
                        // 2 and the nineteenth wraps back to entry 0.
                        int i = 0;
                        foreach(var column in DataColumns.Cast<ColumnModel>())
                        {
                            switch (column.Kind)
                            {
                                case ColumnKind.Item:
                                    column.Highlight = columnBrushes[10];
                                    break;
                                case ColumnKind.Data:
                                    column.Highlight = columnBrushes[(i++) % columnBrushes.Length];
                                    break;
                            }
                        }
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Режим отношения, иначе - изменения.
            var ratio = false;
            switch (Highlight)
            {
                case HighlightKind.None:
                    // All cells become fully transparent.
                    foreach(var cell in Rows.SelectMany(r => r.Cells)) cell.Highlight = 0;
                    return;
                case HighlightKind.Row:
                {
                    // Каждую вторую строку пускаем с полной силой линейки.
                    // Остальные прозрачны.
                    var i = 0;
                    // Row 0 gets opacity 0 and row 1 gets 1, alternating down the table.
                    foreach(var row in Rows)
                    {
                        foreach(var cell in row.Cells) cell.Highlight = i % 2;
                        i++;
                    }
                    return;
                }
                case HighlightKind.Ratio:
                    ratio = true;
                    break;
            }

            // Связочный массив, показывающий разницу прошлых значений по строкам со строкой r.
            var deltas = new double[Rows.Count];
            for(var c = 0; c < columns.Length; c++)
            {
                var column = columns[c];
                Action resetHighlight = () =>
                    {
                        foreach(var row in Rows)
                            row.Cells[c].Highlight = 0;
                    };
                // The device column never shows a gradient.
                if (column.Kind == ColumnKind.Item)
                {
                    // Сброс подсветки для столбца элементов.
                    resetHighlight();
                    continue;
                }
                // Any non-item leaf column is a DataColumnModel.
                var vc = (DataColumnModel) column;

                // Только числовой формат.
                var format = vc.Info.Format as NumericValueFormat;
                // Opacity is only computed for numeric formats, since values must convert to
                // double.
                if (format == null)
                {
                    resetHighlight();
                    continue;
                }

                // Только аккаунтовые данные.
                if (!(vc.Info.Group is AccountValueGroup))
                {
                    resetHighlight();
                    continue;
                }

                // Поиск минимума и максимума, и градаций.
                var min = Double.MaxValue;
                var prev = Double.NaN;
                var delta = Double.MinValue;
                var max = Double.MinValue;
                var emptyOrNonnumeric = true;
                deltas.Fill(Double.NaN);
                // An empty cell breaks the chain. Values 10, 13, empty, 20, 15 give deltas NaN, 3,
                // 0, NaN, 5 and a largest change of 5.
                for (var r = 0; r < Rows.Count; r++)
                {
                    // Cells at data-column positions are DataCellModel instances.
                    var data = ((DataCellModel) Rows[r].Cells[c]).Data;
                    if (data == null)
                    {
                        deltas[r] = 0;
                        prev = Double.NaN;
                        continue;
                    }

                    // Если ячейка не пустая, значат хоть одна ячейка будет обработана и всяко будет что-то подобрано.
                    emptyOrNonnumeric = false;

                    var value = format.ToDouble(data.Value);

                    // Максимум и минимум.
                    if(value > max) max = value;
                    if(value < min) min = value;
                    
                    if(!Double.IsNaN(prev))
                    {
                        // Если есть предыдущее значение.
                        var d = Math.Abs(value - prev);
                        deltas[r] = d;
                        if (d > delta) delta = d;
                    }

                    prev = value;
                }

                // A column with no readings at all is cleared.
                if (emptyOrNonnumeric)
                {
                    // Пустое или неколичественное.
                    resetHighlight();
                    continue;
                }
                
                // The column's range; Ratio divides by it.
                var total = max - min;
                for (var r = 0; r < Rows.Count; r++)
                {
                    var cell = (DataCellModel) Rows[r].Cells[c];
                    var data = cell.Data;
                    // Empty cells keep whatever opacity they had before.
                    if (data == null) continue;

                    var value = format.ToDouble(data.Value);
                    
                    if (ratio)
                        cell.Highlight = total == 0 ? 0 : Math.Abs((value - min) / total);
                    else
                    {
                        // The first reading and the first reading after a gap have no change to
                        // show and keep their previous opacity.
                        if (Double.IsNaN(deltas[r])) continue;
                        // A change of 3 against a largest change of 5 gives 0.6.
                        cell.Highlight = delta <= 0 ? 0 : deltas[r] / delta;
                    }
                }
                
            }
        }

        /// <summary>Строка ячеек.</summary>
        public abstract class RowModel
        {
            /// <summary>
            /// Creates one cell per entry of DataColumns through TableColumnModelHelper.CreateRow.
            /// </summary>
            protected internal RowModel(ReaderViewModel viewModel)
            {
                if (viewModel == null) throw new ArgumentNullException("viewModel");

                // Инициализация ячеек для этой строки.
                Cells = TableColumnModelHelper.CreateRow(viewModel.DataColumns).Cast<BaseCellModel>().ToList();
            }

            /// <summary>Ячейка, соответствующая параметру.</summary>
            public DataCellModel CellByParam(ParamDataInfo paramData)
            {
                // First throws InvalidOperationException when no cell in the row belongs to that
                // parameter.
                return Cells.OfType<DataCellModel>().First(cell => cell.Column.Info.Equals(paramData));
            }

            /// <summary>Первая ячейка строки.</summary>
            public BaseCellModel FirstCell { get { return Cells.First(); }}

            /// <summary>Ячейки.</summary>
            public IList<BaseCellModel> Cells { get; private set; }
        }

        /// <summary>
        /// A table row for one provider; its first cell holds the provider and its readout
        /// checkbox.
        /// </summary>
        public sealed class ProviderRowModel : RowModel
        {
            /// <summary>
            /// The base constructor has already created the cells, so the first cell exists before
            /// the provider is attached.
            /// </summary>
            public ProviderRowModel(ReaderViewModel viewModel, IVisualParamProvider provider) : base(viewModel)
            {
                ProviderCell.Provider = provider;
            }

            // Первой ячейкой строки является ячейка провайдера.
            /// <summary>Ячейка провайдера.</summary>
            public ProviderCellModel ProviderCell { get { return (ProviderCellModel) FirstCell; }}
        }

        /// <summary>Ячейка с данными.</summary>
        public sealed class DataCellModel : BaseCellModel
        {
            /// <summary>
            /// Null means no reading, shown as "н/д"; UpdateHighlight treats it as a gap.
            /// </summary>
            private ValueData? data;

            /// <summary>
            /// Changed only through SetState, which raises the change notification.
            /// </summary>
            private CellState state;


            internal DataCellModel(DataColumnModel column) : base(column)
            {}

            /// <summary>Столбец, содержащий эту ячейку.</summary>
            public DataColumnModel Column { get { return (DataColumnModel) base.Column; }}

            public override CellState State { get { return state; }}

            /// <summary>
            /// Data cells have no readout checkbox, so IsReadoutSelectionEmpty is true for them.
            /// </summary>
            public override SelectionModel ReadoutSelection { get { return null; }}
            
            /// <summary>
            /// Formats the value with the parameter's own format.
            /// </summary>
            public override string Text { get { return data == null ? "н/д" : Column.Info.Format.ToString(data.Value); }}
            

            public ValueData? Data
            {
                get { return data; }
                set
                {
                    // Nullable equality treats two nulls as equal, so clearing an already empty
                    // cell raises nothing.
                    if (value.Equals(data)) return;
                    data = value;
                    DoDataChanged();
                    DoPropertyChanged("Data");
                }
            }

            /// <summary>
            /// Raises State only when the value actually changes.
            /// </summary>
            public void SetState(CellState value)
            {
                if (state == value) return;
                state = value;
                DoStateChanged();
            }

            /// <summary>Очищает ячейку.</summary>
            public void Clear()
            {
                // Data is cleared before the state; each raises its own notification.
                Data = null;
                SetState(CellState.None);
            }
        }

        /// <summary>
        /// The device-name cell; its checkbox and the provider's IsParamProviderAccessible are kept
        /// in step in both directions.
        /// </summary>
        public sealed class ProviderCellModel : BaseCellModel, IDisposable
        {
            private IVisualParamProvider provider;
            

            internal ProviderCellModel(ProviderColumnModel column) : base(column)
            {
                // Nested under the device column's readout group, whose children are the first
                // cells of all rows, so the header checkbox covers every device.
                ReadoutSelection = new SelectionModel(column.ReadoutSelection);
                ReadoutSelection.SelectionChanged += () =>
                    {
                        // Pushes the checkbox to the provider; ProviderPropertyChanged carries
                        // changes back the other way.
                        if (Provider != null) Provider.IsParamProviderAccessible = ReadoutSelection.IsSelected;
                    };
            }

            /// <summary>Модель выбора способа получения показаний у провайдера.</summary>
            public override SelectionModel ReadoutSelection { get; }

            /// <summary>Состояние ячейки.</summary>
            public override CellState State { get { return provider == null ? CellState.Empty : CellState.Normal; }}

            /// <summary>
            /// Shows the provider's name, or "н/д" without one.
            /// </summary>
            public override string Text { get { return provider == null ? "н/д" : provider.ParamProviderName; }}

            /// <summary>Провайдер, инициализирующий эту ячейку.</summary>
            /// <remarks>Возможен сброс параметра.</remarks>
            public IVisualParamProvider Provider
            {
                get { return provider; }
                set
                {
                    // The handler is moved from the old provider to the new one, so only the
                    // current provider can change this cell.
                    if (provider == value) return;
                    if (provider != null) provider.PropertyChanged -= ProviderPropertyChanged;
                    provider = value;
                    if (provider != null) provider.PropertyChanged += ProviderPropertyChanged;
                    DoDataChanged();
                    DoStateChanged();
                    DoPropertyChanged("Provider");
                }
            }

            private void ProviderPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only accessibility changes are mirrored; other provider properties are ignored.
                if (e.PropertyName == "IsParamProviderAccessible")
                    ReadoutSelection.IsSelected = Provider.IsParamProviderAccessible;
            }

            /// <summary>
            /// Detaching the provider removes the event subscription.
            /// </summary>
            public void Dispose()
            {
                Provider = null;
            }
        }

        /// <summary>Ячейка.</summary>
        public abstract class BaseCellModel : TableCellModel
        {
            /// <summary>
            /// Cells start fully opaque until UpdateHighlight sets a value.
            /// </summary>
            private double highlight = 1;
            

            protected internal BaseCellModel(IDataTableColumn column) : base(column)
            {
            }

            /// <summary>Состояние ячейки.</summary>
            public abstract CellState State { get; }
            
            /// <summary>
            /// Lets derived cells announce a change of their computed State.
            /// </summary>
            protected void DoStateChanged()
            {
                DoPropertyChanged("State");
            }

            /// <summary>
            /// True for cells without a readout checkbox.
            /// </summary>
            public bool IsReadoutSelectionEmpty { get { return ReadoutSelection == null; }}

            public abstract SelectionModel ReadoutSelection { get; }

            /// <summary>Прозрачность выделения.</summary>
            public double Highlight
            {
                get { return highlight; }
                set
                {
                    // Opacity must stay within [0, 1]; values outside it throw.
                    if (value < 0 || value > 1) throw new ArgumentOutOfRangeException("value");
                    if (highlight == value) return;
                    highlight = value;
                    DoPropertyChanged("Highlight");
                }
            }
        }

        /// <summary>Состояние ячейки таблицы.</summary>
        public enum CellState
        {
            /// <summary>Не определено.</summary>
            None,

            /// <summary>Без данных.</summary>
            Empty,

            /// <summary>Ошибка.</summary>
            Error,

            /// <summary>Нормальное значение.</summary>
            Normal
        }

        /// <summary>Вид столбца.</summary>
        public enum ColumnKind
        {
            /// <summary>Элемент таблицы.</summary>
            Item = 0,

            /// <summary>Данные.</summary>
            Data = 1,

            /// <summary>Группа.</summary>
            Group = 2
        }

        /// <summary>Способ подсвечивания сектора таблица.</summary>
        public enum HighlightKind
        {
            /// <summary>Нет выделения.</summary>
            [Description("Отключено")] None,

            /// <summary>Простое выделение строк.</summary>
            [Description("По строкам")] Row,
            
            /// <summary>Положение значения между минимумом и максимумом столбца, в интервале [0, 1].</summary>
            [Description("Отношение")] Ratio,

            /// <summary>Величина изменения значения относительно предыдущей строки.</summary>
            [Description("Изменение")] Change
        }

        /// <summary>Группа столбцов выбора.</summary>
        public sealed class SelectionColumnGroupModel : SelectionGroupModel
        {
            /// <summary>
            /// With no parent, the group is a root.
            /// </summary>
            public SelectionColumnGroupModel(SelectionColumnGroupModel group = null) : base(group)
            {
                Columns = new List<ColumnModel>();
            }

            /// <summary>
            /// Filled by the ReaderViewModel constructor; for a group column this is also its child
            /// column list.
            /// </summary>
            public IList<ColumnModel> Columns { get; private set; }

            /// <summary>Дочерние модели.</summary>
            protected override IEnumerable<SelectionModel> Childs
            {
                // Children are the selections of the info columns held here, which are never null.
                get { return Columns.Select(c => c.Selection); }
            }
        }

        /// <summary>
        /// Base for all header columns; Highlight is the background brush chosen by
        /// UpdateHighlight.
        /// </summary>
        public abstract class ColumnModel : BaseViewModel, ITableColumn
        {
            private Brush highlight;

            public abstract string Name { get; }

            public abstract string Unit { get; }

            public abstract ColumnKind Kind { get; }

            public abstract SelectionModel Selection { get; }

            /// <summary>
            /// Notifies only on a real change of brush.
            /// </summary>
            public Brush Highlight {
                get { return highlight; }
                set
                {
                    if(highlight == value) return;
                    highlight = value;
                    DoPropertyChanged("Highlight");
                }
            }
        }

        /// <summary>
        /// A column with no checkbox in the selection tree, so the Excel export always treats it as
        /// enabled; UpdateHighlight keeps it plain.
        /// </summary>
        public abstract class ItemColumnModel : ColumnModel, IVisualTableColumn
        {
            public sealed override ColumnKind Kind { get { return ColumnKind.Item; }}

            public sealed override SelectionModel Selection { get { return null; }}

            /// <summary>
            /// Group selection for the readout checkboxes of this column's cells.
            /// </summary>
            public abstract SelectionGroupModel ReadoutSelection { get; }

            public sealed override string Unit { get { return String.Empty; }}

            /// <summary>Создаёт ячейку для этого столбца.</summary>
            /// <returns>Ячейка столбца.</returns>
            /// <see cref="TableColumnModelHelper" />
            public abstract ITableCell CellFactory();

            /// <summary>
            /// Width in visual units, already scaled by WIDTH_SCALE.
            /// </summary>
            public abstract double Width { get; }

            /// <summary>
            /// True when the column has no readout group.
            /// </summary>
            public bool IsReadoutSelectionEmpty { get { return ReadoutSelection == null; }}
        }

        /// <summary>
        /// Base for columns backed by parameter info; it ties the column's checkbox to the shared
        /// deselectedParams set.
        /// </summary>
        public abstract class InfoColumnModel : ColumnModel
        {
            /// <summary>
            /// model, info and selection must be non-null.
            /// </summary>
            protected internal InfoColumnModel(ReaderViewModel model, ParamBaseInfo info, SelectionModel selection)
            {
                if (model == null) throw new ArgumentNullException("model");
                if (info == null) throw new ArgumentNullException("info");
                if (selection == null) throw new ArgumentNullException("selection");
                Info = info;
                Selection = selection;

                // Запоминаем параметры, которые не выбраны.
                selection.PropertyChanged += (s, e) =>
                    {
                        // Only changes of the checked state are recorded.
                        if (e.PropertyName != "IsSelected") return;
                        // Keeps the shared set in step: checking removes the id and unchecking
                        // adds it.
                        if (selection.IsSelected) model.deselectedParams.Remove(info.Id);
                        else model.deselectedParams.Add(info.Id);
                    };
                // Restores an earlier unchecked state; the handler is already attached, so this
                // only re-adds an id the set already contains.
                if (model.deselectedParams.Contains(info.Id)) selection.IsSelected = false;
            }

            /// <summary>
            /// Exposed with a narrower type by the derived columns.
            /// </summary>
            protected ParamBaseInfo Info { get; private set; }

            /// <summary>Модель выделения.</summary>
            public sealed override SelectionModel Selection { get; }

            /// <summary>
            /// The header shows the parameter or group name from its info.
            /// </summary>
            public sealed override string Name { get { return Info.Name; }}
        }

        /// <summary>
        /// A header column for one parameter group; its selection also holds its child columns.
        /// </summary>
        public sealed class GroupColumnModel : InfoColumnModel, IGroupTableColumn
        {
            /// <summary>
            /// Creates its own selection nested in the parent's, so checking the group affects its
            /// children.
            /// </summary>
            internal GroupColumnModel(ReaderViewModel model, ParamGroupInfo info, SelectionColumnGroupModel selection)
                : base(model, info, new SelectionColumnGroupModel(selection))
            {
            }

            // Имена полей от интерфейса.
            IEnumerable<ITableColumn> IGroupTableColumn.Columns { get { return Selection.Columns; }}

            /// <summary>Модель выделения группы.</summary>
            public SelectionColumnGroupModel Selection { get { return (SelectionColumnGroupModel) base.Selection; }}

            /// <summary>Информация о группе.</summary>
            public new ParamGroupInfo Info { get { return (ParamGroupInfo) base.Info; }}

            /// <summary>
            /// The same list as Selection.Columns, to which the constructor of ReaderViewModel adds
            /// children.
            /// </summary>
            public IList<ColumnModel> Columns { get { return Selection.Columns; }}

            /// <summary>
            /// Group kind, so it never shows up among the leaf columns shaded by UpdateHighlight.
            /// </summary>
            public override ColumnKind Kind { get { return ColumnKind.Group; }}

            public override string Unit { get { return String.Empty; }}

            /// <summary>
            /// Delegates to the group selection.
            /// </summary>
            public void UpdateSelected()
            {
                Selection.UpdateSelected();
            }
        }

        /// <summary>
        /// A leaf column for one parameter, with a plain checkbox nested in its group's selection.
        /// </summary>
        public sealed class DataColumnModel : InfoColumnModel, IVisualTableColumn
        {
            /// <summary>
            /// The checkbox is a child of the enclosing group's selection.
            /// </summary>
            internal DataColumnModel(ReaderViewModel model, ParamDataInfo info, SelectionColumnGroupModel selection)
                : base(model, info, new SelectionModel(selection))
            {
            }

            /// <summary>Информация о параметре.</summary>
            public new ParamDataInfo Info { get { return (ParamDataInfo) base.Info; }}

            /// <summary>
            /// Data kind, so UpdateHighlight may shade it.
            /// </summary>
            public override ColumnKind Kind { get { return ColumnKind.Data; }}

            /// <summary>
            /// The unit is appended in square brackets to the Excel header.
            /// </summary>
            public override string Unit { get { return Info.Unit.ToString(); }}

            /// <summary>Ширина столбца в условных единицах.</summary>
            public double Width { get { return Info.VisualInfo.TableColumnWidth * WIDTH_SCALE; } }
            
            /// <summary>
            /// Used when rows are created, so each data column yields one DataCellModel.
            /// </summary>
            ITableCell IDataTableColumn.CellFactory()
            {
                return new ReaderViewModel.DataCellModel(this);
            }
        }

        // Столбец со всякими именами устройств.
        public sealed class ProviderColumnModel : ItemColumnModel
        {
            // Ширина столбца.
            private readonly double width;

            /// <summary>
            /// Aggregates the readout checkboxes of all device rows.
            /// </summary>
            private readonly SelectionGroupModel readoutSelection;

            // Создаёт столбец.
            public ProviderColumnModel(ReaderViewModel parent, double width)
            {
                if (parent == null) throw new ArgumentNullException("parent");
                // Stored already scaled; a TableColumnWidth of 2 gives 200.
                this.width = width * WIDTH_SCALE;
                readoutSelection = new SelectionReadoutGroupModel(parent);
            }

            // Имя столбца.
            public override string Name { get { return "Устройство"; }}

            /// <summary>
            /// Exposes the readout group of all device rows.
            /// </summary>
            public override SelectionGroupModel ReadoutSelection { get { return readoutSelection; }}

            /// <summary>
            /// Returns the already scaled width.
            /// </summary>
            public override double Width { get { return width; }}

            /// <summary>
            /// Creates the device cell that each provider row takes as its first cell.
            /// </summary>
            public override ITableCell CellFactory()
            {
                return new ReaderViewModel.ProviderCellModel(this);
            }

            /// <summary>
            /// Its children are read from parent.Rows on each enumeration, so they follow the rows
            /// once ProviderTableSetup has set them.
            /// </summary>
            private sealed class SelectionReadoutGroupModel : SelectionGroupModel
            {
                private readonly ReaderViewModel parent;

                /// <summary>
                /// Has no parent group; parent must be non-null.
                /// </summary>
                public SelectionReadoutGroupModel(ReaderViewModel parent) : base(null)
                {
                    if (parent == null) throw new ArgumentNullException("parent");
                    this.parent = parent;
                }

                protected override IEnumerable<SelectionModel> Childs
                {
                    get
                    {
                        // Depends on Rows being set and on the first cell of each row being the
                        // device cell.
                        return parent.Rows.Select(r => r.FirstCell.ReadoutSelection);
                    }
                }
            }
        }

        /// <summary>
        /// Columns with a width; the Excel export uses it to size sheet columns.
        /// </summary>
        protected interface IVisualTableColumn : IDataTableColumn
        {
            /// <summary>
            /// Width in the units produced by WIDTH_SCALE.
            /// </summary>
            double Width { get; }
        }

        /// <summary>
        /// Mutable value type for positions in the Excel export; copies passed to visit2 can be
        /// shifted without touching the caller's value.
        /// </summary>
        struct Coord
        {
            public int X;
            public int Y;

            /// <summary>
            /// X is the column and Y the row.
            /// </summary>
            public Coord(int x, int y)
            {
                X = x;
                Y = y;
            }
        }
    }
}
