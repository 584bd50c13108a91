/*
 * Sends each log message to two chains of ILogger sinks: one shared by all threads and one kept
 * per thread. Message calls every logger in the calling thread's chain first, then every global
 * logger, each in the order it was pushed. Push appends to the end of a chain and Pop removes the
 * last entry, so pushes and pops pair up in stack order. The static constructor seeds the global
 * chain with a console writer.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
    /// <summary>
    /// Журналирование
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Shared by all threads. LoggerScope.Previous is routed here in the same way as Global.
        /// </summary>
        private static readonly LinkedList<ILogger> globalLoggers;

        /// <summary>
        /// A ThreadStatic field starts null on every thread, so all access goes through
        /// LocalLoggers, which creates the list on first use in each thread.
        /// </summary>
        [ThreadStatic]
        private static LinkedList<ILogger> localLoggers;

        private static LinkedList<ILogger> LocalLoggers
        {
            get
            {
                if (localLoggers == null)
                    localLoggers = new LinkedList<ILogger>();
                return localLoggers;
            }
        }

        /// <summary>
        /// Writes the message to the console in a color chosen by its level. Levels other than the
        /// four listed keep the current color.
        /// </summary>
        private sealed class DebugLogger : ILogger
        {
            public void Message(string message, LoggerLevel level)
            {
                var thread = Thread.CurrentThread;
                var prefix = string.IsNullOrEmpty(thread.Name) ? $"Unknown#{thread.ManagedThreadId}" : Thread.CurrentThread.Name;                       

                // Locking this instance keeps the color change, write and restore of one message
                // from interleaving with another thread's message through the same logger.
                lock (this)
                {
                    var color = Console.ForegroundColor;
                    // The finally restores the previous color even if the write throws.
                    try
                    {
                        switch (level)
                        {
                            case LoggerLevel.Info:
                                Console.ForegroundColor = ConsoleColor.White;
                                break;
                            case LoggerLevel.Warning:
                                Console.ForegroundColor = ConsoleColor.Yellow;
                                break;
                            case LoggerLevel.Success:
                                Console.ForegroundColor = ConsoleColor.Green;
                                break;
                            case LoggerLevel.Error:
                                Console.ForegroundColor = ConsoleColor.Red;
                                break;
                        }

                        Console.WriteLine(message);
                    }
                    finally
                    {
                        Console.ForegroundColor = color;
                    }
                }
            }
        }

        static Log()
        { 
            globalLoggers = new LinkedList<ILogger>();
            // It is the first global entry, so it stays until every global logger pushed after it
            // has been popped.
            Push(LoggerScope.Global, new DebugLogger());
        }

        private static void ScopeProcessing(LinkedList<ILogger> loggers, string message, LoggerLevel level)
        {
            foreach (var logger in loggers)
                logger.Message(message, level);
        }

        /// <summary>
        /// Журналирование сообщения (<see cref="LocalLoggers"/> и <see cref="globalLoggers"/>)
        /// </summary>
        public static void Message(string message, LoggerLevel level)
        {
            // Thread-local sinks receive the message before the global ones.
            ScopeProcessing(LocalLoggers, message, level);
            ScopeProcessing(globalLoggers, message, level);
        }

        /// <summary>
        /// Журналирование сообщения с уровнем <see cref="LoggerLevel.Info"/>
        /// </summary>
        public static void Message(string message)
        {
            Message(message, LoggerLevel.Info);
        }

        /// <summary>
        /// Журналирование сообщения (<see cref="LocalLoggers"/> и <see cref="globalLoggers"/>)
        /// </summary>
        /// <param name="format">Формат сообщения</param>        
        /// <param name="level">Критичность сообщения</param>        
        public static void Message(string format, LoggerLevel level, params object[] args)
        {
            // string.Format runs before dispatch, so a bad format throws before any logger is
            // called.
            Message(string.Format(format, args), level);
        }

        /// <summary>
        /// Добавление интерфейса подписки на события журналирования        
        /// </summary>
        /// <param name="scope">Область видимости события</param>
        /// <param name="logger">Интерфейс присоединяемый к цепочке событий журналирования</param>
        public static void Push(LoggerScope scope, ILogger logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            switch (scope)
            {
                case LoggerScope.Global:
                case LoggerScope.Previous:
                    globalLoggers.AddLast(logger);
                    break;
                case LoggerScope.Local:
                    LocalLoggers.AddLast(logger);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(scope), scope, null);
            }
        }

        /// <summary>
        /// Удаление из цепочки событий журналирования
        /// </summary>
        public static void Pop(LoggerScope scope)
        {
            switch (scope)
            {
                case LoggerScope.Global:
                case LoggerScope.Previous:
                    // Removes the most recently pushed logger, whoever pushed it.
                    // LinkedList.RemoveLast throws InvalidOperationException when the list is
                    // empty.
                    globalLoggers.RemoveLast();
                    break;
                case LoggerScope.Local:
                    LocalLoggers.RemoveLast();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(scope), scope, null);
            }
        }
    }
}
