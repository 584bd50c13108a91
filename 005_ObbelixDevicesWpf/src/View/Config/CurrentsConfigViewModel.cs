/*
 * Drives a window for reading, writing, saving and loading a device's current parameters, shown as
 * a tree of selectable panels that is built once from ParamSet in the constructor. Read and Write
 * turn the selected panels into parameter tasks, run them through the providers and report
 * progress and errors back onto each panel. Save and load move the selected values to and from an
 * indented JSON array of Id, Name and Value entries. The read and write paths share the single
 * taskJob field and the IsBusy flag, and every change to the flag or to the selection refreshes
 * the commands' CanExecute state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Config.Models;
using Obbelix.Devices.Wpf.View.Config.Models.ErrorWriteDialog;
using Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;
using Obbelix.Wpf.Themes.Controls.Dialogs.Message;

namespace Obbelix.Devices.Wpf.View.Config
{

    /// <summary>
    /// vm окна настроек текущих параметров устройства.
    /// </summary>
    public sealed class CurrentsConfigViewModel : BaseViewModel, IDisposable
    {

        /// <summary>
        /// The current background job, shared by read and write. Each new run cancels the previous
        /// job before replacing it, and Dispose cancels whatever job is left.
        /// </summary>
        private TaskJobVisual taskJob;
        private bool isBusy;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="paramSet">См. <see cref="ParamSet"/>.</param>
        /// <param name="providers">См. <see cref="Providers"/>.</param>
        public CurrentsConfigViewModel(IList<ParamKindInfo> paramSet, IParamProvider[] providers)
        {
            // Both arguments are checked before the tree is built, because
            // BuildPanelsTreeOfParameters enumerates ParamSet.
            ParamSet = paramSet ?? throw new ArgumentNullException(nameof(paramSet));
            Providers = providers ?? throw new ArgumentNullException(nameof(providers));

            Root = BuildPanelsTreeOfParameters();
            // Any selection change anywhere in the tree makes the buttons re-evaluate whether they
            // can run.
            Root.BubbleSelectionChanged += DoControlButtonStateChanged;

            ReadCommand = new AsyncCommand(Read, CanReadCommandExecute);
            WriteCommand = new AsyncCommand(Write, CanWriteCommandExecute);
            SaveSelectedParametersInFileCommand = new RelayCommand(SaveSelectedParametersInFile, CanSaveSelectedParametersInFileCommandExecute);
            FillParametersFromFileCommand = new RelayCommand(FillParametersFromFile);
        }

        /// <summary>
        /// Набор параметров.
        /// </summary>
        public IList<ParamKindInfo> ParamSet { get; }

        /// <summary>
        /// Поставщик задач операций над параметрами.
        /// </summary>
        public IParamProvider[] Providers { get; }

        /// <summary>
        /// Дерево панелей параметров.
        /// </summary>
        public SelectionNodeGroupModel Root { get; }

        /// <inheritdoc cref="BaseViewModel.Set{T}(ref T, T, string, bool)"/>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                // The command refresh runs on every assignment, so setting the flag on entry and
                // clearing it in finally disables and then re-enables the buttons around each
                // operation.
                Set(ref isBusy, value);
                DoControlButtonStateChanged();
            }
        }

        /// <summary>
        /// Активные параметры (выбранные в дереве панелей).
        /// </summary>
        private IList<ParameterPanelModel> ActiveParams => SelectTreeItems(p => p.Selection.IsSelected);

        /// <summary>
        /// Активные параметры (выбранные в дереве панелей), которые можно читать.
        /// </summary>
        private IList<ParameterPanelModel> ActiveReadParams => ActiveParams.Where(p => p.ValueKind.IsReadable).ToList();

        /// <summary>
        /// Активные параметры (выбранные в дереве панелей), которые можно записать.
        /// </summary>
        private IList<ParameterPanelModel> ActiveWriteParams => ActiveParams.Where(p => p.ValueKind.IsWriteable).ToList();

        #region ReadCommand

        /// <summary>
        /// Команда чтения параметров.
        /// </summary>
        public AsyncCommand ReadCommand { get; }

        /// <summary>
        /// The read goes through Providers[0] only. CanReadCommandExecute allows it only when
        /// exactly one provider exists, and it throws when nothing readable is selected.
        /// </summary>
        private async void Read()
        {
            var paramProvider = Providers[0];
            var activeParams = ActiveReadParams;
            if (activeParams.Count == 0)
            {
                throw new InvalidOperationException();
            }

            // Clears any Error or Running marks left by an earlier run, and sizes the progress bar
            // to one step per panel; for example, 5 selected panels give a maximum of 5.
            ResetPanelState(activeParams);
            ReadProgressBar.Maximum = activeParams.Count;
            taskJob?.Cancel();
            taskJob = new TaskJobVisual(new IconicHeader("Чтение параметров устройства"), activeParams.Count);

            List<ReadCurrentParamTaskInfo> taskInfos = new List<ReadCurrentParamTaskInfo>();
            foreach (var parameterPanel in activeParams)
            {
                // Создать задачу и подписаться на события.
                var taskInfo = new ReadCurrentParamTaskInfo(ParamSet.First(p => Equals(p.Parent, parameterPanel.Info)));
                taskInfos.Add(taskInfo);
                taskInfo.StateChanged += (sender, taskInfo, state) => ChangeState(parameterPanel, state);
                taskInfo.ResultReceived += (sender, taskInfo, result) =>
                {
                    // The panel is found again by ParamKind rather than captured from the loop, so
                    // the result lands on the panel that matches the task's kind.
                    var panel = activeParams.First(p => Equals(p.ParamKind, taskInfo.ParamKind));

                    // Result callbacks may run concurrently, so both progress counters are
                    // incremented under locks.
                    lock (ReadProgressBar)
                    {
                        ReadProgressBar.Progress++;
                    }

                    lock (taskJob.ProgressBar)
                    {
                        taskJob.ProgressBar.Progress++;
                    }

                    if (result.Error != null)
                    {
                        panel.State = ParameterPanelState.Error;
                    }
                    else
                    {
                        // Only the first returned value is used. A missing value, or one without
                        // Data, counts as an error just like a reported error does.
                        ParamTaskValue value = result.Values.FirstOrDefault();
                        if (value == null || !value.Data.HasValue)
                        {
                            panel.State = ParameterPanelState.Error;
                        }
                        else
                        {
                            panel.Value = value.Data.Value;
                        }
                    }
                };
            }

            IsBusy = true;
            try
            {
                // The provider returns a single task for the whole batch, and the WhenAll wraps
                // that one task.
                await Task.WhenAll(paramProvider.CreateParamTask(taskJob, taskInfos.ToArray()));

                // Sets the maximum back to 0 through Caller.Async once every read has finished,
                // which resets the bar.
                await Caller.Async(() => ReadProgressBar.Maximum = 0);
            }
            finally
            {
                // Runs on success and on failure, so the buttons come back and the job is
                // cancelled even when the provider task throws.
                IsBusy = false;
                ReadCommand.AsyncFinalize();
                taskJob?.Cancel();
            }
        }

        private bool CanReadCommandExecute() => !IsBusy && ActiveReadParams.Count > 0 && Providers.Length == 1;

        public ProgressViewModel ReadProgressBar { get; } = new ProgressViewModel();

        #endregion

        #region WriteCommand

        /// <summary>
        /// Команда записи параметров.
        /// </summary>
        public AsyncCommand WriteCommand { get; }

        /// <summary>
        /// Writes the selected writable panels to every provider, then keeps retrying only the
        /// failed ones for as long as the user agrees in the error dialog.
        /// </summary>
        private async void Write()
        {
            var activeParams = ActiveWriteParams;
            if (activeParams.Count == 0)
            {
                throw new InvalidOperationException();
            }

            IsBusy = true;
            try
            {
                // Each provider gets its own list of fresh models for the same panels; for
                // example, 2 providers and 3 panels give 2 lists of 3.
                Dictionary<IParamProvider, List<WriteParameterModel>> taskModels = Providers.ToDictionary(
                    k => k,
                    e => activeParams.Select(p => new WriteParameterModel(p)).ToList());
                Dictionary<IParamProvider, List<WriteParameterModel>> errorModels = await WriteParameters(taskModels);
                // Each round retries only the dictionary returned by the previous round, so the
                // set shrinks to the items that still fail. Declining the dialog leaves errors in
                // the dictionary, which suppresses the success message below.
                while (errorModels.Count > 0)
                {
                    if (!ErrorDialog.Show(errorModels))
                    {
                        break;
                    }

                    errorModels = await WriteParameters(errorModels);
                }

                if (errorModels.Count == 0)
                {
                    MessageDialog.ShowSuccess("Все параметры успешно записаны!", "Параметры устройства");
                }
            }
            finally
            {
                IsBusy = false;
                WriteCommand.AsyncFinalize();
            }
        }

        private bool CanWriteCommandExecute() => !IsBusy && ActiveWriteParams.Count > 0;

        /// <summary>
        /// Starts one task per provider, waits for all of them, and returns only the failed writes,
        /// grouped by the provider that raised them. An empty dictionary means every write
        /// succeeded.
        /// </summary>
        private async Task<Dictionary<IParamProvider, List<WriteParameterModel>>> WriteParameters(Dictionary<IParamProvider, List<WriteParameterModel>> models)
        {
            // The bar spans all writes across all providers, so 2 providers with 3 parameters each
            // give a maximum of 6.
            WriteProgressBar.Maximum = models.Sum(r => r.Value.Count);
            taskJob?.Cancel();
            taskJob = new TaskJobVisual(new IconicHeader("Запись параметров устройства"), WriteProgressBar.Maximum);

            List<Task> allTasks = new List<Task>();
            Dictionary<IParamProvider, List<WriteParameterModel>> errorTasks = new Dictionary<IParamProvider, List<WriteParameterModel>>();
            foreach (var providerInfo in models)
            {
                IParamProvider provider = providerInfo.Key;
                List<WriteCurrentParamTaskInfo> taskInfos = new List<WriteCurrentParamTaskInfo>();
                foreach (WriteParameterModel taskModel in providerInfo.Value)
                {
                    ParameterPanelModel parameterPanel = taskModel.Parameter;
                    // Clears an earlier Error mark before the retry, so a panel shows Error again
                    // only if this attempt fails too.
                    parameterPanel.State = ParameterPanelState.Idle;

                    // The value is taken from the panel when the task is built, so later edits in
                    // the panel do not affect this round.
                    var taskInfo = new WriteCurrentParamTaskInfo(parameterPanel.ParamKind, parameterPanel.Value);
                    taskInfo.StateChanged += (sender, taskInfo, state) => ChangeState(parameterPanel, state);
                    taskInfo.ResultReceived += (sender, taskInfo, result) =>
                    {
                        lock (WriteProgressBar)
                        {
                            WriteProgressBar.Progress++;
                        }

                        lock (taskJob.ProgressBar)
                        {
                            taskJob.ProgressBar.Progress++;
                        }

                        if (result.Error != null)
                        {
                            // Several providers can report at once, so building the error groups
                            // is locked. The sender of the event is the key, which creates a list
                            // the first time each provider fails.
                            lock (errorTasks)
                            {
                                if (!errorTasks.TryGetValue(sender, out List<WriteParameterModel> errorModels))
                                {
                                    errorModels = new List<WriteParameterModel>();
                                    errorTasks.Add(sender, errorModels);
                                }

                                // A new model carrying the exception is recorded for the retry
                                // round and for the error dialog.
                                errorModels.Add(new WriteParameterModel(parameterPanel) { Exception = result.Error });
                            }

                            parameterPanel.State = ParameterPanelState.Error;
                        }
                    };
                    taskInfos.Add(taskInfo);
                }

                allTasks.Add(provider.CreateParamTask(taskJob, taskInfos.ToArray()));
            }

            try
            {
                await Task.WhenAll(allTasks);

                await Caller.Async(() => WriteProgressBar.Maximum = 0);
            }
            finally
            {
                // Only the job is cancelled here; the caller, Write, owns IsBusy and the command
                // finalization.
                taskJob?.Cancel();
            }

            return errorTasks;
        }

        public ProgressViewModel WriteProgressBar { get; } = new ProgressViewModel();

        #endregion

        #region SaveParametersCommand

        /// <summary>
        /// Команда сохранения параметров в файл.
        /// </summary>
        public RelayCommand SaveSelectedParametersInFileCommand { get; }

        /// <summary>
        /// Saves only the selected panels that can be written, because the file is meant to be
        /// loaded back and written to a device.
        /// </summary>
        private void SaveSelectedParametersInFile()
        {
            var activeParams = ActiveWriteParams;
            if (activeParams.Count == 0)
            {
                throw new InvalidOperationException();
            }

            // A null file name means the dialog was cancelled, and nothing is saved.
            string fileName = AppHelper.ShowSaveFileDialog("Текстовые файлы (*.txt)|*.txt", null);
            if (fileName == null)
            {
                return;
            }

            string data = JsonConvert.SerializeObject(activeParams.Select(parameter =>
            {
                string paramValue = parameter.Info.Format.ToString(parameter.Value);
                // For the date-time parameter, the user is asked inside the projection whether to
                // store the marker "NOW" in place of the formatted current value.
                if (PulsarDeviceModel.dateTimeParamKind.Parent.Id == parameter.Info.Id &&
                    MessageDialog.Show(
                        "Актуализировать дату и время при импорте настроек из файла?",
                        "Сохранение параметров в файл",
                        MessageDialogIcon.Question,
                        MessageDialogButtons.YesNo,
                        MessageDialogButton.Yes) == MessageDialogButton.Yes)
                {
                    paramValue = "NOW";
                }
                // Each entry keeps the parameter's Id, which loading uses for matching, along with
                // its Name and the value formatted as text.
                return new FileStoredParameterModel
                {
                    Id = parameter.Info.Id,
                    Name = parameter.Info.Name,
                    Value = paramValue
                };
            }).ToArray(), Formatting.Indented);

            try
            {
                // Failures to write the file are reported in a dialog rather than thrown out of
                // the command.
                System.IO.File.WriteAllText(fileName, data);
                MessageDialog.ShowSuccess("Успешно сохранено.", "Сохранение параметров в файл");
            }
            catch (Exception ex)
            {
                MessageDialog.ShowError("Не удалось записать файл параметров.\n" + ex.Message, "Сохранение параметров в файл");
            }
        }

        private bool CanSaveSelectedParametersInFileCommandExecute() => ActiveWriteParams.Count > 0;

        #endregion

        #region FillParametersFromFileCommand

        /// <summary>
        /// Команда заполнения параметров из файла.
        /// </summary>
        public RelayCommand FillParametersFromFileCommand { get; }

        /// <summary>
        /// Loads values from a saved file into the panels whose Id appears in it, and selects those
        /// panels so they can be written straight away.
        /// </summary>
        private void FillParametersFromFile()
        {
            string fileName = AppHelper.ShowOpenFileDialog("Текстовые файлы (*.txt)|*.txt");
            if (fileName == null)
            {
                return;
            }

            string data;
            try
            {
                data = System.IO.File.ReadAllText(fileName);
            }
            catch (Exception ex)
            {
                MessageDialog.ShowError("Не удалось прочитать файл с параметрами.\n" + ex.Message, "Загрузка настроечных параметров");
                return;
            }

            FileStoredParameterModel[] parameters;
            try
            {
                parameters = JsonConvert.DeserializeObject<FileStoredParameterModel[]>(data);
                // A file holding null or an empty array ends the load without any message.
                if (parameters == null || parameters.Length == 0)
                {
                    return;
                }
            }
            catch
            {
                MessageDialog.ShowError("Не удалось распознать файл с параметрами. Файл поврежден.", "Загрузка настроечных параметров");
                return;
            }

            // Only panels whose Id appears in the file are filled; entries with no matching panel
            // are ignored and show up only in the count of the final message.
            var taskPanels = SelectTreeItems(treeItem => parameters.Any(p => p.Id == treeItem.Info.Id));
            if (taskPanels.Count == 0)
            {
                MessageDialog.ShowWarning($"Параметры из файла не подходят. Заполнено {taskPanels.Count} из {parameters.Length} параметров.", "Загрузка настроечных параметров");
                return;
            }

            foreach (var panel in taskPanels)
            {
                // When the file repeats an Id, the first entry with that Id wins.
                FileStoredParameterModel param = parameters.First(p => p.Id == panel.Info.Id);
                ValueData? value = panel.Info.Format.FromString(param.Value);
                // A value that the panel's format cannot parse stops the whole load here; panels
                // filled before it keep their new values, and no summary is shown.
                if (value == null)
                {
                    return;
                }

                panel.Value = value.Value;
                // Selecting the panel raises the tree's selection event, which refreshes the
                // command buttons.
                panel.Selection.IsSelected = true;
            }

            MessageDialog.ShowSuccess($"Успешно. Заполнено {taskPanels.Count} из {parameters.Length} параметров.", "Загрузка настроечных параметров");
        }

        #endregion

        /// <summary>
        /// Выборка панелей, удовлетворяющих условию.
        /// </summary>
        /// <param name="selectExpression">Условие.</param>
        /// <returns>Коллекция выбранных панелей.</returns>
        private List<ParameterPanelModel> SelectTreeItems(Func<ParameterPanelModel, bool> selectExpression)
        {
            List<ParameterPanelModel> result = new List<ParameterPanelModel>();
            // Walks the tree from Root. At each node it collects the matching panels, then returns
            // the child groups' selection nodes as the next nodes to visit, so the results follow
            // visit order.
            DataHelper.TreeVisit(Root, child =>
            {
                result.AddRange(child.Params.Where(selectExpression));
                return child.Groups.Select(g => g.Selection);
            });

            return result;
        }

        /// <summary>
        /// Построить дерево панелей параметров.
        /// </summary>
        /// <returns>Дерево панелей.</returns>
        private SelectionNodeGroupModel BuildPanelsTreeOfParameters()
        {
            // Groups are created once per ParamGroupInfo through the dictionary, so parameters
            // that share an ancestor group end up under the same panel node.
            SelectionNodeGroupModel root = new SelectionNodeGroupModel(null);

            Dictionary<ParamGroupInfo, GroupPanelModel> groups = new Dictionary<ParamGroupInfo, GroupPanelModel>();
            using IEnumerator<ParamDataInfo> dataEnumerator = ParamSet.Select(p => p.Parent).Distinct().GetEnumerator();
            while (dataEnumerator.MoveNext())
            {
                ParamDataInfo data = dataEnumerator.Current;
                SelectionNodeGroupModel currentNode = root;
                // Descends along the parameter's parent chain, creating any missing group under
                // the current node, and places the parameter panel at the deepest node reached.
                foreach (ParamGroupInfo group in data.GetParents())
                {
                    if (!groups.TryGetValue(group, out GroupPanelModel groupPanel))
                    {
                        groupPanel = new GroupPanelModel(group, currentNode);
                        currentNode.Groups.Add(groupPanel);
                        groups.Add(group, groupPanel);
                    }

                    currentNode = groupPanel.Selection;
                }

                // One panel is created per distinct parent, bound to the first kind in ParamSet
                // that has that parent.
                currentNode.Params.Add(new ParameterPanelModel(ParamSet.First(p => Equals(p.Parent, data)), currentNode));
            }

            return root;
        }

        /// <summary>
        /// Mirrors task states onto a panel: Running shows as Running, and states are never mapped
        /// to Error here, because errors are set only by the result handlers.
        /// </summary>
        private void ChangeState(ParameterPanelModel panel, ParamTaskState state)
        {
            if (state == ParamTaskState.Running)
            {
                panel.State = ParameterPanelState.Running;
                return;
            }

            // Any state at or above Initial returns a panel to Idle only while it shows Running. A
            // panel already marked Error by a result handler keeps that mark when a later state
            // change arrives.
            if (state >= ParamTaskState.Initial && panel.State == ParameterPanelState.Running)
            {
                panel.State = ParameterPanelState.Idle;
                return;
            }
        }

        private static void ResetPanelState(IEnumerable<ParameterPanelModel> panels)
        {
            foreach (var panel in panels)
            {
                panel.State = ParameterPanelState.Idle;
            }
        }

        private void DoControlButtonStateChanged()
        {
            // Refreshes the three commands whose availability depends on the selection or on
            // IsBusy; the load command has no condition, so it needs no refresh.
            ReadCommand.DoCanExecuteChanged();
            WriteCommand.DoCanExecuteChanged();
            SaveSelectedParametersInFileCommand.DoCanExecuteChanged();
        }

        public void Dispose()
        {
            // Stops any read or write still running when the window is disposed.
            taskJob?.Cancel();
        }
    }
}
