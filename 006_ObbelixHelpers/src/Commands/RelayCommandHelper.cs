using System.Windows.Input;

namespace Obbelix.Helpers.Commands
{
    public static class RelayCommandHelper
    {
        /// <summary>
        /// Raises CanExecuteChanged of a RelayCommand or AsyncCommand; other commands are left alone.
        /// </summary>
        public static void DoCanExecuteChanged(this ICommand command)
        {
            (command as RelayCommand)?.DoCanExecuteChanged();
            (command as AsyncCommand)?.DoCanExecuteChanged();
        }

        public static object GetParameter(RelayCommand command)
        {
            return command.LastParameter;
        }

        /// <summary>
        /// Executes the command only when it can execute now.
        /// </summary>
        public static void SafeExecute(this ICommand command, object parameter = null)
        {
            if (command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
