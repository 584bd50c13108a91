/*
 * Runs tasks on thread-pool threads with never more than maximumThreadCount workers at once.
 * QueueTask appends each task to a FIFO list and starts a worker if a slot is free. Each worker
 * takes tasks from the front until the list is empty, then gives back its slot. The list and the
 * worker count share one lock. WaitIdle in the base class polls QueuedTaskCount.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Obbelix.Helpers.Tasks.Schedulers
{
    /// <summary>
    /// Задачный планировщик ограничивающий количество потоков 
    /// </summary>
    public sealed class LimitedThreadTasksScheduler : EnhancedTaskScheduler
    {
        /// <summary>
        /// Set only while a worker loop runs on the current pool thread. TryExecuteTaskInline
        /// checks it and refuses to inline on any other thread.
        /// </summary>
        [ThreadStatic] private static bool isOurThread;
        private readonly LinkedList<Task> queueTasks = new LinkedList<Task>();
        /// <summary>
        /// Number of workers queued or running. It changes only under the queueTasks lock.
        /// </summary>
        private int allocatedThreadCount;
        private readonly int maximumThreadCount;

        /// <summary>
        /// Инициализация объекта
        /// </summary>
        /// <param name="maximumThreadCount">Количество потоков</param>
        public LimitedThreadTasksScheduler(int maximumThreadCount = 1)
        {
            if (maximumThreadCount < 1)
                throw new ArgumentOutOfRangeException(nameof(maximumThreadCount));
            this.maximumThreadCount = maximumThreadCount;
        }

        private void ThreadExecute(object dummy)
        {
            isOurThread = true;
            try
            {
                while (true)
                {
                    Task task;
                    lock (queueTasks)
                    {
                        // The slot is given back under the same lock as this check, so a task
                        // queued after it starts a new worker.
                        if (queueTasks.Count <= 0)
                        {
                            allocatedThreadCount--;
                            return;
                        }

                        task = queueTasks.First.Value;
                        queueTasks.RemoveFirst();
                    }

                    // Runs outside the lock so other threads can keep queueing tasks meanwhile.
                    TryExecuteTask(task);
                }
            }
            finally
            {
                isOurThread = false;
            }
        }

        /// <summary>
        /// Максимальная степень параллелизма
        /// </summary>
        public override int MaximumConcurrencyLevel => maximumThreadCount;

        /// <summary>
        /// Добовление задачи в очередь
        /// </summary>
        protected override void QueueTask(Task task)
        {
            lock (queueTasks)
            {
                queueTasks.AddLast(task);                
                // Example with a maximum of 2: three quick QueueTask calls start workers for the
                // first two (count 0→1→2) and only append the third, which one of those workers
                // takes next. If QueueUserWorkItem returns false, no slot is counted and the task
                // waits for an existing worker.
                if (allocatedThreadCount < maximumThreadCount)
                    if (ThreadPool.QueueUserWorkItem(ThreadExecute))
                        allocatedThreadCount++;
            }
        }

        /// <summary>
        /// Удаление задачи из тчереди
        /// </summary>
        protected override bool TryDequeue(Task task)
        {
            lock (queueTasks)
            {
                return queueTasks.Remove(task);
            }
        }

        /// <summary>
        /// Выполняет отложенную задачу
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!isOurThread)
                return false;

            // A previously queued task must be taken off the list first, or a worker could run it
            // a second time. If a worker already took it, inlining is refused.
            if (taskWasPreviouslyQueued)
            {
                if (TryDequeue(task)) 
                    return TryExecuteTask(task);

                return false;
            }

            return TryExecuteTask(task);
        }

        /// <summary>
        /// Возвращает список задач
        /// </summary>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            var lockTaken = false;
            try
            {
                // This serves debuggers. If the lock is busy it throws NotSupportedException
                // instead of waiting, and it returns the live list, not a copy.
                Monitor.TryEnter(queueTasks, ref lockTaken);
                if (lockTaken) 
                    return queueTasks;
                
                throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken) 
                    Monitor.Exit(queueTasks);
            }
        }

        /// <summary>
        /// Количество задачь
        /// </summary>
        protected override int QueuedTaskCount
        {
            get
            {
                // Counts only tasks still waiting. A task that a worker has removed and is running
                // no longer counts.
                lock (queueTasks) return queueTasks.Count;
            }
        }
    }
}
