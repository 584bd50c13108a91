/*
 * Reads one archive value per device for a single chosen date, across several devices at once. The
 * table has one row per device and one column per parameter. The constructor builds the table,
 * subscribes to selector events and applies the date settings for the current archive type. It
 * then restores remembered selections. Read starts one task per active device, with one read per
 * selected column. Each result is applied to its cell and to both progress bars through
 * Caller.Async. Selection changes update the read command, column visibility and the remembered
 * deselections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Obbelix.Devices.Drivers;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Reader.Archives.Components.DateSelector;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.ProviderRow;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Wpf.Themes.Controls.Dialogs.Message;

namespace Obbelix.Devices.Wpf.View.Reader.Archives.MultiDevices;

internal sealed class ArchivesMultiDeviceReaderViewModel : BaseArchiveReader
{
    #region PROPERTIES
    
    public ArchiveDatePickerViewModel Date { get; } = new() { Value = DateTime.Now.AddDays(-10) };
    
    public ArchivesMultiDeviceReaderViewModel(IList<ParamKindInfo> paramSet, IList<IVisualParamProvider> providers) : base(paramSet)
    {
        // The set holds one kind per parent and archive type (matched that way in Read), so
        // Distinct keeps one column per parent parameter.
        var paramGuids = paramSet.Select(kind => kind.Parent).Distinct().ToList();
        DataTable = new ArchivesMultiDevicesDataTableViewModel(paramGuids, providers);
        
        ((System.Collections.Specialized.INotifyCollectionChanged)Selector.SelectedParameters).CollectionChanged += Selector_SelectedParametersChanged;
        Selector.ArchiveTypeChanged += Selector_SelectedArchiveTypeChanged;
        // Called once by hand so the date picker matches the initial archive type before any
        // change event fires.
        Selector_SelectedArchiveTypeChanged(Selector.SelectedArchiveType);
        // Runs after the CollectionChanged subscription, so restored selections also update column
        // visibility and the read command.
        SelectRememberedParameters();
    }
    
    #endregion

    #region DATA
    
    public ArchivesMultiDevicesDataTableViewModel DataTable { get; }
    
    #endregion

    #region FUNCTIONS
    
    #region SYSTEM FUNCTIONS
    
    protected override async Task Read()
    {
        var activeColumns = Selector.SelectedParameters;
        if (activeColumns.Count == 0) return;
        
        // The predicate also clears the selected columns of inactive rows, so stale values do not
        // remain; ToList makes this happen once, here.
        var activeRows = DataTable.Rows.Where(row =>
        {
            if (row.IsActive) return true;

            foreach (var column in activeColumns)
                row[column].Clear();
            return false;
        }).ToList();
        if (activeRows.Count == 0) return;

        DataTable.CrossHeadColumn.Date = Date.Value;
        // One progress step per cell: for example, 3 active devices × 2 selected columns = 6
        // expected results.
        ReadProgressBar.Maximum = activeRows.Count * activeColumns.Count;
        TaskJob = new TaskJobVisual(new IconicHeader("Чтение архивных показаний", "Device.Pulsar.Console.Archives"),
            ReadProgressBar.Maximum);

        var tasks = new List<Task>();
        foreach (var device in activeRows.Select(row => row.Device))
        {
            var paramTaskInfos = new List<ParamTaskInfo>();
            foreach (var column in activeColumns)
            {
                var kind = ParamSet.FirstOrDefault(set => set.Parent.Id == column.Id &&
                                                       ((ArchiveValueKind)set.ValueKind).Type == Selector.SelectedArchiveType);
                // Start and end are both Date.Value, so each task asks for a single archive point.
                var task = new ReadArchiveParamTaskInfo(kind, Date.Value, Date.Value);

                task.ResultReceived += async (sender, taskInfo, result) =>
                {
                    // Sender is the device that produced the result, and it identifies its row.
                    var row = activeRows.First(active => active.Device == sender);
                    var cell = row[taskInfo.ParamKind.Parent];
                    await Caller.Async(() =>
                    {
                        ReadProgressBar.Progress++; TaskJob!.ProgressBar.Progress++;
                        if (result.Error != null)
                        {
                            // A cancellation leaves the cell's previous state as it was; any other
                            // error marks it Error.
                            if (result.Error is not OperationCanceledDeviceException) cell.State = CellState.Error;
                            
                            return;
                        }

                        var value = result.Values.FirstOrDefault();
                        if (value?.Data == null || value.Timestamp == null)
                        {
                            cell.Data = null;
                            cell.State = CellState.Empty;
                            return;
                        }

                        var archive = Selector.SelectedArchiveType;
                        // Both timestamps go through ArchiveTypeHelper.Celling for the selected
                        // archive type. A value from a different period is marked Error and is not
                        // displayed.
                        if (ArchiveTypeHelper.Celling(archive, value.Timestamp.Value) != ArchiveTypeHelper.Celling(archive, Date.Value))
                        {
                            cell.State = CellState.Error;
                            return;
                        }
                        
                        cell.Data = value.Data;
                        cell.State = CellState.Normal;
                    });
                };

                paramTaskInfos.Add(task);
            }

            tasks.Add(device.CreateParamTask(TaskJob, paramTaskInfos.ToArray()));
        }

        await Task.WhenAll(tasks);
        // Resetting Maximum on the UI thread after every device task completes ends the progress
        // display.
        await Caller.Async(() =>  ReadProgressBar.Maximum = 0);
    }

    protected override bool CanReadCommandExecute()
    {
        return Selector.SelectedParameters.Any();
    }

    protected override void Clear()
    {
        DataTable.Clear();
    }

    protected override void ExportToExcel()
    {
        DataTable.ExportToExcel("");
    }

    private void Selector_SelectedParametersChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
        ReadCommand.DoCanExecuteChanged();
        DataTable.ChangeTableColumnsVisibility(args);
        // Selection changes caused by switching archive type are not stored as user deselections.
        if (!Selector.IsArchiveTypeChanging) ArchiveReaderCommon.Remember(ArchiveReaderCommon.DeselectedParams, args);
    }
    
    private void Selector_SelectedArchiveTypeChanged(ArchiveType archiveType)
    {
        Date.UpdateSettingsByCurrentArchiveType(archiveType);
    }
    
    #endregion
    
    #endregion
}
