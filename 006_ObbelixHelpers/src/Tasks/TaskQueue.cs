/*
 * Runs ITask objects on one dedicated background thread, each at a scheduled time and optionally
 * again after a delay. Each task is wrapped in a TaskItem that moves from pendingTasks, where it
 * waits for its ExecuteTime, to activeTasks, where it runs. If it repeats, it moves back to
 * pending. The lock on pendingTasks guards both lists. AppendTask, WakeupAllTasks and a stop
 * request set the wakeup event so the sleeping loop rechecks. The constructor only creates the
 * thread; a subclass must start it. When the loop ends, every remaining task is freed as canceled
 * and then Stopped runs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Obbelix.Helpers.Threads;
using ThreadEvents = Obbelix.Helpers.Threads.ThreadEvents;

namespace Obbelix.Helpers.Tasks
{
    /// <summary>
    /// Очередь задач
    /// </summary>
    public abstract class TaskQueue
    {
        /// <summary>
        /// Holds the per-task state the loop needs and tells ITaskQueueFeature tasks when they
        /// enter and leave this queue. It is also a break token: once Canceled is set, IsBreak on
        /// the queue thread turns true while the task runs.
        /// </summary>
        private sealed class TaskItem : ThreadEvents.IBreakToken
        {
            public bool Canceled;
            public readonly ITask Task;
            public DateTime ExecuteTime;
            private readonly TaskQueue queue;

            public TaskItem(ITask task, TaskQueue queue)
            {                
                Task = task ?? throw new ArgumentNullException(nameof(task));
                this.queue = queue ?? throw new ArgumentNullException(nameof(queue));

                // Setting the time to now makes the task due, so the next pass moves it to active
                // because its time is already behind the clock.
                ExecuteTime = DateTime.Now;

                (Task as ITaskQueueFeature)?.QueueAdded(queue);
            }

            /// <summary>
            /// With canceled true, the task receives Executed(TaskResult.Canceled) before
            /// QueueRemoved. With false it receives only QueueRemoved, because Executed has already
            /// reported Success or Fail.
            /// </summary>
            public void Free(bool canceled = true)
            {
                if (canceled)
                    Task.Executed(TaskResult.Canceled);

                (Task as ITaskQueueFeature)?.QueueRemoved(queue);
            }

            ThreadEvents.BreakState ThreadEvents.IBreakToken.State => Canceled ? ThreadEvents.BreakState.Active : ThreadEvents.BreakState.Inactive;            
        }

        private readonly List<TaskItem> pendingTasks;
        private readonly List<TaskItem> activeTasks;
        private readonly AutoResetEvent wakeup;

        /// <summary>
        /// Очередь задач
        /// </summary>
        protected TaskQueue(string threadName)
        {
            wakeup = new AutoResetEvent(false);

            pendingTasks = new List<TaskItem>();
            activeTasks = new List<TaskItem>();

            Thread = Threads.ThreadHelper.Create(ThreadExecute, threadName ?? "UnknownTaskQueue");

            // This must come after the Thread assignment, because ThreadEvents reads the events of
            // Thread. The handler ends any wait in the loop so the loop can see IsStopping.
            ThreadEvents.StopRequested += ()=> wakeup.Set();
        }

        /// <summary>
        /// Поток очереди
        /// </summary>
        public Thread Thread { get; private set; }

        private ThreadEvents ThreadEvents => Thread.GetEvents();

        private TaskItem FindTask(ITask task)
        {
            if (task == null) 
                throw new ArgumentNullException(nameof(task));
            lock (pendingTasks)
            {
                // Both lists are searched under one lock, matching by reference to the ITask.
                return pendingTasks.FirstOrDefault(x => x.Task == task) ?? activeTasks.FirstOrDefault(x => x.Task == task);
            }
        }

        /// <summary>
        /// Разрешение на выполнения задачи в очереди
        /// </summary>
        protected virtual bool IsCanExecute => !ThreadHelper.IsStopping;

        /// <summary>
        /// Добавление задачи в очередь
        /// </summary>        
        public void AppendTask(ITask task)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));

            // Уже существует
            if (ContainsTask(task))
                return;

            // The TaskItem constructor calls QueueAdded while this lock is held.
            lock (pendingTasks)                            
                pendingTasks.Add(new TaskItem(task, this));
            
            // Wakes the loop so the new task runs without waiting out the current sleep.
            wakeup.Set();
        }

        /// <summary>
        /// Определяет присутствия задачи в очереди
        /// </summary>
        public bool ContainsTask(ITask task)
        {
            return FindTask(task) != null;
        }

        /// <summary>
        /// Отменяет задачу
        /// </summary>
        public bool CancelTask(ITask task)
        {           
            // This only marks the item; the loop removes it and sends Executed(Canceled) on its
            // next pass. A task marked while running finishes, reports its own result, and is then
            // dropped instead of repeated. Returns false for an unknown or already-canceled task.
            lock (pendingTasks)
            {
                // Поиск существующей задачи
                var iTask = FindTask(task);
                if (iTask == null || iTask.Canceled)
                    return false;

                iTask.Canceled = true;
            }

            return true;
        }

        /// <summary>
        /// Устанавливает всем задачам запланированное исполнения на "сейчас"
        /// </summary>
        public void WakeupAllTasks()
        {
            lock (pendingTasks)
            {
                // MinValue puts every waiting task behind the clock, so the next pass moves them
                // all to active.
                foreach (var task in pendingTasks)
                    task.ExecuteTime = DateTime.MinValue;
            }

            wakeup.Set();
        }

        /// <summary>
        /// Выполняется после остановки потока
        /// </summary>
        protected virtual void Stopped()
        {
            
        }

        /// <summary>
        /// Количество задач в очереди
        /// </summary>
        protected int TaskCount
        {
            get
            {
                lock (pendingTasks)
                    return pendingTasks.Count() + activeTasks.Count();
            }
        }

        /// <summary>
        /// Задачи находящиеся в ожидании
        /// </summary>
        protected ITask[] PendingTasks
        {
            get
            {
                lock (pendingTasks)
                    return pendingTasks.Select(w => w.Task).ToArray();
            }
        }

        private void ThreadExecute()
        {
            var canceledTasks = new List<TaskItem>();

            try
            {
                while (IsCanExecute)
                {
                    canceledTasks.Clear();

                    // With nothing due sooner, the sleep is capped at int.MaxValue ticks, about
                    // 214.7 seconds.
                    var waitTime = new TimeSpan(int.MaxValue);

                    //Перемещаем задачи в активную очередь                                    
                    lock (pendingTasks)
                        for (var i = pendingTasks.Count - 1; i >= 0; i--)
                        {
                            // Walking from the end keeps RemoveAt from shifting items not yet
                            // visited.
                            var task = pendingTasks[i];

                            if (task.Canceled)
                            {
                                canceledTasks.Add(task);
                                pendingTasks.RemoveAt(i);
                            }
                            else
                            {
                                var span = task.ExecuteTime - DateTime.Now;
                                // A negative span means the time has passed. Otherwise the
                                // smallest span among waiting tasks becomes the sleep length.
                                if (span.TotalMilliseconds < 0)
                                {
                                    activeTasks.Add(task);
                                    pendingTasks.RemoveAt(i);
                                }
                                else
                                    if (waitTime > span)
                                        waitTime = span;
                            }
                        }

                    // Freed after the lock is released, so task callbacks run without holding it.
                    foreach (var task in canceledTasks)
                        task.Free(true);
                    

                    //Если нет задач -> засыпаем
                    if (activeTasks.Count <= 0)
                        wakeup.WaitOne(waitTime);
                    else
                        //Выполнение задач
                        for (var i = activeTasks.Count - 1; i >= 0; i--)
                        {
                            var task = activeTasks[i];

                            // Removes this item by index under the lock and frees it. Index i is
                            // still valid because only this thread adds to or removes from
                            // activeTasks.
                            void TaskStop(bool canceled)
                            {
                                lock (pendingTasks)
                                    activeTasks.RemoveAt(i);

                                task.Free(canceled);
                            }
                            

                            if (task.Canceled)
                            {
                                TaskStop(true);
                                continue;
                            }

                            bool result;

                            // Registered only while Execute runs. The finally removes it even if
                            // Execute throws, and such an exception ends the loop.
                            ThreadEvents.AddBreakToken(task);
                            try
                            {
                                result = task.Task.Execute();
                                task.Task.Executed(result ? TaskResult.Success : TaskResult.Fail);
                            }
                            finally
                            {
                                ThreadEvents.RemoveBreakToken(task);
                            }

                            // A task without ITaskRepeatFeature counts as -1, meaning no repeat.
                            // Example: IsRepeat returning 500 sets ExecuteTime to now plus 500 ms
                            // and moves the item back to pending.
                            var repeated = (task.Task as ITaskRepeatFeature)?.IsRepeat() ?? -1;
                            if (task.Canceled || (repeated < 0))
                            {
                                TaskStop(false);
                                continue;
                            }

                            //Переводим задачу в пендинг
                            task.ExecuteTime = DateTime.Now + new TimeSpan(0, 0, 0, 0, repeated);
                            lock (pendingTasks)
                            {
                                pendingTasks.Add(task);
                                activeTasks.RemoveAt(i);
                            }
                        }
                }

            }
            catch (ThreadInterruptedException) 
            {
            }
            finally
            {
                //Остаточная отмена задач
                canceledTasks.Clear();
                // Whether the loop ended by a stop request, an interruption or an exception, every
                // remaining task is freed as canceled here and then Stopped runs.
                lock (pendingTasks)
                {
                    canceledTasks.AddRange(pendingTasks);
                    canceledTasks.AddRange(activeTasks);
                    activeTasks.Clear();
                    pendingTasks.Clear();
                }

                foreach (var task in canceledTasks)
                    task.Free();

                
                Stopped();
            }
        }
    }
}
