/*
 * Keeps a per-thread list of running jobs and ties each job to the thread's break mechanism: a
 * wrapper reports an active break state while its job is canceled. Add and Remove update the list
 * and the break tokens together, then raise JobActiveChanged with true or false. A job must be
 * removed on the thread that added it, because each thread sees only its own list.
 */
using System.Linq;
using System.Collections.Generic;
using Obbelix.Helpers.Threads;
using System;

namespace Obbelix.Helpers.Model
{
  public static class TaskJobRegister
  {
    #region Nested Types

    private sealed class TaskJobWrapper : ThreadEvents.IBreakToken
    {
      public TaskJobWrapper(ITaskJobBase owner)
      {
        if (owner == null)
          throw new System.ArgumentNullException("owner");

        Owner = owner;
      }

      public ITaskJobBase Owner { get; private set; }

      ThreadEvents.BreakState ThreadEvents.IBreakToken.State
      {
        get
        {
          return Owner.IsCanceled ? ThreadEvents.BreakState.Active : ThreadEvents.BreakState.Inactive;
        }
      }
    }
    public delegate void JobActiveChangedDelegate(ITaskJobBase job, bool active);

    #endregion

    /// <summary>
    /// A ThreadStatic field starts null on every thread, so Jobs creates the list on first use in
    /// each thread.
    /// </summary>
    [System.ThreadStatic()]
    static LinkedList<TaskJobWrapper> jobs;
    static LinkedList<TaskJobWrapper> Jobs
    {
      get
      {
        if (jobs == null)
          jobs = new LinkedList<TaskJobWrapper>();

        return jobs;
      }
    }

    /// <summary>
    /// Shared by all threads and raised on whichever thread called Add or Remove.
    /// </summary>
    public static event JobActiveChangedDelegate JobActiveChanged;
    static void DoJobActiveChanged(ITaskJobBase job, bool active)
    {
      var handler = JobActiveChanged;
      if (handler != null)
        handler(job, active);
    }

    public static void Add(ITaskJobBase job)
    {
      if (job == null)
        throw new System.ArgumentNullException("job");

      if (Jobs.Any(j => j.Owner == job))
        throw new InvalidOperationException("job is already registered");

      var wrapper = new TaskJobWrapper(job);
      ThreadEvents.Current.AddBreakToken(wrapper);
      Jobs.AddLast(wrapper);
      DoJobActiveChanged(job, true);
    }

    public static void Remove(ITaskJobBase job)
    {
      if (job == null)
        throw new System.ArgumentNullException("job");

      var found = Jobs.FirstOrDefault(j => j.Owner == job);
      if (found == null)
        throw new InvalidOperationException("job is not registered");

      ThreadEvents.Current.RemoveBreakToken(found);
      Jobs.Remove(found);
      DoJobActiveChanged(job, false);
    }
  }
}
