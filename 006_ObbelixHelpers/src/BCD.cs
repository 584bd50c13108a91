/*
 * Packed BCD numbers of 1 to 8 bytes, with two decimal digits per byte and the high digit in the
 * high nibble. BCD holds the raw bytes and their order and converts them to and from a ulong
 * through InternalValue. BCD<T> exposes that value as T through DataHelper.ChangeType. The sealed
 * classes fix the size and byte order: LE puts the lowest digit pair in data[0], and BE puts it in
 * the last byte.
 */
using System;
using System.Linq;

namespace Obbelix.Helpers
{
    public abstract class BCD
    {
        /// <summary>
        /// The getter hands out a copy. The setter needs exactly Capacity bytes, with each nibble
        /// in 0..9, before copying them in; a wrong length throws ArgumentOutOfRangeException, and
        /// a byte such as 0x1A throws InvalidOperationException.
        /// </summary>
        public byte[] Data
        {
            get => data.ToArray();
            set
            {
                if (value == null || value.Length != Capacity)
                {
                    throw new ArgumentOutOfRangeException("value is null or wrong size");
                }
                foreach (byte number in value)
                {
                    if (number >> 4 > 9 || (number & 15) > 9)
                    {
                        throw new InvalidOperationException("invalid bcd data");
                    }
                }
                Array.Copy(value, data, Capacity);
            }
        }
        public int Capacity => data.Length;
        protected ulong InternalValue
        {
            // Reads from the most significant byte down, multiplying by 100 per byte:
            // little-endian [0x34, 0x12] gives 12 and then 1234.
            get
            {
                ulong value = 0;
                if (littleEndian)
                {
                    for (int i = Capacity - 1; i >= 0; i--)
                    {
                        value *= 100;
                        value += HexToBcd(data[i]);
                    }
                    return value;
                }
                for (int j = 0; j < Capacity; j++)
                {
                    value *= 100;
                    value += HexToBcd(data[j]);
                }
                return value;
            }
            // Clears every byte, then writes value % 100 into one byte at a time, starting at the
            // low end, until value reaches 0. 1234 in two bytes gives [0x34, 0x12] little-endian
            // and [0x12, 0x34] big-endian, and zero leaves every byte zero. A value needing more
            // than Capacity bytes throws after data has been cleared and partly filled.
            set
            {
                int i;
                for (i = 0; i < Capacity; i++)
                {
                    data[i] = 0;
                }
                i = 0;
                while (value > 0)
                {
                    if (i >= Capacity)
                    {
                        throw new ArgumentOutOfRangeException("bcd data overflow");
                    }
                    data[littleEndian ? i : Capacity - i - 1] = BcdToHex((byte)(value % 100));
                    value /= 100;
                    i++;
                }
            }
        }

        private readonly byte[] data;
        private readonly bool littleEndian;

        /// <summary>
        /// Packs a number in 0..99 into one byte, e.g. 42 into 0x42.
        /// </summary>
        private static byte BcdToHex(byte data)
        {
            return (byte)(data % 10 + ((data / 10) << 4));
        }
        /// <summary>
        /// Unpacks one byte into a number in 0..99, e.g. 0x42 into 42.
        /// </summary>
        private static byte HexToBcd(byte data)
        {
            return (byte)((data & 0xF) + (10 * (data >> 4)));
        }

        public override string ToString()
        {
            return InternalValue.ToString();
        }

        /// <summary>
        /// A capacity of 1..8 bytes allows at most 16 digits, which keeps the value within ulong.
        /// </summary>
        protected BCD(int capacity, bool littleEndian = true)
        {
            if (capacity <= 0 || capacity > 8)
            {
                throw new ArgumentOutOfRangeException("wrong bcd capacity");
            }
            data = new byte[capacity];
            this.littleEndian = littleEndian;
        }
    }

    public class BCD<T> : BCD
        where T : struct
    {
        public BCD(int capacity, bool littleEndian = true)
            : base(capacity, littleEndian)
        {
        }

        public T Value
        {
            get => DataHelper.ChangeType<T>(InternalValue);
            set => InternalValue = DataHelper.ChangeType<ulong>(value);
        }
    }

    /// <summary>
    /// Each T holds its class's largest value: 99, 9999, 99999999 and 10^16 - 1 fit byte, ushort,
    /// uint and ulong respectively.
    /// </summary>
    public sealed class BCD1LE : BCD<byte>
    {
        public BCD1LE()
            : base(1)
        {
        }
    }

    public sealed class BCD2LE : BCD<ushort>
    {
        public BCD2LE()
            : base(2)
        {
        }
    }

    public sealed class BCD4LE : BCD<uint>
    {
        public BCD4LE()
            : base(4)
        {
        }
    }

    public sealed class BCD8LE : BCD<ulong>
    {
        public BCD8LE()
            : base(8)
        {
        }
    }

    public sealed class BCD1BE : BCD<byte>
    {
        public BCD1BE()
            : base(1, false)
        {
        }
    }

    public sealed class BCD2BE : BCD<ushort>
    {
        public BCD2BE()
            : base(2, false)
        {
        }
    }

    public sealed class BCD4BE : BCD<uint>
    {
        public BCD4BE()
            : base(4, false)
        {
        }
    }

    public sealed class BCD8BE : BCD<ulong>
    {
        public BCD8BE()
            : base(8, false)
        {
        }
    }
}
