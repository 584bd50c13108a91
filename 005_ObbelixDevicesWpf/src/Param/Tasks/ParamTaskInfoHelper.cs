/*
 * Extension methods that run a group of parameter tasks around one action and build quoted display
 * names for them. Execute moves every task to Running, runs the action, then moves every task to
 * Complete. A finally pass marks any task still Running as Interrupted, so a throwing action does
 * not leave tasks stuck running while the exception propagates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    public static class ParamTaskInfoHelper
    {
        public static void StateChange(this IEnumerable<ParamTaskInfo> tasks, IParamProvider provider, ParamTaskState newState)
        {
            foreach (var t in tasks)
                t.StateChange(provider, newState);
        }

        public static void Execute(this IEnumerable<ParamTaskInfo> tasks, IParamProvider provider, Action action)
        {
            // Materialised first so the same tasks receive all three state changes, even if the
            // source is a lazy or one-shot sequence.
            var realTasks = tasks.ToArray();
            if (action == null)
                throw new ArgumentNullException("action");
            realTasks.StateChange(provider, ParamTaskState.Running);
            try
            {
                action();
                realTasks.StateChange(provider, ParamTaskState.Complete);
            }
            finally
            {
                // ReSharper disable once ImplicitlyCapturedClosure
                realTasks.Where(t => t.State == ParamTaskState.Running).StateChange(provider, ParamTaskState.Interrupted);
            }
        }

        public static void Execute(this ParamTaskInfo task, IParamProvider provider, Action action)
        {
            // Wraps the single task in a one-element array so it follows the same Running,
            // Complete or Interrupted sequence.
            new[] {task}.Execute(provider, action);
        }

        public static string GetFriendlyName(this ParamTaskInfo task)
        {
            return "«" + task.ParamKind.Parent.FullName + "»";
        }

        public static string GetFriendlyName(this IEnumerable<ParamTaskInfo> tasks)
        {
            return string.Join(", ", tasks.Select(t => t.GetFriendlyName()).ToArray());
        }
    }
}
