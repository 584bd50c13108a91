/*
 * Reads a range of archive records from one device into a table. The table has one row per archive
 * period from DateStart to DateEnd and one column per selected parameter. Read checks the range
 * and rebuilds the rows by stepping with ArchiveTypeHelper.Increment. It then sends one range read
 * per selected column to the device in a single call. Result handlers place each value in a row by
 * its timestamp, falling back to a match by day or month, and mark failures on empty cells.
 * ExportToExcel builds a descriptive header from the device name and period, plus address and
 * serial number for some device types.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Reader.Archives.Components.DateSelector;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells;
using Obbelix.Helpers;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.DateRows;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Wpf.Themes.Controls.Dialogs.Message;

namespace Obbelix.Devices.Wpf.View.Reader.Archives.SingleDevice;

internal sealed class ArchivesSingleDeviceReaderViewModel : BaseArchiveReader
{
    #region PROPERTIES

    public ArchiveDatePickerViewModel DateStart { get; } = new() { Value = DateTime.Now.AddDays(-10) };
    public ArchiveDatePickerViewModel DateEnd { get; } = new() { Value = DateTime.Now };
    
    public ArchivesSingleDeviceReaderViewModel(IList<ParamKindInfo> paramSet, IVisualParamProvider provider) : base(paramSet)
    {
        Device = provider;
        var paramGuids = paramSet.Select(kind => kind.Parent).Distinct().ToList();
        // Distinct keeps one column per parent, since the set holds one kind per parent and
        // archive type.
        DataTable = new ArchivesSingleDeviceDataTableViewModel(paramGuids);
        
        ((System.Collections.Specialized.INotifyCollectionChanged)Selector.SelectedParameters).CollectionChanged += Selector_SelectedParametersChanged;
        Selector.ArchiveTypeChanged += Selector_SelectedArchiveTypeChanged;
        // Applies date settings for the initial archive type to both pickers before any change
        // event.
        Selector_SelectedArchiveTypeChanged(Selector.SelectedArchiveType);
        SelectRememberedParameters();
    }
    
    #endregion

    #region DATA
    
    public ArchivesSingleDeviceDataTableViewModel DataTable { get; }
    
    public IVisualParamProvider Device { get; }
    
    #endregion

    #region FUNCTIONS
    
    #region SYSTEM FUNCTIONS

    protected override async Task Read()
    {
        var archive = Selector.SelectedArchiveType;
        var start = DateStart.Value;
        var end = DateEnd.Value;

        var rows = DataTable.Rows;
        var activeColumns = Selector.SelectedParameters;
        if (activeColumns.Count == 0) return;

        // A reversed range is rejected with a dialog and nothing is cleared or read.
        if (start > end)
        {
            MessageDialog.ShowError("Дата начала больше конечной даты!", "Ошибка");
            return;
        }

        DataTable.Rows.Clear();
        // The end date is inclusive, so start equal to end still yields one row.
        for (var date = start; date <= end; date = ArchiveTypeHelper.Increment(archive, date))
            rows.Add(DataTable.CreateRow(date));

        if (rows.Count == 0) return;

        // For example, 2 selected columns × 24 rows = 48 expected values. Progress advances once
        // per returned value that is processed.
        ReadProgressBar.Maximum = activeColumns.Count * rows.Count;
        TaskJob = new TaskJobVisual(new IconicHeader("Чтение архивных показаний", "Device.Pulsar.Console.Archives"),
            ReadProgressBar.Maximum);

        var tasks = new List<ParamTaskInfo>();
        foreach (var param in activeColumns)
        {
            var kind = ParamSet.FirstOrDefault(set => set.Parent.Id == param.Id &&
                                                   ((ArchiveValueKind)set.ValueKind).Type == archive);
            var task = new
                ReadArchiveParamTaskInfo(kind, start, end);

            task.ResultReceived += (sender, taskInfo, result) =>
            {
                var column  = taskInfo.ParamKind.Parent;
                if (result.Error != null)
                {
                    // Cancellation leaves cells unchanged; other errors mark only those cells in
                    // this column that hold no data yet, keeping values already received.
                    if (result.Error is OperationCanceledDeviceException) return;

                    foreach (var row in DataTable.Rows)
                    {
                        var cell = row[column];
                        if (!cell.Data.HasValue) cell.State = CellState.Error;
                    }

                    return;
                }

                foreach (var value in result.Values)
                {
                    ReadProgressBar.Progress++;
                    TaskJob!.ProgressBar.Progress++;
                    // A value without a timestamp cannot be placed, so the column's empty cells
                    // are marked Error and the remaining values of this result are skipped.
                    if (!value.Timestamp.HasValue)
                    {
                        foreach (var row in DataTable.Rows)
                        {
                            var cell = row[column];
                            if (!cell.Data.HasValue) cell.State = CellState.Error;
                        }

                        break;
                    }

                    var date = value.Timestamp.Value;

                    var row1 = DataTable.GetRowByDate(date);
                    // An exact date match can fail when the device stamps a value differently from
                    // the generated row date. In that case the row is looked up by day for hourly
                    // archives, or by month for daily and monthly ones, and the row header takes
                    // the device timestamp.
                    if (row1 == null)
                    {
                        if (Selector.SelectedArchiveType == ArchiveType.Hour)
                        {
                            row1 = DataTable.GetRowByDay(date);
                            // Like the daily branch, a value with no matching day row is dropped.
                            if (row1 == null) continue;
                            row1.Header.Date = date;
                        }

                        if (Selector.SelectedArchiveType is ArchiveType.Day or ArchiveType.Month)
                        {
                            row1 = DataTable.GetRowByMonth(date);
                            // A value with no matching month row is dropped without touching
                            // any cell.
                            if (row1 == null) continue;
                            row1.Header.Date = date;
                        }
                    }

                    // After the fallbacks, a value that still has no row, such as one for another
                    // archive type, is skipped.
                    if (row1 == null) continue;
                    var dataCell = row1[column];
                    dataCell.Data = value.Data;
                    // A matched value with null Data is shown as Empty rather than Error.
                    dataCell.State = value.Data.HasValue ? CellState.Normal : CellState.Empty;
                }
            };

            tasks.Add(task);
        }

        // All column reads go to the device in one CreateParamTask call.
        await Task.WhenAll(Device.CreateParamTask(TaskJob, tasks.ToArray()));
        await Caller.Async(() => { ReadProgressBar.Maximum = 0; });
        // Highlighting is refreshed only after every result has been applied.
        DataTable.UpdateHighlight();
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
        var remote = "";
        var start = DateStart.Value.ToString("g");
        var finish = DateEnd.Value.ToString("g");
        var name = Device.ParamProviderName;
        // Pulsar IoT models supply a network address and a friendlier name in place of
        // ParamProviderName.
        if (Device is Model.Wired.Pulsar.PulsarIotDeviceModel m)
        {
            remote = m.Address.ToString();
            name = m.FriendlyComplexName;
        }

        var header = $"Архивы прибора {name} за период {start} - {finish}.";
        // The address is appended only when its text is non-empty.
        if (remote != string.Empty) header += $" Сетевой адрес - {remote}";
        // The serial number is added for any device implementing this interface, whether or not an
        // address was added.
        if (Device is Model.Wired.Pulsar.IPulsarSerialResponsible r)
            header += $" Заводской номер - {r.SerialNumber}";

        DataTable.ExportToExcel(header);
    }

    private void Selector_SelectedParametersChanged(object? sender, NotifyCollectionChangedEventArgs args)
    {
        ReadCommand.DoCanExecuteChanged();
        DataTable.ChangeTableColumnsVisibility(args);
        // Selection changes caused by an archive type switch are not remembered as deselections.
        if (!Selector.IsArchiveTypeChanging) ArchiveReaderCommon.Remember(ArchiveReaderCommon.DeselectedParams, args);
    }
    
    private void Selector_SelectedArchiveTypeChanged(ArchiveType archiveType)
    {
        DateStart.UpdateSettingsByCurrentArchiveType(archiveType);
        // Both ends of the range get the settings for the new archive type.
        DateEnd.UpdateSettingsByCurrentArchiveType(archiveType);
    }
    
    #endregion
    
    #endregion
}
