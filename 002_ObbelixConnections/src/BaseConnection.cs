using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Connections.Model;
using Obbelix.Helpers.Model;

namespace Obbelix.Connections
{
    /// <summary>
    /// Common state machine of a link: subclasses open and close it in StateChanging and move the
    /// bytes in Transfer; the stream and the settings of its timeouts are served from here.
    /// </summary>
    public abstract class BaseConnection : IConnectionProvider
    {
        /// <summary>
        /// A separate object, so a subclass's own IConnectionSettingsService implementation does
        /// not hide the stream's timeout settings.
        /// </summary>
        sealed class ConnectionStream : IConnectionStream
        {
            readonly BaseConnection owner;

            public ConnectionStream(BaseConnection owner)
            {
                this.owner = owner;
            }

            public int ReadTimeout
            {
                get { return owner.ReadTimeout; }
                set { owner.ReadTimeout = value; }
            }

            public int WriteTimeout
            {
                get { return owner.WriteTimeout; }
                set { owner.WriteTimeout = value; }
            }

            public event TransferEventHandler TransferEvent;

            /// <summary>
            /// Returns -1 without touching the link when it is not connected; every other call
            /// raises TransferEvent with the bytes moved, an empty array when none were.
            /// </summary>
            public int Transfer(TransferDirection transferDirection, byte[] data, int offset, int count)
            {
                if (owner.State != ConnectionState.Connected)
                    return -1;
                int res = owner.Transfer(transferDirection, data, offset, count);
                var handler = TransferEvent;
                if (handler != null)
                {
                    byte[] moved = new byte[res > 0 ? res : 0];
                    if (res > 0)
                        Array.Copy(data, offset, moved, 0, res);
                    handler(moved, transferDirection);
                }
                return res;
            }

            public bool Purge(TransferDirection transferDirection)
            {
                if (owner.State != ConnectionState.Connected)
                    return false;
                return owner.Purge(transferDirection);
            }

            public void SetDefaultSettings()
            {
                ReadTimeout = DEFAULT_READ_TIMEOUT;
                WriteTimeout = DEFAULT_WRITE_TIMEOUT;
            }

            public void SaveSettingsToCache(ConnectionSettingsCache cache)
            {
                cache.Save(typeof(IConnectionStream), ReadTimeout, WriteTimeout);
            }

            public void LoadSettingsFromCache(ConnectionSettingsCache cache)
            {
                object[] args = cache.Load(typeof(IConnectionStream));
                ReadTimeout = (int)args[0];
                WriteTimeout = (int)args[1];
            }
        }

        public const int DEFAULT_READ_TIMEOUT = 1000;
        public const int DEFAULT_WRITE_TIMEOUT = 1000;

        readonly ConnectionStream stream;
        ConnectionState state = ConnectionState.Disconnected;

        protected BaseConnection()
        {
            stream = new ConnectionStream(this);
        }

        protected abstract IEnumerable<IConnectionService> Services { get; }
        protected abstract int ReadTimeout { get; set; }
        protected abstract int WriteTimeout { get; set; }

        /// <summary>
        /// Opens or closes the link for the new state; false refuses the change.
        /// </summary>
        protected abstract bool StateChanging(ConnectionState state);
        protected abstract int Transfer(TransferDirection transferDirection, byte[] data, int offset, int count);
        protected abstract bool Purge(TransferDirection transferDirection);

        public abstract void Dispose();

        /// <summary>
        /// Setting the current value does nothing; a new value is kept only when StateChanging
        /// accepts it. StateChanging may itself set State (a server passes through Suspended).
        /// </summary>
        public ConnectionState State
        {
            get { return state; }
            set
            {
                if (state == value)
                    return;
                if (!StateChanging(value))
                    return;
                if (state == value)
                    return;
                state = value;
                var handler = StateChanged;
                if (handler != null)
                    handler();
            }
        }

        public event Action StateChanged;

        public IConnectionStream Stream
        {
            get { return stream; }
        }

        IEnumerable<IConnectionService> IServiceLocator<IConnectionService>.Services
        {
            get { return new IConnectionService[] { stream }.Concat(Services).Distinct(); }
        }

        /// <summary>
        /// Applies a parameter change; an open link is closed for it and opened again.
        /// </summary>
        protected void ModifyParams(Action modify)
        {
            if (modify == null)
                throw new ArgumentNullException("modify");
            if (State != ConnectionState.Connected)
            {
                modify();
                return;
            }
            State = ConnectionState.Disconnected;
            modify();
            State = ConnectionState.Connected;
        }
    }
}
