/*
 * Routes actions to a GUI thread through invoker delegates that the host installs once; without
 * them, actions run directly or on the thread pool. Gui uses the synchronous invoker and GuiAsync
 * the asynchronous one. Async wraps either path in a thread-pool task with an optional delay, and
 * AsyncPool repeats a predicate until it returns true.
 */
using System;
using System.Threading.Tasks;
using Obbelix.Helpers.Threads;

namespace Obbelix.Helpers
{
    public static class Caller
    {
        public delegate bool GuiInvokerDelegate(Action action);
        public delegate Task GuiInvokerAsyncDelegate(Action action);

        private static GuiInvokerDelegate guiInvoker;
        private static GuiInvokerAsyncDelegate guiInvokerAsync;

        /// <summary>
        /// Can be set only once, and only to a non-null value; a second set throws, so the host
        /// must install the invoker before use and cannot replace it later.
        /// </summary>
        public static GuiInvokerDelegate GuiInvoker
        {
            get => guiInvoker;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (guiInvoker != null)
                {
                    throw new InvalidOperationException("invoker already initialized");
                }
                guiInvoker = value;
            }
        }
        public static GuiInvokerAsyncDelegate GuiInvokerAsync
        {
            get => guiInvokerAsync;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (guiInvokerAsync != null)
                {
                    throw new InvalidOperationException("invoker already initialized");
                }
                guiInvokerAsync = value;
            }
        }

        public static Task GuiAsync(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            // Without an async invoker, the action simply runs on the thread pool.
            return GuiInvokerAsync != null ? GuiInvokerAsync(action) : Task.Run(action);
        }
        /// <summary>
        /// Completes once an empty action has passed through GuiAsync.
        /// </summary>
        public static Task GuiYield()
        {
            return GuiAsync(() => { });
        }
        public static void Gui(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            try
            {
                // If there is no invoker, or the invoker returns false, the action runs inline on
                // the calling thread. A TaskCanceledException from either the invoker or the
                // action is swallowed.
                if (GuiInvoker == null || !GuiInvoker(action))
                {
                    action();
                }
            }
            catch (TaskCanceledException)
            {
            }
        }
        /// <summary>
        /// The delay and the action both run inside the pool task, so the returned task finishes
        /// only after both.
        /// </summary>
        public static Task Async(Action action, bool gui = false, int delay = 0)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            return Task.Run(() =>
            {
                if (delay > 0)
                {
                    ThreadHelper.Sleep(delay);
                }
                if (gui)
                {
                    Gui(action);
                    return;
                }
                action();
            });
        }
        /// <summary>
        /// Calls action until it returns true, sleeping for delay between failed tries; with delay
        /// 0 it retries back to back. result is a captured variable, so the value that job sets is
        /// read by the loop after each call.
        /// </summary>
        public static Task AsyncPool(Func<bool> action, bool gui = false, int delay = 0)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            bool result = false;
            Action job = () =>
            {
                result = action();
            };
            return Task.Factory.StartNew((Action)(() =>
            {
                while (true)
                {
                    if (gui)
                    {
                        Gui(job);
                    }
                    else
                    {
                        job();
                    }
                    if (result)
                    {
                        break;
                    }
                    if (delay > 0)
                    {
                        ThreadHelper.Sleep(delay);
                    }
                }
            }));
        }
    }
}
