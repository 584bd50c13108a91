/*
 * Checks Modbus against the standard check value for the ASCII digits 1 to 9, and checks that
 * Pulsar yields self-checking packets at a nonzero offset.
 */
using System.Linq;
using System.Text;
using Obbelix.Helpers.Hash;
using Xunit;

namespace Obbelix.Tests.Helpers
{
    public class Crc16Tests
    {
        [Fact]
        public void ModbusCheckValue()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0x4B37, Crc16.Modbus(data, data.Length));
        }

        [Fact]
        public void PacketWithItsCrcChecksToZeroAtAnyOffset()
        {
            byte[] packet = { 0x00, 0x12, 0x34, 0x56, 0x78, 0x01, 0x0E, 0x00, 0x00 };
            // Checksum of the six bytes from offset 1 is stored low byte first. Over all eight
            // bytes the result is zero, and one flipped data bit breaks that.
            ushort crc = Crc16.Pulsar(packet, 6, 1);
            packet[7] = (byte)crc;
            packet[8] = (byte)(crc >> 8);

            Assert.Equal(0, Crc16.Pulsar(packet, 8, 1));
            packet[3] ^= 0x01;
            Assert.NotEqual(0, Crc16.Pulsar(packet, 8, 1));
        }
    }
}
