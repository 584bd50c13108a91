using System;

namespace Obbelix.Helpers.Tasks
{
    /// <summary>
    /// Аргументы прогресса выполнения задачи
    /// </summary>
    public sealed class TaskProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Максимальное значения прогресса
        /// </summary>
        public readonly int Maximum;

        /// <summary>
        /// Текущее значение прогресса
        /// </summary>
        public readonly int Current;

        /// <summary>
        /// Аргументы прогресса выполнения задачи
        /// </summary>
        /// <param name="current">Текущее значение прогресса</param>
        /// <param name="maximum">Максимальное значение прогресса</param>
        /// <exception cref="ArgumentException">Неверные аргументы</exception>
        public TaskProgressEventArgs(int current, int maximum)
        {
            // Requires 0 <= current <= maximum; for example (5, 3) or (-1, 10) throw.
            if (current < 0 || maximum < 0 || maximum < current)
                throw new ArgumentException("invalid args");
            Current = current;
            Maximum = maximum;
        }
    }
}
