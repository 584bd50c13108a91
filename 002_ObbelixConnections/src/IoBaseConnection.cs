/*
 * Adds to BaseConnection read and write timeouts that reject negative values, plus IoPool, a
 * polling loop that derived connections call from their Transfer overrides with one short transfer
 * attempt as a delegate.
 */
using System;
using Obbelix.Connections.Model;
using Obbelix.Helpers.Threads;

namespace Obbelix.Connections
{
    public abstract class IoBaseConnection : BaseConnection
    {
        /// <summary>
        /// Short per-attempt timeout given to the underlying port or socket, so that each attempt
        /// returns quickly and IoPool can check its deadline and break flag again.
        /// </summary>
        protected const int IO_INTERNAL_TIMEOUT = 10;

        #region timeout

        int readTimeout, writeTimeout;

        protected sealed override int ReadTimeout
        {
            get { return readTimeout; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                readTimeout = value;
            }
        }
        protected sealed override int WriteTimeout
        {
            get { return writeTimeout; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                writeTimeout = value;
            }
        }

        #endregion

        /// <summary>
        /// The io delegate's result decides the outcome. A positive value is a byte count and is
        /// returned at once. A negative value means the link is gone, so State is set to
        /// Disconnected. Zero means nothing moved yet, so IoPool makes another attempt.
        /// </summary>
        protected int IoPool(TransferDirection direction, Func<int> io)
        {
            if (io == null)
                throw new ArgumentNullException("io");

            int timeout;
            switch (direction)
            {
                case TransferDirection.Read:
                    timeout = ReadTimeout;
                    break;
                case TransferDirection.Write:
                    timeout = WriteTimeout;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("direction");
            }

            ThreadEvents events = ThreadEvents.Current;
            DateTime begin = DateTime.Now;
            while (true)
            {
                int res = io();
                if (res > 0)
                    return res;
                if (res < 0)
                {
                    State = ConnectionState.Disconnected;
                    return res;
                }

                // The deadline is checked only after an attempt, so io always runs at least once.
                // With a timeout of 0, a zero result breaks right after the first call and IoPool
                // returns 0.
                DateTime cur = DateTime.Now;
                TimeSpan span = cur.Subtract(begin);
                if (span.TotalMilliseconds >= timeout || events.IsBreak) break;
            }
            return 0;
        }
    }
}
