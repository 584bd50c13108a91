// Stand-in for real hardware: this file stands in for the metering devices on a line (the bus
// behind a COM port or a TCP modem). It is no part of the program; it only answers what the
// protocol adapters of 007 send.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obbelix.Helpers;
using Obbelix.Helpers.Hash;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Stubs.DeviceSimulator
{
    /// <summary>
    /// A TCP server on 127.0.0.1 playing the devices of one line: it takes the frames of each
    /// client, hands each to the device at the frame's address and writes back its reply. A frame
    /// for an address no device has gets no answer.
    /// </summary>
    public sealed class DeviceSimulator : IDisposable
    {
        public const int DEFAULT_PORT = 4000;

        /// <summary>Legacy register read: ADDR4 03 REG2(BE) CNT2(BE) CRC2.</summary>
        private const int LEGACY_FRAME_SIZE = 11;
        private const int LEGACY_READ_REGISTERS = 3;

        /// <summary>The plain address search reads parameter 57600 + command at address 0.</summary>
        private const int SEARCH_PARAMETER = 57600;

        private readonly object sync = new object();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly HashSet<uint> found = new HashSet<uint>();
        private TcpListener listener;
        private SimulatedDevice respondent;

        public DeviceSimulator(int port, params SimulatedDevice[] devices)
        {
            Port = port;
            Devices = new List<SimulatedDevice>(devices);
        }

        public List<SimulatedDevice> Devices { get; private set; }

        /// <summary>The port listened on; 0 before Start picks a free one.</summary>
        public int Port { get; private set; }

        public SimulatedDevice this[uint address]
        {
            get { return Devices.First(d => d.Address == address); }
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "DeviceSimulator" }.Start();
        }

        public void Dispose()
        {
            listener?.Stop();
            lock (clients)
            {
                foreach (var client in clients)
                    client.Dispose();
                clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        private void Serve(TcpClient client)
        {
            var buffer = new List<byte>();
            var chunk = new byte[1024];

            try
            {
                var stream = client.GetStream();
                int count;
                while ((count = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.AddRange(chunk.Take(count));

                    for (;;)
                    {
                        bool legacy;
                        var size = TakeFrame(buffer, out legacy);
                        if (size == 0)
                            break;
                        if (size < 0)
                        {
                            // Broken bytes: a real device drops them and waits for the next frame.
                            buffer.Clear();
                            break;
                        }

                        var frame = buffer.Take(size).ToArray();
                        buffer.RemoveRange(0, size);

                        byte[] reply;
                        lock (sync)
                            reply = legacy ? HandleLegacy(frame) : Handle(frame);
                        if (reply != null)
                            stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (System.IO.IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            finally
            {
                lock (clients)
                    clients.Remove(client);
                client.Dispose();
            }
        }

        /// <summary>
        /// Size of the whole frame at the start of the buffer, 0 if more bytes are needed, or -1
        /// for bytes that form no frame.
        /// </summary>
        private static int TakeFrame(List<byte> buffer, out bool legacy)
        {
            legacy = false;

            // A legacy frame has no length byte; it is told apart by its size and checksum.
            if (buffer.Count >= LEGACY_FRAME_SIZE && buffer[PulsarAdapter.FIELD_SIZE_ADDRESS] == LEGACY_READ_REGISTERS
                && Crc16.Pulsar(buffer, LEGACY_FRAME_SIZE) == 0)
            {
                legacy = true;
                return LEGACY_FRAME_SIZE;
            }

            if (buffer.Count < PulsarAdapter.FIELD_SIZE_ADDRESS + PulsarAdapter.FIELD_SIZE_FUNCTION + PulsarAdapter.FIELD_SIZE_LENGTH)
                return 0;

            int length = buffer[PulsarAdapter.FIELD_SIZE_ADDRESS + PulsarAdapter.FIELD_SIZE_FUNCTION];

            if (buffer.Count < LEGACY_FRAME_SIZE && buffer[PulsarAdapter.FIELD_SIZE_ADDRESS] == LEGACY_READ_REGISTERS)
                return 0;
            if (length < PulsarAdapter.FRAME_OVERHEAD)
                return -1;
            if (buffer.Count < length)
                return 0;

            return Crc16.Pulsar(buffer, length) == 0 ? length : -1;
        }

        internal static uint DecodeAddress(IList<byte> raw)
        {
            try
            {
                return new BCD4BE { Data = raw.Take(PulsarAdapter.FIELD_SIZE_ADDRESS).ToArray() }.Value;
            }
            catch (InvalidOperationException)
            {
                // Not BCD: an address above 99999999 goes as plain big-endian.
                return (uint)(raw[0] << 24 | raw[1] << 16 | raw[2] << 8 | raw[3]);
            }
        }

        internal static byte[] EncodeAddress(uint address)
        {
            return new BCD4BE { Value = address }.Data;
        }

        private SimulatedDevice Find(uint address)
        {
            // Address 0 reaches whichever device is on the line.
            return address == 0 ? Devices.FirstOrDefault() : Devices.FirstOrDefault(d => d.Address == address);
        }

        private byte[] Handle(byte[] frame)
        {
            var address = DecodeAddress(frame);
            int function = frame[PulsarAdapter.FIELD_SIZE_ADDRESS];
            var dataOffset = PulsarAdapter.FIELD_SIZE_ADDRESS + PulsarAdapter.FIELD_SIZE_FUNCTION + PulsarAdapter.FIELD_SIZE_LENGTH;
            var data = frame.Skip(dataOffset).Take(frame.Length - PulsarAdapter.FRAME_OVERHEAD).ToArray();
            var id = frame.Skip(frame.Length - PulsarAdapter.FIELD_SIZE_CS - PulsarAdapter.FIELD_SIZE_ID).Take(PulsarAdapter.FIELD_SIZE_ID);

            SimulatedDevice device;
            SimulatedDevice.Reply reply;

            if (address == 0 && function == PulsarAdapter.FunctionCodes.READ_PARAMETER && data.Length == 2
                && BitConverter.ToUInt16(data, 0) - SEARCH_PARAMETER is int command && command >= 0 && command <= 2)
            {
                device = Search((PulsarAdapter.SearchAddressesCommand)command, null);
                if (device == null)
                    return null;
                var answer = new List<byte>(BitConverter.GetBytes(device.Address));
                answer.AddRange(BitConverter.GetBytes(device.EnhancedSearch ? 1u : 0u));
                reply = new SimulatedDevice.Reply(function, answer.ToArray());
            }
            else if (address > BasePulsarAdapter.ADDRESS_MAXIMUM)
            {
                if (function != PulsarAdapter.FunctionCodes.SEARCH_ADDRESSES || data.Length != 5)
                    return null;
                device = Search((PulsarAdapter.SearchAddressesCommand)data[0], BitConverter.ToUInt32(data, 1));
                if (device == null)
                    return null;
                reply = new SimulatedDevice.Reply(function, BitConverter.GetBytes(device.Address));
            }
            else
            {
                device = Find(address);
                if (device == null)
                    return null;
                reply = device.Handle(function, data);
            }

            // A device answers from the address it was asked at, even when the request moved it.
            var result = new List<byte>(EncodeAddress(address != 0 && address <= BasePulsarAdapter.ADDRESS_MAXIMUM ? address : device.Address));
            result.Add((byte)reply.Function);
            result.Add((byte)(reply.Data.Length + PulsarAdapter.FRAME_OVERHEAD));
            result.AddRange(reply.Data);
            result.AddRange(id);
            result.AddRange(BitConverter.GetBytes(Crc16.Pulsar(result, result.Count)));
            return result.ToArray();
        }

        /// <summary>
        /// One step of the address search. Of the devices not yet found, the one with the lowest
        /// address wins the line and answers; Next first marks the last winner found (the plain
        /// search) or the device at the address sent (the enhanced search).
        /// </summary>
        private SimulatedDevice Search(PulsarAdapter.SearchAddressesCommand command, uint? last)
        {
            switch (command)
            {
                case PulsarAdapter.SearchAddressesCommand.Start:
                    found.Clear();
                    break;
                case PulsarAdapter.SearchAddressesCommand.Next:
                    if (last.HasValue)
                        found.Add(last.Value);
                    else if (respondent != null)
                        found.Add(respondent.Address);
                    break;
                case PulsarAdapter.SearchAddressesCommand.Retry:
                    break;
                default:
                    return null;
            }

            respondent = Devices.Where(d => !found.Contains(d.Address)).OrderBy(d => d.Address).FirstOrDefault();
            return respondent;
        }

        private byte[] HandleLegacy(byte[] frame)
        {
            var device = Devices.FirstOrDefault(d => d.Address == DecodeAddress(frame));
            if (device == null)
                return null;

            var register = frame[5] << 8 | frame[6];
            var count = frame[7] << 8 | frame[8];
            var data = new List<byte>();

            for (var i = 0; i < count; i++)
            {
                ushort value;
                // A legacy device has no error reply: an unknown register is left unanswered.
                if (!device.Registers.TryGetValue(register + i, out value))
                    return null;
                data.AddRange(BitConverter.GetBytes(value));
            }

            var result = new List<byte>(frame.Take(PulsarAdapter.FIELD_SIZE_ADDRESS));
            result.Add(LEGACY_READ_REGISTERS);
            result.Add((byte)data.Count);
            result.AddRange(data);
            result.AddRange(BitConverter.GetBytes(Crc16.Pulsar(result, result.Count)));
            return result.ToArray();
        }
    }
}
