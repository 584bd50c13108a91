/*
 * Runs PulsarAdapter over a real TCP connection and packet service against a simulator holding two
 * devices, one of them Legacy. The tests cover parameter, clock, currents and archive exchanges,
 * device search, the error reply and the timeout. Each test gets a fresh simulator and connection,
 * disposed afterwards. One test swaps in a bare listener that alters one reply byte, to show that
 * only an intact, matching reply is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Obbelix.Connections;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Obbelix.Helpers;
using Obbelix.Helpers.Hash;
using Obbelix.Protocols.Adapters;
using Obbelix.Protocols.Adapters.Generic.Pulsar;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;

namespace Obbelix.Tests.Protocol
{
    /// <summary>
    /// Runs alone: its exchanges wait on timeouts, and the timing of the other line tests suffers
    /// when they share the machine with them.
    /// </summary>
    [CollectionDefinition(nameof(ProtocolLine), DisableParallelization = true)]
    public sealed class ProtocolLine
    {
    }

    /// <summary>
    /// The real TCP connection, packet service and PulsarAdapter against the simulated devices.
    /// </summary>
    [Collection(nameof(ProtocolLine))]
    public sealed class PulsarAdapterTests : IDisposable
    {
        const uint Address = 12345678;
        const uint Other = 20000001;

        /// <summary>
        /// Kept as a field so tests can set its currents and archive before an exchange.
        /// </summary>
        readonly SimulatedDevice device = new SimulatedDevice(Address, 312);
        readonly DeviceSimulator simulator;
        readonly TcpClientConnection connection;
        readonly PulsarAdapter adapter;

        public PulsarAdapterTests()
        {
            simulator = new DeviceSimulator(0, device, new SimulatedDevice(Other, 312, null, DeviceKind.Legacy));
            simulator.Start();
            connection = new TcpClientConnection { HostName = "127.0.0.1", Port = simulator.Port };
            // Bounds how long an unanswered request waits, which the absent-address test needs to
            // end as ReadTimeout.
            connection.Stream.ReadTimeout = 300;
            Assert.True(connection.Connect());
            var service = ConnectionPacketServiceFactory.Create(connection);
            service.RepeatCount = 1;
            adapter = new PulsarAdapter { Connection = connection.AppendService(service), Address = Address };
        }

        public void Dispose()
        {
            connection.Dispose();
            simulator.Dispose();
        }

        T Exchange<T>(PacketAdapter.BaseOutgoingPacket request) where T : PacketAdapter.BaseIncomingPacket
        {
            // Fails unless the reply has exactly type T, so an error or timeout packet cannot pass
            // as data.
            return Assert.IsType<T>(adapter.Transaction(request));
        }

        [Fact]
        public void WrittenParameterIsReadBack()
        {
            Assert.Equal(0, Exchange<PulsarAdapter.WriteParameterIncomingPacket>(new PulsarAdapter.WriteParameterOutgoingPacket(300, BitConverter.GetBytes(0xDEADBEEFu))).Result);

            var data = Exchange<PulsarAdapter.ReadParameterIncomingPacket>(new PulsarAdapter.ReadParameterOutgoingPacket(300)).Data;
            // The read returns eight bytes: the four written, then four zero bytes.
            Assert.Equal(new byte[] { 0xEF, 0xBE, 0xAD, 0xDE, 0, 0, 0, 0 }, data);
        }

        [Fact]
        public void WrittenDateTimeIsReadBack()
        {
            var time = new DateTime(2024, 2, 29, 13, 45, 10);
            Assert.True(Exchange<PulsarAdapter.WriteDateTimeIncomingPacket>(new PulsarAdapter.WriteDateTimeOutgoingPacket(time)).Success);

            var read = Exchange<PulsarAdapter.ReadDateTimeIncomingPacket>(new PulsarAdapter.ReadDateTimeOutgoingPacket()).DateTime;
            // The simulated clock keeps running, so up to two seconds past the written time is
            // accepted.
            Assert.InRange(read, time, time.AddSeconds(2));
        }

        [Fact]
        public void CurrentsComeInAscendingChannelOrder()
        {
            device.Currents[0] = BitConverter.GetBytes(1.5f);
            device.Currents[3] = BitConverter.GetBytes(7u);
            device.Currents[5] = BitConverter.GetBytes(9u);

            // The mask selects channels 3 and 0. The data holds channel 0's float bytes, then
            // channel 3's value, and lacks channel 5, which was set but not requested.
            var data = Exchange<PulsarAdapter.ReadCurrentsIncomingPacket>(new PulsarAdapter.ReadCurrentsOutgoingPacket(Bitmask.MakeSingle64(3) | Bitmask.MakeSingle64(0))).Data;
            Assert.Equal(new List<byte>(BitConverter.GetBytes(1.5f)) { 7, 0, 0, 0 }, data);
        }

        [Fact]
        public void ArchiveReadGivesTheRecordsFromTheFirstPeriod()
        {
            var archive = device.Archive(1, ArchiveType.Hour);
            archive[new DateTime(2024, 3, 1, 10, 0, 0)] = new byte[] { 1, 2, 3, 4 };
            archive[new DateTime(2024, 3, 1, 12, 0, 0)] = new byte[] { 5, 6, 7, 8 };

            // A request from 9:30 to 12:00 starts at the 10:00 record and holds three hourly
            // slots, with the empty 11:00 slot as four 0xFF bytes.
            var reply = Exchange<PulsarAdapter.ReadArchiveIncomingPacket>(new PulsarAdapter.ReadArchiveOutgoingPacket(1, ArchiveType.Hour, new DateTime(2024, 3, 1, 9, 30, 0), new DateTime(2024, 3, 1, 12, 0, 0)));

            Assert.Equal(1, reply.ChannelIndex);
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0), reply.StartDateTime);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF, 0xFF, 0xFF, 0xFF, 5, 6, 7, 8 }, reply.Values);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SearchFindsEveryDeviceOnTheLine(bool enhanced)
        {
            foreach (var d in simulator.Devices)
                d.EnhancedSearch = enhanced;

            Assert.Equal(new[] { Address, Other }, adapter.SearchDevices());
            // Search leaves the adapter's target address unchanged.
            Assert.Equal(Address, adapter.Address);
        }

        [Fact]
        public void UnknownParameterGetsTheErrorReply()
        {
            adapter.Address = Other;
            Assert.Equal(4, Exchange<PulsarAdapter.ErrorIncomingPacket>(new PulsarAdapter.ReadParameterOutgoingPacket(4321)).Code);
        }

        [Fact]
        public void AbsentAddressTimesOut()
        {
            // No simulated device has this address, so nothing answers before the read timeout.
            adapter.Address = 87654321;
            Assert.Equal(PacketTransferError.ReadTimeout, Exchange<PacketAdapter.NetworkErrorPacket>(new PulsarAdapter.ReadDateTimeOutgoingPacket()).Error);
        }

        /// <summary>
        /// A device that answers the clock read with one byte of its reply changed (before the
        /// checksum is made, unless the change is in the checksum).
        /// </summary>
        [Theory]
        [InlineData(-1, false, true)]
        [InlineData(0, false, false)]
        [InlineData(4, false, false)]
        [InlineData(12, false, false)]
        [InlineData(14, true, false)]
        public async Task OnlyTheReplyToTheRequestIsTaken(int changed, bool afterChecksum, bool taken)
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
            // the connection.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var line = Task.Factory.StartNew(() =>
            {
                using (listener.Server)
                using (var client = listener.AcceptTcpClient())
                {
                    var request = new byte[10];
                    client.GetStream().ReadExactly(request, 0, request.Length);
                    // The reply copies the first five request bytes, then a fixed 7-byte body,
                    // then request bytes 6 and 7. That makes 14 bytes, with the checksum at 14 and
                    // 15.
                    var reply = request.Take(5).Concat(new byte[] { 16, 24, 3, 1, 10, 0, 0 }).Concat(request.Skip(6).Take(2)).ToList();
                    // Index -1 leaves the reply intact. Indices 0 and 4 hit copied leading bytes
                    // and 12 a copied request byte, all before the checksum is made.
                    if (changed >= 0 && !afterChecksum)
                        reply[changed] ^= 1;
                    reply.AddRange(BitConverter.GetBytes(Crc16.Pulsar(reply, reply.Count)));
                    if (afterChecksum)
                        reply[changed] ^= 1;
                    client.GetStream().Write(reply.ToArray(), 0, reply.Count);
                    // Blocks until the adapter side closes, keeping the connection open while the
                    // reply is read.
                    client.GetStream().ReadByte();
                }
            }, TaskCreationOptions.LongRunning);

            using (var raw = new TcpClientConnection { HostName = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port })
            {
                raw.Stream.ReadTimeout = 1000;
                Assert.True(raw.Connect());
                var service = ConnectionPacketServiceFactory.Create(raw);
                service.RepeatCount = 1;
                adapter.Connection = raw.AppendService(service);

                var reply = adapter.Transaction(new PulsarAdapter.ReadDateTimeOutgoingPacket());
                if (taken)
                    Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0), Assert.IsType<PulsarAdapter.ReadDateTimeIncomingPacket>(reply).DateTime);
                else
                    Assert.Equal(PacketTransferError.BadResponse, Assert.IsType<PacketAdapter.NetworkErrorPacket>(reply).Error);
            }
            // Awaited after the using block closed the client, which ends the pending ReadByte.
            await line;
        }

        [Theory]
        [InlineData(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF })]
        [InlineData(new byte[] { 24, 13, 1, 0, 0, 0 })]
        [InlineData(new byte[] { 23, 2, 29, 0, 0, 0 })]
        [InlineData(new byte[] { 24, 2, 29, 24, 0, 0 })]
        [InlineData(new byte[] { 24, 2, 29, 0, 0 })]
        public void BadDateTimeDecodesAsNone(byte[] raw)
        {
            // Every row is a bad clock value and the last is one byte short; each decodes to null
            // instead of throwing.
            Assert.Null(PulsarAdapter.DecodeDateTimeSafe(raw, 0));
        }
    }
}
