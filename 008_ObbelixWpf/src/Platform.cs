/*
 * Initialize connects the WPF application to shared helper hooks. It lowers data-binding tracing
 * to errors only. It then installs three process-wide delegates: an idle hook that pumps messages
 * while the application's dispatcher thread waits, and a synchronous and an asynchronous invoker
 * stored on Caller for reaching the GUI thread. Each delegate looks up the application or
 * dispatcher when it is called, not when it is installed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Obbelix.Helpers.Threads;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Wpf
{
    public static class Platform
    {
        public static void Initialize()
        {
            // в трассировке привязок данных оставляем только ошибки
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Error;
            // для потока диспетчера приложения регистрируем обработку
            // очереди сообщений (DoEvents) во время ожидания
            ThreadIdleHook.Register(delegate(Thread thread)
                                    {
                                        // Returning null means no pumping. This happens when no
                                        // application exists or the waiting thread is not its
                                        // dispatcher thread, so only the GUI thread runs DoEvents.
                                        Application app = AppHelper.Current;
                                        if (app == null)
                                            return null;
                                        if (app.Dispatcher.Thread != thread)
                                            return null;
                                        return AppHelper.DoEvents;
                                    });
            Obbelix.Helpers.Caller.GuiInvoker = delegate(Action action)
                                             {
                                                 // Returns false when there is no dispatcher, which
                                                 // tells the caller the action did not run. Otherwise
                                                 // Invoke blocks until the action finishes on the
                                                 // dispatcher thread.
                                                 Dispatcher dispatcher = AppHelper.Dispatcher;
                                                 if (dispatcher == null)
                                                     return false;
                                                 dispatcher.Invoke(action);
                                                 return true;
                                             };
            Obbelix.Helpers.Caller.GuiInvokerAsync = delegate(Action action)
                                                  {
                                                      // Background priority lets input and rendering go
                                                      // first. Without a dispatcher the action still runs,
                                                      // on a thread-pool thread through Task.Run, and the
                                                      // returned Task tracks it in both cases.
                                                      Dispatcher dispatcher = AppHelper.Dispatcher;
                                                      return dispatcher != null
                                                                 ? dispatcher.InvokeAsync(action, DispatcherPriority.Background).Task
                                                                 : Task.Run(action);
                                                  };
        }
    }
}
