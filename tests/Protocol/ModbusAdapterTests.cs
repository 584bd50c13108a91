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
    }
}
