using System.Threading.Tasks;
using Obbelix.Helpers.Threads;

namespace Obbelix.Helpers.Tasks.Schedulers
{
    /// <summary>
    /// Расширенны класс планировщика задачь
    /// </summary>
    public abstract class EnhancedTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Ожидание выполнения всех задач
        /// </summary>
        /// <param name="mills">Таймаут ожидания</param>
        /// <returns>true = все задачи выполнены</returns>
        public bool WaitIdle(int mills = int.MaxValue)
        {
           // Polls until the queue is empty; tasks already taken by a worker no longer count, so
           // true can come while the last ones are still running.
           return ThreadIdleHook.Pool(()=> QueuedTaskCount == 0, mills);
        }

        /// <summary>
        /// Количество задачь
        /// </summary>
        protected abstract int QueuedTaskCount { get; }
    }
}
