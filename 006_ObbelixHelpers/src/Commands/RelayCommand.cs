using System;
using System.Windows.Input;

namespace Obbelix.Helpers.Commands
{
    /// <summary>
    /// Command over a delegate. CanExecuteChanged is raised only by DoCanExecuteChanged.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Parameter of the last Execute; it is set before the action runs, so the action can read it.
        /// </summary>
        public object LastParameter { get; private set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            LastParameter = parameter;
            execute();
        }

        public void DoCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
