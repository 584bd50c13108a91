/*
 * Base for reader screens: it wires Read, Cancel, Clear and Export commands to abstract actions
 * that subclasses supply, and keeps a busy flag and one cancellable job. A read goes through an
 * async wrapper that cancels any old job, raises the busy flag, awaits Read and then cleans up
 * whether Read succeeds or fails. Cancel and Clear take their availability from
 * ReadCommand.CanExecute and are refreshed whenever ReadCommand raises CanExecuteChanged.
 */
using System;
using System.Threading.Tasks;

using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Reader.Common
{
    internal abstract class BaseReaderViewModel : BaseViewModel, IDisposable
    {
        protected abstract Task Read();
        protected abstract void Clear();
        protected abstract void ExportToExcel();

        public ProgressViewModel ReadProgressBar { get; } = new ProgressViewModel();
        
        public BaseReaderViewModel()
        {
            ReadCommand = new AsyncCommand(ReadActionWrapper, CanReadCommandExecute);
            // Cancel and Clear compute their state from ReadCommand, so they must be re-queried
            // each time ReadCommand's state changes.
            ReadCommand.CanExecuteChanged += ReadCommand_CanExecuteChanged;
            CancelReadingCommand = new RelayCommand(CancelReading, CanCancelReadingCommandExecute);
            ExportToExcelCommand = new RelayCommand(ExportToExcel, CanExportToExcelCommandExecute);
            ClearCommand = new RelayCommand(Clear, CanClearCommandExecute);
        }
        #region свойства
        #region команды

        #region ReadCommand
        public AsyncCommand ReadCommand { get; }
        private async void ReadActionWrapper()
        {
            // Stops a job left over from an earlier read before the busy flag is raised again.
            this.TaskJob?.Cancel();
            IsBusyByReading = true;
            try
            {
                await Read();
            }
            catch (Exception)
            {
                // A failed read ends the same way as a completed one.
            }
            finally
            {
                // The finally block runs even when Read throws, so the command is finalized, the
                // job is cancelled and the busy flag is cleared on every path.
                ReadCommand?.AsyncFinalize();
                TaskJob?.Cancel();
                IsBusyByReading = false;
            }
        }
        protected virtual bool CanReadCommandExecute() => true;
        private void ReadCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            ClearCommand?.DoCanExecuteChanged();
            CancelReadingCommand?.DoCanExecuteChanged();
        }
        #endregion

        #region CancelReadingCommand
        public RelayCommand CancelReadingCommand { get; }
        private void CancelReading()
        {
            TaskJob?.Cancel();
        }
        private bool CanCancelReadingCommandExecute()
        {
            // Cancel is offered exactly when ReadCommand reports that it cannot run, so Read and
            // Cancel are never enabled together.
            return !ReadCommand.CanExecute(null);
        }
        #endregion

        #region ClearCommand
        public RelayCommand ClearCommand { get; }
        protected virtual bool CanClearCommandExecute()
        {
            // Clear shares ReadCommand's availability, the opposite of Cancel.
            return ReadCommand.CanExecute(null);
        }
        #endregion

        #region ExportToExcelCommand
        public RelayCommand ExportToExcelCommand { get; }
        protected virtual bool CanExportToExcelCommandExecute()
        {
            return true;
        }
        #endregion

        #endregion

        #region TaskJob
        protected TaskJobVisual TaskJob
        {
            get => _taskJob; 
            set
            {
                // Assigning a new job, or null, first cancels the current one, so a replaced job
                // never keeps running unnoticed.
                _taskJob?.Cancel();
                _taskJob = value;
            }
        }
        private TaskJobVisual _taskJob;
        #endregion

        #region IsBusyByReading

        public bool IsBusyByReading
        {
            get => _isBusyByReading;
            set => Set(ref _isBusyByReading, value);
        }
        private bool _isBusyByReading = false;


        #endregion
        #endregion

        public void Dispose()
        {
            // Only the job is cancelled; the commands and the CanExecuteChanged subscription stay
            // in place.
            TaskJob?.Cancel();
        }
    }
}
