/*
 * Adapts a MessageCallback delegate to ILogger so a plain method can be registered with Log.Push.
 * Each message and level goes straight to the delegate, which must not be null.
 */
using System;

namespace Obbelix.Helpers.Model
{
    /// <summary>
    /// Журналирование
    /// </summary>
    public sealed class Logger : ILogger
    {
        /// <summary>
        /// Делегат сообщения
        /// </summary>
        public delegate void MessageCallback(string message, LoggerLevel level);

        private readonly MessageCallback messageCallback;

        /// <summary>
        /// Журналирование
        /// </summary>
        /// <param name="messageCallback">Делегат сообщения</param>
        public Logger(MessageCallback messageCallback)
        {
            this.messageCallback = messageCallback ?? throw new ArgumentNullException(nameof(messageCallback));
        }

        /// <summary>
        /// Implemented explicitly, so it can only be reached through ILogger.
        /// </summary>
        void ILogger.Message(string message, LoggerLevel level)
        {
            messageCallback(message, level);
        }
    }
}
