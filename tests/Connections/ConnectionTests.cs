/*
 * Exercises the TCP and serial connection layer. A loopback listener plays a device that reads the
 * fixed three-byte request and answers in timed chunks. The packet service's Transaction is then
 * driven against it with a checkup callback that decides when the reply is complete and whether it
 * is accepted. Most tests build their own device task and connection, dispose the connection, then
 * await the device task so an exception on the device side fails the test. The serial tests cover
 * a settings round trip through the settings cache and a connect to a port that does not exist.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Obbelix.Connections;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Xunit;

namespace Obbelix.Tests.Connections
{
    public class ConnectionTests
    {
        static readonly byte[] Request = { 0x01, 0x02, 0x03 };

        /// <summary>
        /// A device on 127.0.0.1: reads one request and answers with the given chunks, 30 ms apart.
        /// </summary>
        static TcpClientConnection Device(out Task device, params byte[][] answer)
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint below, so
            // concurrent tests never compete for one port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // LongRunning gives the blocking Accept, Read and Sleep calls a thread of their own
            // instead of holding a pool thread.
            device = Task.Factory.StartNew(() =>
            {
                // Disposing listener.Server closes the listening socket once the one client has
                // been served, so only one connection is ever accepted.
                using (listener.Server)
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var request = new byte[Request.Length];
                    // Read may return fewer bytes than asked, so this loops until the whole
                    // request is in; a 0 return means the client closed, and the device then
                    // leaves without answering.
                    for (int got = 0, res = 1; got < request.Length; got += res)
                        if ((res = stream.Read(request, got, request.Length - got)) == 0)
                            return;
                    foreach (var chunk in answer)
                    {
                        // The 30 ms pause before each chunk makes it likely that the client gets
                        // the chunks in separate reads, e.g. {0x10, 0x20} then {0x30, 0xAA}, so
                        // the service must keep reading while the checkup says More.
                        Thread.Sleep(30);
                        stream.Write(chunk, 0, chunk.Length);
                    }
                    // Closing only after this pause leaves the client time to take the last chunk
                    // before the connection drops.
                    Thread.Sleep(300);
                }
            }, TaskCreationOptions.LongRunning);
            var connection = new TcpClientConnection { HostName = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port };
            // Long enough for a busy machine to deliver the answer; a test of silence shortens it.
            connection.Stream.ReadTimeout = 1000;
            // A failed connect fails whichever test called Device before any exchange starts.
            Assert.True(connection.Connect());
            return connection;
        }

        static IConnectionPacketService PacketService(IConnectionProvider connection)
        {
            var service = ConnectionPacketServiceFactory.Create(connection);
            // Held at 1 because the simulated device reads a single request and answers it once.
            service.RepeatCount = 1;
            return service;
        }

        /// <summary>
        /// The reply is complete after four bytes; the last byte says whether it is accepted.
        /// </summary>
        static PacketTransferStatus Checkup(byte[] send, byte[] recv)
        {
            // E.g. {0x10, 0x20} gives More, {0x10, 0x20, 0x30, 0xAA} gives Success, and a fourth
            // byte of 0x55 gives Error.
            if (recv.Length < 4)
                return PacketTransferStatus.More;
            return recv[3] == 0xAA ? PacketTransferStatus.Success : PacketTransferStatus.Error;
        }

        [Fact]
        public async Task PacketExchangeReadsUntilTheCheckupSaysComplete()
        {
            Task device;
            using (var connection = Device(out device, new byte[] { 0x10, 0x20 }, new byte[] { 0x30, 0xAA }))
            {
                // Transaction sends Request, then keeps reading and hands the bytes gathered so
                // far to Checkup; the expected Data is both chunks joined.
                var response = PacketService(connection).Transaction(Request, Checkup);
                Assert.Equal(new byte[] { 0x10, 0x20, 0x30, 0xAA }, response.Data);
            }
            await device;
        }

        /// <summary>
        /// answered is the number of bytes the device sends. 0 means silence and ends in
        /// ReadTimeout; 2 is a reply Checkup never completes; 4 is a full reply whose 0x55 Checkup
        /// rejects.
        /// </summary>
        [Theory]
        [InlineData(0, PacketTransferError.ReadTimeout)]
        [InlineData(2, PacketTransferError.BadResponse)]
        [InlineData(4, PacketTransferError.BadResponse)]
        public async Task AnIncompleteOrRejectedAnswerFails(int answered, PacketTransferError error)
        {
            var answer = new byte[] { 0x10, 0x20, 0x30, 0x55 };
            Task device;
            // An empty chunk array sends nothing at all; otherwise the first answered bytes go out
            // as one chunk.
            using (var connection = Device(out device, answered == 0 ? new byte[0][] : new[] { answer.AsSpan(0, answered).ToArray() }))
            {
                if (answered == 0)
                    connection.Stream.ReadTimeout = 150;
                var response = PacketService(connection).Transaction(Request, Checkup);
                // A failed exchange carries no data, only its error.
                Assert.Null(response.Data);
                Assert.Equal(error, response.Error);
            }
            await device;
        }

        [Fact]
        public void ADisconnectedLinkGivesNotConnected()
        {
            Task device;
            using (var connection = Device(out device))
            {
                // The link is closed before the exchange, so Transaction must report NotConnected.
                connection.Disconnect();
                var response = PacketService(connection).Transaction(Request, Checkup);
                Assert.Null(response.Data);
                Assert.Equal(PacketTransferError.NotConnected, response.Error);
            }
        }

        [Fact]
        public void SettingsSavedToTheCacheComeBackOnLoad()
        {
            using (var serial = new SerialPortConnection())
            {
                // AppendService registers the packet service on the connection, so both GetService
                // and the settings cache reach it.
                IConnectionProvider provider = serial.AppendService(ConnectionPacketServiceFactory.Create(serial));
                // The text is read as baud rate, data bits, parity and stop bits, as the assertion
                // reads back: 19200, 7, Even, Two.
                serial.FromStandartText("19200 7E2");
                provider.Stream.ReadTimeout = 700;
                provider.GetService<IConnectionPacketService>().RepeatCount = 5;
                var cache = provider.SaveSettingsToCache();

                serial.FromStandartText("9600 8N1");
                provider.Stream.ReadTimeout = 100;
                provider.GetService<IConnectionPacketService>().RepeatCount = 1;
                // Every value changed after saving must return to its saved value. The cache
                // therefore covers the port framing, the stream's ReadTimeout and the appended
                // service's RepeatCount.
                provider.LoadSettingsFromCache(cache);

                Assert.Equal(new object[] { 19200, 7, Obbelix.Connections.IO.TinySerialPort.ParityType.Even, Obbelix.Connections.IO.TinySerialPort.StopBitsType.Two, 700, 5 },
                    new object[] { serial.Baudrate, serial.DataBits, serial.Parity, serial.StopBits, provider.Stream.ReadTimeout, provider.GetService<IConnectionPacketService>().RepeatCount });
            }
        }

        [Fact]
        public void AMissingSerialPortFailsToConnect()
        {
            using (var serial = new SerialPortConnection { PortName = "COM_MISSING_42" })
            {
                // Connect reports failure by returning false and leaves the state Disconnected; it
                // does not throw.
                Assert.False(serial.Connect());
                Assert.Equal(ConnectionState.Disconnected, serial.State);
            }
        }
    }
}
