/*
 * Converts between integer bit masks, bool arrays, binary text and name lists, with bit 0 always
 * the least significant bit. The sized public methods check the bit count against their width,
 * delegate to the private 64-bit Make, MakeSingle and Parse, and narrow the ulong result with a
 * cast. ToString and FromString convert to and from binary text, and the Friendly methods map set
 * bits to names supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obbelix.Helpers
{
    public static class Bitmask
    {
        /// <summary>
        /// The cast keeps only the low bits, so MakeSingle8(8) returns 0.
        /// </summary>
        public static byte MakeSingle8(int index)
        {
            return (byte)MakeSingle(index);
        }
        public static ushort MakeSingle16(int index)
        {
            return (ushort)MakeSingle(index);
        }
        public static uint MakeSingle32(int index)
        {
            return (uint)MakeSingle(index);
        }
        public static ulong MakeSingle64(int index)
        {
            return MakeSingle(index);
        }
        /// <summary>
        /// bits[0] becomes bit 0, so Make8(true, false, true) gives 0b101 = 5. The length check
        /// keeps the cast to byte from dropping set bits.
        /// </summary>
        public static byte Make8(params bool[] bits)
        {
            if (bits.Length > 8)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return (byte)Make(bits);
        }
        /// <summary>
        /// Reads count entries starting at bits[offset]; Make rejects a negative count or offset.
        /// </summary>
        public static byte Make8(IList<bool> bits, int count, int offset = 0)
        {
            if (count > 8)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            return (byte)Make(bits, count, offset);
        }
        public static ushort Make16(params bool[] bits)
        {
            if (bits.Length > 16)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return (ushort)Make(bits);
        }
        public static ushort Make16(IList<bool> bits, int count, int offset = 0)
        {
            if (count > 16)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            return (ushort)Make(bits, count, offset);
        }
        public static uint Make32(params bool[] bits)
        {
            if (bits.Length > 32)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return (uint)Make(bits);
        }
        public static uint Make32(IList<bool> bits, int count, int offset = 0)
        {
            if (count > 32)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            return (uint)Make(bits, count, offset);
        }
        public static ulong Make64(params bool[] bits)
        {
            if (bits.Length > 64)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return Make(bits);
        }
        public static ulong Make64(IList<bool> bits, int count, int offset = 0)
        {
            if (count > 64)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            return Make(bits, count, offset);
        }
        /// <summary>
        /// Any non-zero entry counts as a set bit, so Make8(1, 0, 2) gives 5.
        /// </summary>
        public static byte Make8(params int[] bits)
        {
            if (bits.Length > 8)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return (byte)Make(bits);
        }
        public static ushort Make16(params int[] bits)
        {
            if (bits.Length > 16)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return (ushort)Make(bits);
        }
        public static uint Make32(params int[] bits)
        {
            if (bits.Length > 32)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return (uint)Make(bits);
        }
        public static ulong Make64(params int[] bits)
        {
            if (bits.Length > 64)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return Make(bits);
        }
        /// <summary>
        /// The result has one entry per bit of the width, with index 0 holding the lowest bit.
        /// </summary>
        public static bool[] Parse8(byte mask)
        {
            return Parse(mask, 8);
        }
        public static bool[] Parse16(ushort mask)
        {
            return Parse(mask, 16);
        }
        public static bool[] Parse32(uint mask)
        {
            return Parse(mask, 32);
        }
        public static bool[] Parse64(ulong mask)
        {
            return Parse(mask, 64);
        }
        /// <summary>
        /// Reads from the right end, so the last character is bit 0. Only '0' and '1' advance the
        /// bit index; any other character, such as the spaces ToString inserts, is skipped. "1
        /// 0010" gives 0b10010 = 18. Reading stops once 64 digits are consumed, and null is read as
        /// empty, giving 0.
        /// </summary>
        public static ulong FromString(string text)
        {
            int index = 0;
            ulong result = 0;
            text = text ?? string.Empty;
            for (int i = text.Length - 1; i >= 0; i--)
            {
                switch (text[i])
                {
                    case '0':
                        index++;
                        break;
                    case '1':
                        result |= MakeSingle64(index++);
                        break;
                }
                if (index > 63)
                {
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Writes ranks digits, most significant first, and ignores any higher bits of value. With
        /// breaks &gt; 0, a space goes before every group of breaks digits counted from the right,
        /// and a leading space is dropped: ToString(5, 8, 4) gives "0000 0101".
        /// </summary>
        public static string ToString(ulong value, int ranks = 32, int breaks = 0)
        {
            if (ranks <= 0 || ranks > 64)
            {
                throw new ArgumentOutOfRangeException("ranks");
            }
            if (breaks < 0 || breaks > 63)
            {
                throw new ArgumentOutOfRangeException("breaks");
            }
            int counter = 0;
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < ranks; i++)
            {
                char rank = '0';
                if ((value & 1) > 0)
                {
                    rank = '1';
                }
                result.Insert(0, rank);
                value >>= 1;
                if (breaks > 0)
                {
                    if (++counter >= breaks)
                    {
                        counter = 0;
                        result.Insert(0, ' ');
                    }
                }
            }
            if (result[0] == ' ')
            {
                result.Remove(0, 1);
            }
            return result.ToString();
        }
        /// <summary>
        /// Joins the names of set bits with ", " in bit order, naming only the first
        /// min(names.Length, width) bits; if none of those bits is set it returns "OK". Mask 0b101
        /// with names "A", "B", "C" gives "A, C".
        /// </summary>
        public static string ToStringFriendly(ulong data, int width, params string[] names)
        {
            StringBuilder text = new StringBuilder();
            bool[] parse = Parse(data, width);
            int length = Math.Min(names.Length, width);
            for (int i = 0; i < length; i++)
            {
                if (parse[i])
                {
                    text.AppendFormat("{0}, ", names[i]);
                }
            }
            if (text.Length > 0)
            {
                // Removes the trailing ", " left by the last append.
                text.Remove(text.Length - 2, 2);
            }
            else
            {
                text.Append("OK");
            }
            return text.ToString();
        }
        /// <summary>
        /// Uses the same selection as ToStringFriendly but returns a list, which is empty rather
        /// than "OK" when no named bit is set.
        /// </summary>
        public static List<string> ToStringListFriendly(ulong data, int width, params string[] names)
        {
            List<string> text = new List<string>();
            bool[] parse = Parse(data, width);
            int length = Math.Min(names.Length, width);
            for (int i = 0; i < length; i++)
            {
                if (parse[i])
                {
                    text.Add(names[i]);
                }
            }
            return text;
        }
        /// <summary>
        /// C# masks a ulong shift count to its low 6 bits, so index 64 yields 1 and index -1 yields
        /// bit 63.
        /// </summary>
        private static ulong MakeSingle(int index)
        {
            return 1ul << index;
        }
        /// <summary>
        /// Walks count entries and ORs in a single moving bit for each true one, so entry i +
        /// offset sets bit i.
        /// </summary>
        private static ulong Make(IList<bool> bits, int count, int offset = 0)
        {
            if (count < 0 || count > 64)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }
            ulong bit = 1;
            ulong value = 0;
            for (int i = 0; i < count; i++)
            {
                if (bits[i + offset])
                {
                    value |= bit;
                }
                bit <<= 1;
            }
            return value;
        }
        private static ulong Make(params bool[] bits)
        {
            return Make(bits, bits.Length);
        }
        /// <summary>
        /// Maps each entry to non-zero or zero and reuses the bool path.
        /// </summary>
        private static ulong Make(params int[] bits)
        {
            return Make(bits.Select(b => b != 0).ToArray());
        }
        /// <summary>
        /// Shifts data right once per entry, so a width above 64 leaves the extra entries false.
        /// </summary>
        private static bool[] Parse(ulong data, int width)
        {
            bool[] parse = new bool[width];
            for (int i = 0; i < width; i++)
            {
                parse[i] = (data & 1) != 0;
                data >>= 1;
            }
            return parse;
        }
    }
}
