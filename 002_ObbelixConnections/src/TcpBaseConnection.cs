/*
 * Base for TCP connections. A derived class supplies a connected TcpClient through AllocateClient,
 * and this class tunes it, keeps its NetworkStream and runs reads and writes through IoPool. Every
 * stream operation goes through CatchIoExceptions, which turns failures and a dropped client into
 * Disconnected and reports whether the connection is still up. FinalizeClient releases the stream
 * and client on disconnect, on reconnect and on dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Obbelix.Connections.Model;
using Obbelix.Helpers.Threads;

namespace Obbelix.Connections
{
    public abstract class TcpBaseConnection : IoBaseConnection
    {
        NetworkStream stream;
        TcpClient client;

        protected abstract TcpClient AllocateClient();

        #region private fn

        /// <summary>
        /// Errors while disposing or closing are swallowed. Tearing down an existing client
        /// therefore ends with both fields null, so a later connect starts fresh.
        /// </summary>
        void FinalizeClient()
        {
            if (client == null)
                return;
            if (stream != null)
            {
                try
                {
                    stream.Dispose();
                }
                catch { }
                stream = null;
            }
            try
            {
                client.Close();
            }
            catch { }
            client = null;
        }

        /// <summary>
        /// Returns false without running proc when there is no stream. Any exception other than
        /// IOException moves the connection to Disconnected, and so does a client that is null or
        /// no longer connected. The result is the connection state after these checks.
        /// </summary>
        bool CatchIoExceptions(Action proc)
        {
            if (stream == null) return false;
            try
            {
                proc();
            }
            catch (IOException)
            {
                //io exception маловероятно означает полное разрушение соединения
                //обычно это лишь логический перерыв
                //вроде бы. посему, в этом случае, мы не падаем в дисконнект
            }
            catch
            {
                State = ConnectionState.Disconnected;
            }
            if (client == null || !client.Connected)
                State = ConnectionState.Disconnected;
            return ConnectionProviderHelper.Connected(this);
        }

        #endregion

        protected sealed override bool StateChanging(ConnectionState state)
        {
            switch (state)
            {
                case ConnectionState.Disconnected:
                    FinalizeClient();
                    return true;
                case ConnectionState.Suspended:
                    return false;
                case ConnectionState.Connected:
                    try
                    {
                        // Any previous client is released first. The 10 ms send and receive
                        // timeouts keep a blocked stream call short. Disabled linger lets Close
                        // return without waiting. NoDelay turns off Nagle so small writes go out
                        // at once.
                        FinalizeClient();
                        client = AllocateClient();
                        client.SendBufferSize = 1024;
                        client.ReceiveBufferSize = 1024;
                        client.SendTimeout = IO_INTERNAL_TIMEOUT;
                        client.ReceiveTimeout = IO_INTERNAL_TIMEOUT;
                        client.LingerState = new LingerOption(false, 0);
                        client.Client.NoDelay = true;
                        stream = client.GetStream();
                    }
                    catch (InvalidOperationException)
                    {
                        // Failures of these two exception types release the partial client and
                        // report the connect as refused. Other exception types propagate to the
                        // caller.
                        FinalizeClient();
                        return false;
                    }
                    catch (SocketException)
                    {
                        FinalizeClient();
                        return false;
                    }
                    return true;
                default:
                    throw new NotImplementedException();
            }
        }

        static readonly IEnumerable<IConnectionService> services = 
            new IConnectionService[0];

        protected sealed override IEnumerable<IConnectionService> Services
        {
            get { return services; }
        }

        protected sealed override int Transfer(TransferDirection transferDirection, byte[] data, int offset, int count)
        {
            Func<int> io;
            switch (transferDirection)
            {
                case TransferDirection.Read:
                    // A read calls Stream.Read only when data is waiting, so an idle socket yields
                    // 0 and IoPool polls again until ReadTimeout. A write reports the full count
                    // once Write returns.
                    io = delegate { return stream.DataAvailable ? stream.Read(data, offset, count) : 0; };
                    break;
                case TransferDirection.Write:
                    io = delegate { stream.Write(data, offset, count); return count; };
                    break;
                default:
                    throw new ArgumentOutOfRangeException("transferDirection");
            }
            // If CatchIoExceptions reports the connection down, the attempt returns -1, so IoPool
            // stops. A swallowed IOException leaves result at 0, so IoPool simply retries.
            return IoPool(transferDirection, delegate
            {
                int result = 0;
                if (!CatchIoExceptions(delegate { 
                    result = io();
                }))
                    return -1;
                return result;
            });
        }

        protected sealed override bool Purge(TransferDirection transferDirection)
        {
            return CatchIoExceptions(delegate
            {
                switch (transferDirection)
                {
                    case TransferDirection.Read:
                        // Purging reads drains every byte already available. Purging writes
                        // flushes the stream.
                        while (stream.DataAvailable)
                            stream.ReadByte();
                        break;
                    case TransferDirection.Write:
                        stream.Flush();
                        break;
                }
            });
        }

        public sealed override void Dispose()
        {
            FinalizeClient();
        }
    }
}
