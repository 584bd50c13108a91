using System;

namespace Obbelix.Helpers.Model
{
    /// <summary>
    /// Thrown to stop the rest of a task job.
    /// </summary>
    public class TaskJobInterruptException : Exception
    {
        public TaskJobInterruptException()
        {
        }

        public TaskJobInterruptException(string message) : base(message)
        {
        }
    }
}
