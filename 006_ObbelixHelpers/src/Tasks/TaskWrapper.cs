using System;

namespace Obbelix.Helpers.Tasks
{
    /// <summary>
    /// Обертка для объекта интерфейса задачи
    /// </summary>
    public sealed class TaskWrapper : ITaskRepeatFeature, ITask
    {
        private readonly int repeatDelay;
        private readonly Func<bool> execute;
        private readonly Action<TaskResult> executed;

        /// <summary>
        /// Обертка для объекта интерфейса задачи
        /// </summary>
        /// <param name="execute">Делегат выполняемый потоком</param>
        /// <param name="executed">Делегат вызываемый после выполнения задачи</param>        
        /// <param name="repeatDelay">Интервал запуска задачи в мс (после завершения предыдущей) или -1 = без повтора</param>
        public TaskWrapper(Func<bool> execute, Action<TaskResult> executed = null, int repeatDelay = -1)
        {
            // The null check raises ArgumentNullException with this text as the parameter name.
            this.execute = execute ?? throw new ArgumentNullException("execute delegate required");
            this.executed = executed;
            this.repeatDelay = repeatDelay;
        }

        /// <summary>
        /// Обертка для объекта интерфейса задачи
        /// </summary>
        /// <param name="execute">Делегат выполняемый потоком</param>
        /// <param name="repeatDelay">Интервал запуска задачи в мс (после завершения предыдущей) или -1 = без повтора</param>
        public TaskWrapper(Action execute, int repeatDelay = -1):this(delegate { execute(); return true; }, null, repeatDelay)
        {            
        }

        /// <summary>
        /// Обертка для объекта интерфейса задачи
        /// </summary>
        /// <param name="repeatDelay">Интервал запуска задачи в мс (после завершения предыдущей) или -1 = без повтора</param>
        public TaskWrapper(int repeatDelay = -1) : this(delegate { return true; }, null, repeatDelay)
        {
        }

        bool ITask.Execute()
        {            
            return execute();
        }

        int ITaskRepeatFeature.IsRepeat()
        {
            // A negative value means run once; 0 or more is the delay in ms before the next run.
            return repeatDelay;
        }

        void ITask.Executed(TaskResult result)
        {
            executed?.Invoke(result);
        }
    }
}
