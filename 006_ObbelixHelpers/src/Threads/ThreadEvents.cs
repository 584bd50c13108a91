using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

namespace Obbelix.Helpers.Threads
{
    /// <summary>
    /// События для потока
    /// </summary>
    public sealed class ThreadEvents
    {
        /// <summary>
        /// Break tokens in the order they were added; IsBreak reads them newest first, so the
        /// latest token decides.
        /// </summary>
        private readonly LinkedList<IBreakToken> breakTokens;

        #region Static

        /// <summary>
        /// One ThreadEvents per thread, shared by all callers; entries for threads that have
        /// reached Stopped are dropped on each Get.
        /// </summary>
        private static readonly IDictionary<Thread, ThreadEvents> instances = new Dictionary<Thread, ThreadEvents>();
        /// <summary>
        /// Shared token that always reports InactiveStopPropagation, so while it is registered
        /// IsBreak is false even if a stop was requested.
        /// </summary>
        public static readonly IBreakToken DenyBreakToken = new DenyBreakTokenImpl();

        /// <summary>
        /// Получение событий 
        /// </summary>
        public static ThreadEvents Get(Thread thread)
        {
            if (thread == null)
                throw new ArgumentNullException(nameof(thread));

            lock (instances)
            {
                // Creates the entry on first request, so asking about a thread that never started
                // still returns an object rather than null.
                var result = instances.AddSafe(thread, delegate() { return new ThreadEvents();});

                // Cleanup runs after the lookup; ToArray copies the keys first because removing
                // while enumerating the dictionary would throw.
                foreach (var stopped in instances.Keys.Where(t=>t.ThreadState == ThreadState.Stopped).ToArray())
                    instances.Remove(stopped);

                return result;
            }
        }

        /// <summary>
        /// Получение событий для текущего (вызывающего) потока
        /// </summary>
        public static ThreadEvents Current => Get(Thread.CurrentThread);

        #endregion

        #region ThreadEvents

        private ThreadEvents()
        {
            breakTokens = new LinkedList<IBreakToken>();
        }

        /// <summary>
        /// Поток в процессе завершения
        /// </summary>
        public bool IsStopping { get; private set; }

        /// <summary>
        /// Запрос на остановку потока
        /// </summary>
        public event Action StopRequested;

        /// <summary>
        /// Запрос на остановку потока
        /// </summary>
        internal void StopRequest()
        {
            // Only the first request raises StopRequested; later calls return without invoking
            // handlers again.
            if (IsStopping)
                return;

            IsStopping = true;
            StopRequested?.Invoke();
        }

        /// <summary>
        /// Определят способность потока выполнить остановку
        /// </summary>
        public bool IsBreak
        {
            get
            {
                IBreakToken[] bts;
                // Copy under the lock so token states are read, and user State getters run,
                // without holding it.
                lock (breakTokens)
                    bts = breakTokens.ToArray();

                // Newest token first: the first Active or InactiveStopPropagation wins, Inactive
                // defers to older tokens. With no deciding token the answer falls back to
                // IsStopping.
                foreach (var t in bts.Reverse())
                    switch (t.State)
                    {
                        case BreakState.Active: return true;
                        case BreakState.InactiveStopPropagation: return false;
                        case BreakState.Inactive: continue;
                        default: throw new ArgumentOutOfRangeException();
                    }

                return IsStopping;
            }
        }

        /// <summary>
        /// Добавление источника способности потока к останове
        /// Потокобезопасна
        /// </summary>
        /// <param name="token">Объект добавляемый к цепочке определения способности к остановки потока</param>
        public void AddBreakToken(IBreakToken token)
        {
            if (token == null)
                throw new ArgumentNullException(nameof(token));

            lock (breakTokens)
            {
                // Each token may be registered once, because RemoveBreakToken removes one
                // occurrence and a duplicate would leave a stale entry behind.
                if (breakTokens.Contains(token))
                    throw new InvalidOperationException("already added");

                breakTokens.AddLast(token);
            }
        }

        /// <summary>
        /// Удаление источника способности потока к останове
        /// Потокобезопасна
        /// </summary>
        /// <param name="token">Объект добавленный к цепочке определения способности к остановки</param>
        public void RemoveBreakToken(IBreakToken token)
        {
            if (token == null)
                throw new ArgumentNullException(nameof(token));

            lock (breakTokens)
                if (!breakTokens.Remove(token))
                    throw new InvalidOperationException("not found");
        }

        /// <summary>
        /// Поведение состояний приеменимых к объекту <see cref="IBreakToken.State"/>
        /// </summary>
        public enum BreakState
        {
            /// <summary>
            /// Способствует возможности остановки
            /// </summary>
            Active,
            /// <summary>
            /// Неустанавливает способность остановитья
            /// </summary>
            Inactive,
            /// <summary>
            /// Установка способности остановитья
            /// </summary>
            InactiveStopPropagation
        }

        /// <summary>
        /// Объект определения способности остановки состояния
        /// </summary>
        public interface IBreakToken
        {
            /// <summary>
            /// Текущее состояние
            /// </summary>
            BreakState State { get; }
        }

        private sealed class DenyBreakTokenImpl : IBreakToken
        {
            BreakState IBreakToken.State => BreakState.InactiveStopPropagation;
        }

        #endregion
    }
}
