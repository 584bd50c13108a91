/*
 * Reads one archive record at the chosen start date from several providers at once and shows the
 * results in a table with one row per provider. The view model moves the provider column under a
 * group column headed by the requested date. The read command then starts one parameter task per
 * selected row, each asking for every active value column. Each result goes through a shared
 * callback, which finds the row by its provider, advances the progress bar on the UI thread and
 * sets the cell's data and state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.Table;
using Obbelix.Wpf;

using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Drivers;

using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Devices.Wpf.View.Reader.Internal;

namespace Obbelix.Devices.Wpf.View.Reader
{
	public sealed partial class ArchivesMultiReaderView : UserControl, IDisposable
	{
		private readonly ViewModel model;

		public ArchivesMultiReaderView(IList<ParamKindInfo> paramSet, IList<IVisualParamProvider> providers)
		{
			InitializeComponent();
			DataContext = model = new ViewModel(paramSet, providers);
		}

		public void Dispose()
		{
			model.Dispose();
		}

		private sealed class DateTimeColumn : ReaderViewModel.ColumnModel, IGroupTableColumn
		{
			/// <summary>
			/// Header shown until the first read calls SetName with the start date.
			/// </summary>
			private string name = "Дата отсутствует";

			public override string Name => name;

			public override string Unit => string.Empty;

			public override ReaderViewModel.ColumnKind Kind => ReaderViewModel.ColumnKind.Group;

			public override SelectionModel Selection => null;

			IEnumerable<ITableColumn> IGroupTableColumn.Columns => Columns;

			public IList<ReaderViewModel.ColumnModel> Columns { get; } = new List<ReaderViewModel.ColumnModel>();


			/// <summary>
			/// Rejects null or empty text, and raises the change notice only when the text actually
			/// changes.
			/// </summary>
			public void SetName(string value)
			{
				if (string.IsNullOrEmpty(value)) throw new ArgumentNullException(nameof(value));
				if (name == value) return;
				name = value;
				DoPropertyChanged(nameof(Name));
			}
		}

		private sealed class ViewModel : ArchiveReaderViewModel
		{
			public ViewModel(
				IList<ParamKindInfo> paramSet,
				IList<IVisualParamProvider> providers
			) : base(paramSet)
			{
				var rows = ProviderTableSetup(providers);

				// First throws if the base model made no provider column. The group column takes
				// the provider column's index, so the column order is kept.
				var vc = Columns.First(c => c is ProviderColumnModel);
				int vci = Columns.IndexOf(vc);

				Columns.RemoveAt(vci);
				var dtc = new DateTimeColumn();
				Columns.Insert(vci, dtc);
				dtc.Columns.Add(vc);

				ReadCommand = new AsyncCommand(async () => {
					TaskJob?.Cancel();
					TaskJob = new TaskJobVisual(new IconicHeader("Чтение архивных показаний", "Device.Pulsar.Console.Archives"), ReadProgressBar.Maximum);
					dtc.SetName(DateStart.Value.ToString("dd.MM.yy HH:mm:ss"));

					var activeColumns = ActiveValueColumns;
					if (activeColumns.Count <= 0) throw new InvalidOperationException();

					// Rows that are not selected have their active cells cleared so that values
					// from an earlier read do not stay. ToList runs this clearing once.
					var activeRows = rows.Where(r => {
						if (r.FirstCell.ReadoutSelection.IsSelected) return true;

						foreach (DataColumnModel c in activeColumns)
						{
							r.CellByParam(c.Info).Clear();
						}

						return false;
					}).ToList();

					// One result is expected per cell. For example, 3 rows × 4 columns gives 12,
					// and the callback adds one to Progress for each.
					ReadProgressBar.Maximum = activeRows.Count * activeColumns.Count;

					var archiveType = Archive;
					var dateStart = DateStart.Value;

					ParamTaskInfo.ResultReceivedDelegate callback = (sender, taskInfo, result) => {
						// First throws if the sender is not the provider of a selected row.
						var row = activeRows.First(r => r.ProviderCell.Provider == sender);
						var cell = row.CellByParam(taskInfo.ParamKind.Parent);

						Caller.Async(() => {
							ReadProgressBar.Progress++;

							// A cancelled read leaves the cell's state as it was; any other error
							// marks the cell.
							if (result.Error != null) {
								if (!(result.Error is OperationCanceledDeviceException))
									cell.SetState(CellState.Error);
								return;
							}

							var val = result.Values.FirstOrDefault();
                            if (val == null || val.Data == null || val.Timestamp == null) { cell.Data = null; cell.SetState(CellState.Empty); return; }
							// The value counts only if Celling puts its timestamp in the same
							// archive interval as the start date.
							if (ArchiveTypeHelper.Celling(archiveType, val.Timestamp.Value) != ArchiveTypeHelper.Celling(archiveType, dateStart))
							{
								cell.SetState(CellState.Error);
								return;
							}
							cell.Data = val.Data;

							cell.SetState(CellState.Normal);
						}); 
					};

					await Task.WhenAll(activeRows.Select(row => {
						var items = activeColumns
							.Select(column => new ReadArchiveParamTaskInfo(
								kindsByParam[column.Info].Select(k => k).Reverse().First(k => archiveType >= GetArchiveTypeByKind(k)),
								dateStart,
								dateStart
							))
							.ToArray();

						foreach (var item in items)
						{
							item.ResultReceived += callback;
						}

						return row.ProviderCell.Provider.CreateParamTask(TaskJob, items);
					}));

					// Runs after every row's task has finished, then ends the job and resets the
					// bar.
					AsyncCommandHelper.AsyncFinalize(ReadCommand);
					TaskJob.Cancel();
					ReadProgressBar.Maximum = 0;
				}, () => IsHasActiveValueColumns);
			}
		}
	}
}
