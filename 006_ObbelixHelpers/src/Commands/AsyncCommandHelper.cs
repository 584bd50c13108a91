using System.Windows.Input;

namespace Obbelix.Helpers.Commands
{
    public static class AsyncCommandHelper
    {
        /// <summary>
        /// Ends the run of an AsyncCommand; other commands are left alone.
        /// </summary>
        public static void AsyncFinalize(this ICommand command)
        {
            (command as AsyncCommand)?.AsyncFinalize();
        }
    }
}
