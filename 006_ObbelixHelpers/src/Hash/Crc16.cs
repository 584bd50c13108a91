using System.Collections.Generic;

namespace Obbelix.Helpers.Hash {
    public static class Crc16 {
        /// <summary>
        /// CRC-16/MODBUS: reflected polynomial 0xA001 with an all-ones start, no final XOR.
        /// </summary>
        public static ushort Modbus(IList<byte> data, int size, int offset = 0) =>
            (ushort)Crc32.CommonLSB(0xFFFF, 0xA001, data, size, offset);

        /// <summary>
        /// Same as Modbus. Appended low byte first, it makes the CRC over the whole packet 0.
        /// </summary>
        public static ushort Pulsar(IList<byte> data, int size, int offset = 0) =>
            Modbus(data, size, offset);
    }
}
