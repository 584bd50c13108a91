/*
 * TCP connection that listens on a port for one incoming client and then forwards all I/O to an
 * inner TcpBaseConnection built around the accepted TcpClient. Suspended means the inner client
 * has been disconnected and the listener is started. Connected means a client was accepted and the
 * inner connection was connected. Failed transfers and purges fall back to Suspended, and only
 * Disconnected stops the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Obbelix.Connections.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Threads;

namespace Obbelix.Connections
{
    public sealed class TcpServerConnection : BaseConnection
    {
        /// <summary>
        /// Hands one accepted TcpClient to TcpBaseConnection. NewClient stores it, and
        /// AllocateClient, which TcpBaseConnection calls when connecting, returns it and clears the
        /// slot. Each accepted client is therefore used once, and a second NewClient before that
        /// throws.
        /// </summary>
        sealed class AcceptConnection : TcpBaseConnection
        {
            TcpClient client;

            public void NewClient(TcpClient client)
            {
                if (client == null)
                    throw new ArgumentNullException("client");
                if (this.client != null)
                    throw new InvalidOperationException();
                this.client = client;
            }

            protected override TcpClient AllocateClient()
            {
                if (this.client == null)
                    throw new InvalidOperationException();
                TcpClient client = this.client;
                this.client = null;
                return client;
            }
        }

        TcpListener listener;
        int port = TcpClientConnection.DEFAULT_PORT;

        readonly AcceptConnection accept = new AcceptConnection();

        public TcpServerConnection()
        {
            ConnectionProviderHelper.SetDefaultSettings(this);
        }

        /// <summary>
        /// Services, timeouts, transfers and purges are all forwarded to the inner connection
        /// through this interface.
        /// </summary>
        IConnectionProvider AcceptProvider
        {
            get { return accept; }
        }

        public int Port
        {
            get { return port; }
            set
            {
                if (!TcpClientConnection.CheckPort(value))
                    throw new ArgumentOutOfRangeException("value");

                if (port == value)
                    return;
                ModifyParams(delegate { port = value; });
            }
        }

        /// <summary>
        /// A SocketException from Stop is ignored, and the field is cleared either way.
        /// </summary>
        void Stop()
        {
            if (listener == null)
                return;
            try
            {
                listener.Stop();
            }
            catch(SocketException)
            {
            }
            listener = null;
        }

        bool Start()
        {
            if (this.listener != null)
                return true;
            // Listens on all IPv4 interfaces with a backlog of 0. A SocketException, such as a
            // port already in use, returns false and leaves the field null.
            var listener = new TcpListener(IPAddress.Any, Port);
            try
            {
                listener.Start(0);
            }
            catch(SocketException)
            {
                return false;
            }
            this.listener = listener;
            return true;
        }

        protected override IEnumerable<IConnectionService> Services
        {
            get { return AcceptProvider.Services; }
        }

        protected override int ReadTimeout
        {
            get { return AcceptProvider.Stream.ReadTimeout; }
            set { AcceptProvider.Stream.ReadTimeout = value; }
        }

        protected override int WriteTimeout
        {
            get { return AcceptProvider.Stream.WriteTimeout; }
            set { AcceptProvider.Stream.WriteTimeout = value; }
        }

        protected override bool StateChanging(ConnectionState state)
        {
            switch (state)
            {
                case ConnectionState.Disconnected:
                    ConnectionProviderHelper.Disconnect(AcceptProvider);
                    Stop();
                    return true;
                case ConnectionState.Suspended:
                    // Entering Suspended drops any current client but keeps the listener, starting
                    // it if needed.
                    ConnectionProviderHelper.Disconnect(AcceptProvider);
                    return Start();
                case ConnectionState.Connected:
                    // Connecting first requests the Suspended state. If State has not become
                    // Suspended, the connect fails before any wait.
                    State = ConnectionState.Suspended;
                    if (State != ConnectionState.Suspended)
                        return false;

                    ThreadEvents events = ThreadEvents.Current;
                    // Waits with no practical time limit until a client is pending or the thread
                    // is stopping. Pending is checked again because a stop also ends the wait.
                    ThreadIdleHook.Pool(delegate { return events.IsStopping || listener.Pending(); }, int.MaxValue);
                    if(!listener.Pending())
                        return false;
                    try
                    {
                        accept.NewClient(listener.AcceptTcpClient());
                    }
                    catch (SocketException)
                    {
                        return false;
                    }
                    // The accepted client has been handed over. The result of connecting the inner
                    // connection decides whether this connect succeeds.
                    return ConnectionProviderHelper.Connect(AcceptProvider);
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        protected override bool Purge(TransferDirection transferDirection)
        {
            var res = AcceptProvider.Stream.Purge(transferDirection);
            // A failure here and in Transfer falls back to Suspended rather than Disconnected, so
            // the listener keeps running and the next connect can accept a new client.
            if (!res)
                State = ConnectionState.Suspended;
            return res;
        }

        protected override int Transfer(TransferDirection transferDirection, byte[] data, int offset, int count)
        {
            var res = AcceptProvider.Stream.Transfer(transferDirection, data, offset, count);
            if(res<0)
                State = ConnectionState.Suspended;
            return res;
        }

        public override void Dispose()
        {
            ((IDisposable)AcceptProvider).Dispose();
            Stop();
        }

        public override string ToString()
        {
            // Reports localhost with the listening port, while the listener itself is bound to
            // every interface.
            return string.Format("{0}:{1}", TcpClientConnection.DEFAULT_HOSTNAME, Port);
        }
    }
}
