/*
 * Counts how many distinct task jobs are active right now, for binding to a view. The constructor
 * subscribes to the static TaskJobRegister.JobActiveChanged event, and Dispose removes that
 * subscription, so an undisposed instance keeps receiving events. Each event updates a per-job
 * activation tally under a lock, and Count reads the same dictionary under that lock.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Wpf.Model
{
    /// <summary>
    ///     Отслеживает текущее количество выполняемых в данный момент задач
    /// </summary>
    public sealed class TaskJobCounter : BaseViewModel, IDisposable
    {
        /// <summary>
        /// A job stays as a key only while its tally is above zero.
        /// </summary>
        private readonly Dictionary<ITaskJobBase, int> jobs; // активные задачи и число их активаций

        #region Constructors

        /// <summary>
        ///     Создать новый экземпляр отслеживающего объекта <see cref="TaskJobCounter" />
        /// </summary>
        public TaskJobCounter()
        {
            jobs = new Dictionary<ITaskJobBase, int>();
            TaskJobRegister.JobActiveChanged += TaskJobStateChanged;
        }

        #endregion

        #region Fields, properties

        public int Count
        {
            get
            {
                lock (jobs)
                    return jobs.Count;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Nested activations are tallied, so Count changes only on a job's first activation and
        /// its last deactivation. Activating job A twice stores 2 and notifies once. The first
        /// deactivation leaves 1 without notifying, and the second removes A and notifies again. A
        /// deactivation must follow an activation of the same job, because with no entry the
        /// indexer throws.
        /// </summary>
        private void TaskJobStateChanged(ITaskJobBase job, bool active)
        {
            var changed = false;
            lock (jobs)
            {
                if (active)
                {
                    if (jobs.ContainsKey(job))
                    {
                        jobs[job]++;
                    }
                    else
                    {
                        changed = true;
                        jobs.Add(job, 1);
                    }
                }
                else
                {
                    int count = --jobs[job];
                    changed = (count <= 0);
                    if (changed)
                        jobs.Remove(job);
                }
            }
            // The Count notification goes through Caller.Async after the lock is released, not
            // while it is held.
            if (changed)
                Caller.Async(() => DoPropertyChanged("Count"));
        }

        public void Dispose()
        {
            TaskJobRegister.JobActiveChanged -= TaskJobStateChanged;
        }

        #endregion
    }
}
