using System;
using System.Threading;

namespace Obbelix.Helpers.Threads
{
    /// <summary>
    /// Вспомогательный класс для работы с потоками
    /// </summary>
    public static class ThreadHelper
    { 
        /// <summary>
        /// Поток в процессе завершения
        /// </summary>
        public static bool IsStopping => ThreadEvents.Current.IsStopping;

        /// <summary>
        /// Поток в активном состоянии
        /// </summary>
        public static bool IsActive => !IsStopping;

        /// <summary>
        /// Определяет может произойти остановка потока в текущий момент времени
        /// </summary>
        public static bool IsBreak => ThreadEvents.Current.IsBreak;

        /// <summary>
        /// Возвращает интерфейс для работы с cooperative остановкой потоков
        /// </summary>
        public static ThreadEvents GetEvents(this Thread thread)
        {
            return ThreadEvents.Get(thread);
        }
              
        /// <summary>
        /// Создает поток
        /// </summary>
        /// <param name="action">Действие выполняемое потоком</param>
        /// <param name="name">Имя потока</param>
        public static Thread Create(Action action, string name = null)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // Background thread, so it does not keep the process alive on exit.
            return new Thread(()=>action()) { IsBackground = true, Name = name };
        }

        /// <summary>
        /// Создает поток и запускает его на исполнение
        /// </summary>
        /// <param name="action">Действие выполняемое потоком</param>
        /// <param name="name">Имя потока</param>
        public static Thread Start(Action action, string name = null)
        {
            var thread = Create(action, name);
            thread.Start();

            return thread;
        }


        /// <summary>
        /// Ожидает завершения потока в течении определенного времени
        /// </summary>
        /// <param name="mills">Время ожидания в мс</param>
        /// <returns>Возвращает True если поток был завершен</returns>
        public static bool JoinExt(this Thread thread, int mills = int.MaxValue)
        {
            if (thread == null)
                throw new ArgumentNullException(nameof(thread));

            // Polls Join(0) until it succeeds or mills runs out, instead of one blocking Join.
            return ThreadIdleHook.Pool(delegate
            {
                try
                {
                    // Join on a thread that was never started throws ThreadStateException; that
                    // case counts as finished.
                    return thread.Join(0);
                }
                catch (ThreadStateException)
                {
                }

                return true;
            }, mills);
        }

        /// <summary>
        /// Отменят выполнение потока
        /// </summary>
        public static void AbortExt(this Thread thread)
        {
            try
            {
                // Thread.Abort is supported on .NET Framework; the ThreadStateException catch
                // covers a thread that is in a state where Abort is not allowed.
                thread.Abort();
            }
            catch (ThreadStateException)
            {
            }
        }

        /// <summary>
        /// Прерывает выполнения потока и ожидает окончание процесса остановки в течении заданного времени
        /// </summary>
        public static void StopExt(this Thread thread, int mills = int.MaxValue)
        {
            // Cooperative stop first; the thread can watch IsStopping or StopRequested and exit by
            // itself.
            thread.GetEvents().StopRequest();

            // mills of 0 or less only signals the stop without waiting. Otherwise, if the thread
            // has not finished by the timeout, it is aborted.
            if (mills > 0)
                if (!thread.JoinExt(mills))
                    thread.AbortExt();
        }

        /// <summary>
        /// Останавливает текущий поток на заданное количество времени
        /// Потокобезопасна
        /// </summary>
        /// <param name="delay">Период сна в мс.</param>
        /// <param name="startTime">Момент начала пробуждения. Это позволяет вычесть из <paramref name="delay"/> коррекцию времени пробуждения потока</param>
        public static void Sleep(int delay, DateTime? startTime = null)
        {
            // With startTime given, the time already spent since then is taken off the delay.
            var time = DateTimeHelper.DelayCorrection(delay, startTime);

            Thread.Sleep(time);
        }
    }
}
