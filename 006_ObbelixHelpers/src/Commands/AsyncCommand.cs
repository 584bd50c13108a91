using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Obbelix.Helpers.Commands
{
    /// <summary>
    /// Command for a long run: from Execute until AsyncFinalize it is busy and cannot execute
    /// again. The run itself calls AsyncFinalize when it ends.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private readonly Func<Task> executeAsync;
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            this.executeAsync = execute;
            this.canExecute = canExecute;
        }

        public AsyncCommand(Action execute, Func<bool> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool IsBusy { get; private set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return !IsBusy && (canExecute == null || canExecute());
        }

        public void Execute(object parameter)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            DoCanExecuteChanged();

            if (executeAsync != null)
                executeAsync();
            else
                execute();
        }

        /// <summary>
        /// Ends the run: the command can execute again.
        /// </summary>
        public void AsyncFinalize()
        {
            IsBusy = false;
            DoCanExecuteChanged();
        }

        public void DoCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
