using System.Collections.Generic;
using System.Linq;
using Obbelix.Protocols.Adapters.Generic;
using Xunit;

namespace Obbelix.Tests.Protocol
{
    public class ModbusAdapterTests
    {
        [Theory]
        [InlineData(true, 0xFF)]
        [InlineData(false, 0x00)]
        public void SingleCoilWriteSendsTheStandardStateAndReadsItsEcho(bool state, byte high)
        {
            var request = new ModbusAdapter.WriteSingleCoilStatusOutgoingPacket(5, state);
            var frame = new List<byte> { 1, 5 };
            request.Encode(frame);
            // Address, then the state, both high byte first.
            Assert.Equal(new byte[] { 0x00, 0x05, high, 0x00 }, frame.Skip(frame.Count - 4));

            // The device echoes the request.
            var echo = new ModbusAdapter.WriteSingleCoilStatusIncomingPacket();
            Assert.True(echo.Decode(request, frame.ToArray(), 2) > 0);
            Assert.Equal(state, echo.State);
        }

        [Fact]
        public void RegistersGoHighByteFirstBothWays()
        {
            // A holding register read: byte count 4, then 0x1234 and 0x0001.
            var read = new ModbusAdapter.ReadHoldingRegistersIncomingPacket();
            Assert.True(read.Decode(new ModbusAdapter.ReadHoldingRegistersOutgoingPacket(0, 2), new byte[] { 1, 3, 4, 0x12, 0x34, 0x00, 0x01 }, 2) > 0);
            Assert.Equal(new ushort[] { 0x1234, 0x0001 }, read.Registers);

            // A single register write and its echo.
            var single = new ModbusAdapter.WriteSingleHoldingRegisterOutgoingPacket(5, 0x1234);
            var frame = new List<byte> { 1, 6 };
            single.Encode(frame);
            var echo = new ModbusAdapter.WriteSingleHoldingRegisterIncomingPacket();
            Assert.True(echo.Decode(single, frame.ToArray(), 2) > 0);
            Assert.Equal(0x1234, echo.Value);

            // A multiple register write: address 5, count 1, byte count 2, then the value.
            frame = new List<byte> { 1, 0x10 };
            new ModbusAdapter.WriteMultipleHoldingRegistersOutgoingPacket(5, 0x1234).Encode(frame);
            Assert.Equal(new byte[] { 0x00, 0x05, 0x00, 0x01, 0x02, 0x12, 0x34 }, frame.Skip(2));
        }
    }
}
