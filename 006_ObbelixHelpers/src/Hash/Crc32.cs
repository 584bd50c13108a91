/*
 * Computes bitwise CRCs over a byte range of a list. CommonLSB runs a reflected register that
 * shifts right, and CommonMSB a register that shifts left. Pulsar fixes CommonLSB to the reflected
 * CRC-32 polynomial with an all-ones start.
 */
using System;
using System.Collections.Generic;

namespace Obbelix.Helpers.Hash {
    public static class Crc32 {
        /// <summary>
        /// 	<code><![CDATA[
        ///         foreach(var b in data) {
        ///             init ^= b;
        ///             for (int j = 0; j < 8; j++) {
        ///                 if ((init & 1) > 0) {
        ///                     init = (init >> 1) ^ polynom;
        ///                 } else {
        ///                     init = init >> 1;
        ///                 }
        ///             }
        ///         }
        ///      ]]></code>
        /// </summary>
        public static uint CommonLSB(uint init, uint polynom, IList<byte> data, int size, int offset = 0) {
            // A size of zero skips the loop and returns init unchanged.
            if (size < 0) {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            if (polynom == 0) {
                throw new ArgumentOutOfRangeException(nameof(polynom));
            }

            // Post-decrement runs the body exactly size times, reading data[offset] through
            // data[offset + size - 1].
            while (size-- > 0) {
                init ^= data[offset];
                for (int j = 0; j < 8; j++) {
                    init = (init & 0x01) > 0 ? (init >> 1) ^ polynom : (init >> 1);
                }

                offset++;
            }

            return init;
        }

        public static uint CommonMSB(uint init, uint polynom, IList<byte> data, int size, int offset = 0) {
            if (size < 0) {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            if (polynom == 0) {
                throw new ArgumentOutOfRangeException(nameof(polynom));
            }

            while (size-- > 0) {
                // The byte enters bits 8 to 15 and bit 15 is tested, so the polynomial acts on a
                // 16-bit register.
                init ^= (uint)(data[offset] << 8);
                for (int j = 0; j < 8; j++) {
                    init = (init & 0x8000) > 0 ? (init << 1) ^ polynom : (init << 1);
                }

                offset++;
            }

            return init;
        }

        /// <summary>
        /// No final inversion is applied, so the usual CRC-32 value is the bitwise complement of
        /// this result.
        /// </summary>
        public static uint Pulsar(IList<byte> data, int size, int offset = 0) =>
            CommonLSB(0xFFFFFFFF, 0xEDB88320, data, size, offset);
    }
}
