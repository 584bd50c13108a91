/*
 * Hosts a reader control whose view model reads current values for each selected row from that
 * row's provider and fills one cell per active column. PeriodReading re-runs the read command only
 * while periodic reading is on, and Dispose passes through to the view model. Read clears
 * unselected rows, sizes the progress bars to rows times columns, starts one parameter task per
 * row, and updates each cell through Caller.Async as its result arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Reader.Internal;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;

using System.Threading.Tasks;

namespace Obbelix.Devices.Wpf.View.Reader {
    public sealed partial class CurrentsReaderView: UserControl, IDisposable {
        /// <summary>
        /// Static, so the same set is shared by every instance of this view.
        /// </summary>
        public static readonly HashSet<Guid> DeselectedParams = new HashSet<Guid>(); 

        private readonly ViewModel model;
        public CurrentsReaderView (IList<ParamKindInfo> paramSet, IList<IVisualParamProvider> providers) {
            InitializeComponent();
            this.DataContext = model = new ViewModel(paramSet, providers);
        }

        public void PeriodReading() {
            // Callers can invoke this on every tick, because it does nothing unless periodic
            // reading is on.
            if(model.IsPeriodReading) RelayCommandHelper.SafeExecute(model.ReadCommand);
        }

        public void Dispose() {
            model.Dispose();
        }

        private sealed partial class ViewModel: ReaderViewModel {
            public override bool IsPeriodReadingAllow => true;

            private async void Read() {
                IList<DataColumnModel> activeColumns = this.ActiveValueColumns;
                // Reading with no value columns throws rather than doing nothing.
                if(activeColumns.Count <= 0) throw new InvalidOperationException();
                // During periodic reading, old values stay visible until they are overwritten;
                // otherwise the active columns are blanked first.
                if(!IsPeriodReading) ClearColumns(activeColumns);

                // The predicate also clears the active cells of unselected rows, and ToList makes
                // that side effect run exactly once.
                var activeRows = rows.Where(r => {
                    if(r.FirstCell.ReadoutSelection.IsSelected) return true;
                    foreach(DataColumnModel column in activeColumns) r.CellByParam(column.Info).Clear();
                    return false;
                }).ToList();

                // One step per row-column pair: 3 selected rows and 2 columns give 6.
                ReadProgressBar.Maximum = activeRows.Count * activeColumns.Count;
                // Any job left from a previous read is cancelled before it is replaced.
                TaskJob?.Cancel();
                TaskJob = new TaskJobVisual(new IconicHeader(
                    "Чтение текущих показаний", "Device.Pulsar.Console.Currents"), ReadProgressBar.Maximum
                );

                async void callback(IParamProvider sender, ParamTaskInfo taskInfo, ParamTaskResult result) {
                    // A result is matched to its row by provider identity, and First throws if no
                    // active row has that provider.
                    var row = activeRows.First(r => r.ProviderCell.Provider == sender);
                    var cell = row.CellByParam(taskInfo.ParamKind.Parent);

                    void result_async() {
                        ReadProgressBar.Progress++;
                        TaskJob.ProgressBar.Progress++;

                        if(result.Error != null) {
                            // Cancellation leaves the cell state unchanged and other errors mark
                            // it Error; progress still advances in both cases.
                            if(!(result.Error is Drivers.OperationCanceledDeviceException)) cell.SetState(CellState.Error);
                            return;
                        }

                        ParamTaskValue valueParam = result.Values.FirstOrDefault();
                        // A missing value or null data marks the cell Empty, not Error.
                        if(valueParam?.Data == null) { cell.Data = null; cell.SetState(CellState.Empty); return; }

                        cell.Data = valueParam.Data;
                        cell.SetState(CellState.Normal);
                    }

                    await Caller.Async(result_async);
                }

                Task[] tasks = activeRows.Select(row => {
                    // Each column maps to the first param kind whose parent equals the column
                    // info, and First throws if none matches.
                    var readings = activeColumns.Select(column => new ReadCurrentParamTaskInfo(
                        paramSet.First(p => object.Equals(p.Parent, column.Info))
                    )).ToArray();

                    // The same callback serves every reading and finds its row and cell from the
                    // sender and the task info.
                    foreach(ReadCurrentParamTaskInfo reading in readings) reading.ResultReceived += callback;
                    return row.ProviderCell.Provider.CreateParamTask(TaskJob, readings);
                }).ToArray();

                await Task.WhenAll(tasks);
                await Caller.Async(() => { ReadProgressBar.Maximum = 0; });
                AsyncCommandHelper.AsyncFinalize(ReadCommand);
                TaskJob.Cancel();
            }
        }
    }
}
