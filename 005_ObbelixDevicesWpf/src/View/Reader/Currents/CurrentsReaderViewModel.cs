/*
 * Connects a parameter selector with a device table and reads current values. The constructor
 * takes the distinct parent parameters of the kind set, builds the selector and the table from
 * them, subscribes to selection changes, then checks every parameter not in the remembered
 * deselected set. Each selection change refreshes the read command, toggles table column
 * visibility and records the change. Read clears cells, starts one task per active device with one
 * read per visible column, and writes each result into its cell through Caller.Async, advancing
 * two progress bars.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.View.Reader.Common;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.ProviderRow;
using Obbelix.Devices.Wpf.View.Reader.Currents.Components;
using Obbelix.Devices.Wpf.View.Reader.Currents.Components.Selector;
using Obbelix.Devices.Wpf.View.Reader.Currents.Components.Selector.Components;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.View.Reader.Currents
{
    internal class CurrentsReaderViewModel : BaseReaderViewModel
    {
        /// <summary>
        /// When true, Read keeps earlier values in active rows instead of clearing them first.
        /// </summary>
        private bool isPeriodReading;

        public CurrentsReaderViewModel(IList<ParamKindInfo> paramSet, IList<IVisualParamProvider> providers)
        {
            if (paramSet == null)
            {
                throw new ArgumentNullException(nameof(paramSet));
            }

            ParamSet = paramSet;

            // Several kinds can share one parent, and Distinct keeps one parameter per parent as
            // judged by Equals.
            List<ParamDataInfo> parameters = paramSet.Select(kind => kind.Parent).Distinct().ToList();
            Selector = new SelectorViewModel(parameters);
            ((INotifyCollectionChanged)Selector.SelectedParameters).CollectionChanged += Selector_SelectedParametersChanged;
            DataTable = new CurrentsDataTableViewModel(parameters, providers);

            // Every parameter starts checked except those the user unchecked before
            void select(SelectableGroup group)
            {
                // Iterates over a copy of the children, so changes to the collection while items
                // are selected cannot break the loop.
                foreach (SelectableItem item in group.SelectableChilds.ToList())
                {
                    if (item is SelectableGroup subGroup)
                        select(subGroup);
                    else if (item is SelectableParameter parameter && !CurrentsReaderCommon.DeselectedParams.Contains(parameter.Parameter.Id))
                        parameter.IsSelected = true;
                }
            }
            select(Selector.RootTreeViewGroup);
        }

        public IList<ParamKindInfo> ParamSet { get; }

        public SelectorViewModel Selector { get; }

        public CurrentsDataTableViewModel DataTable { get; }

        public bool IsPeriodReading
        {
            get => isPeriodReading;
            set => Set(ref isPeriodReading, value);
        }

        protected override async Task Read()
        {
            foreach (var row in DataTable.Rows)
            {
                // Inactive rows are always cleared, while active rows are cleared only outside
                // period reading.
                if (!row.IsActive || !IsPeriodReading)
                {
                    foreach (var cell in row.ParametersCells.Where(cell => cell.Column.IsVisible))
                    {
                        cell.Clear();
                    }
                }
            }

            List<DeviceRow> activeRows = DataTable.Rows.Where(row => row.IsActive).ToList();
            if (!activeRows.Any())
            {
                // Returns before the progress bar and TaskJob are set, so nothing is started when
                // no device is active.
                return;
            }

            // Visibility belongs to the shared column objects, so the first active row gives the
            // visible column list for all rows.
            List<ParamDataInfo> columns = activeRows[0].ParametersCells.Where(cell => cell.Column.IsVisible).Select(cell => cell.Parameter).ToList();
            // One result is expected per device and column: 3 active devices with 4 visible
            // columns give 12 progress steps.
            ReadProgressBar.Maximum = activeRows.Count * columns.Count;
            TaskJob = new TaskJobVisual(new IconicHeader("Чтение текущих показаний", "Device.Pulsar.Console.Currents"), ReadProgressBar.Maximum);
            var tasks = new List<Task>();
            foreach (IVisualParamProvider provider in activeRows.Select(row => row.Device))
            {
                var taskInfos = new List<ParamTaskInfo>();
                foreach (ParamDataInfo column in columns)
                {
                    // Uses the first kind whose parent equals the column; column parameters come
                    // from ParamSet parents, so a match exists.
                    var readCurrentTaskInfo = new ReadCurrentParamTaskInfo(ParamSet.First(p => Equals(p.Parent, column)));
                    readCurrentTaskInfo.ResultReceived += async (sender, taskInfo, result) =>
                    {
                        // Finds the row by the sending device, then the cell by the parameter that
                        // owns the result's kind.
                        var cell = activeRows.First(active => active.Device == sender)[taskInfo.ParamKind.Parent];
                        await Caller.Async(() =>
                        {
                            ReadProgressBar.Progress++;
                            TaskJob.ProgressBar.Progress++;
                            if (result.Error != null)
                            {
                                // A cancelled read leaves the cell state as it was, and any other
                                // error marks the cell as Error.
                                if (!(result.Error is OperationCanceledDeviceException))
                                {
                                    cell.State = CellState.Error;
                                }
                            }
                            else
                            {
                                // Only the first returned value is shown; a missing value or null
                                // data marks the cell Empty.
                                ParamTaskValue value = result.Values.FirstOrDefault();
                                if (value?.Data == null)
                                {
                                    cell.Data = null;
                                    cell.State = CellState.Empty;
                                }
                                else
                                {
                                    cell.Data = value.Data;
                                    cell.State = CellState.Normal;
                                }
                            }
                        });
                    };
                    taskInfos.Add(readCurrentTaskInfo);
                }

                // Each device gets one task that carries all of its parameter reads.
                tasks.Add(provider.CreateParamTask(TaskJob, taskInfos.ToArray()));
            }

            await Task.WhenAll(tasks);
            // Maximum returns to 0 only after every device task has finished.
            await Caller.Async(() => ReadProgressBar.Maximum = 0);
        }

        protected override bool CanReadCommandExecute() =>
            Selector.SelectedParameters.Any();

        protected override void Clear() =>
            DataTable.Clear();

        protected override void ExportToExcel() =>
            DataTable.ExportToExcel(string.Empty);

        private void Selector_SelectedParametersChanged(object a, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // The read command is enabled only while some parameter is selected, so its state is
            // refreshed on each change.
            ReadCommand.DoCanExecuteChanged();
            DataTable.ChangeTableColumnsVisibility(args);
            // Passes the change to Remember with the same DeselectedParams set that the
            // constructor checks when preselecting.
            ArchiveReaderCommon.Remember(CurrentsReaderCommon.DeselectedParams, args);
        }
    }
}
