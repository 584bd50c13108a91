using System;

namespace Obbelix.Helpers.Tasks
{
    /// <summary>
    /// Станрадартная очередь запускает автоматически поток после создания
    /// </summary>
    public sealed class DefaultTaskQueue : TaskQueue
    {
        private readonly Action suspended;

        /// <summary>
        /// Новая очередь
        /// </summary>
        /// <param name="threadName">Имя потока</param>
        /// <param name="suspended">Делегат вызываемый после остановки обработки очереди</param>        
        public DefaultTaskQueue(string threadName = null, Action suspended = null) : base(threadName)
        {
            this.suspended = suspended;
            // Starts the thread in the constructor, after the base class has set up the lists.
            Thread.Start();
        }

        /// <summary>
        /// Остановка потока
        /// </summary>        
        protected override void Stopped()
        {
            // User callback runs on the queue thread before the base hook.
            suspended?.Invoke();
            base.Stopped();
        }
    }
}
