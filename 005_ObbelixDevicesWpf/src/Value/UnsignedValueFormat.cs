/*
 * Formats and parses 64-bit unsigned integers with a configurable format string, decimal "D" by
 * default; HexadecimalValueFormat reuses it with "X". All conversion members are sealed, so
 * subclasses can vary only the format, rank and range passed to the constructor.
 */
using System;
using System.Globalization;

namespace Obbelix.Devices.Wpf.Value
{
    public class UnsignedValueFormat : IntegerValueFormat
    {
        public static readonly ValueFormat Default = new UnsignedValueFormat();
        public static readonly ValueFormat Rank8 = new UnsignedValueFormat(8);
        public UnsignedValueFormat(int? integerRank = default(int?), ValueRange range = null, string format = "D") : base(integerRank, range, format) { }
        /// <summary>
        /// Number format and range given as a pair of bounds, e.g. ("D", (1, 60)).
        /// </summary>
        public UnsignedValueFormat(string format, (ulong Minimum, ulong Maximum) range)
            : this(null, new ValueRange(ValueData.FromUnsigned(range.Minimum), ValueData.FromUnsigned(range.Maximum)), format) { }
        public sealed override string ToString(ValueData source)
        {
            // The format is applied under the current culture, so with "X8" the value 255 prints
            // as "000000FF".
            return source.Unsigned.ToString(format);
        }
        public sealed override bool FromString(string source, out ValueData dest)
        {
            // The parse style follows the format's first letter, so "X8" parses "FF" back as 255
            // while "D" rejects it. HexNumber accepts neither a "0x" prefix nor a sign.
            ulong value;
            // NumberStyles.Number accepts group separators and decimal points in the current
            // culture, but a fractional part other than zeros fails; a hex format ("X") parses hex.
            if (ulong.TryParse(source, format.StartsWith('X') ? NumberStyles.HexNumber : NumberStyles.Number, CultureInfo.CurrentCulture, out value))
            {
                dest = ValueData.FromUnsigned(value);
                return true;
            }
            dest = default(ValueData);
            return false;
        }
        public sealed override object ToValue(ValueData source)
        {
            return source.Unsigned;
        }
        public sealed override bool FromValue(object source, out ValueData dest)
        {
            return ValueData.FromUnsigned(source, out dest);
        }
        public sealed override int Compare(ValueData a, ValueData b)
        {
            // Compare and Equals work on the raw unsigned value, so ordering ignores how the
            // format prints it.
            return a.Unsigned.CompareTo(b.Unsigned);
        }
        public sealed override double ToDouble(ValueData source)
        {
            // Converting ulong to double is exact only up to 2^53; above that the result is
            // rounded.
            return source.Unsigned;
        }
        public sealed override bool Equals(ValueData a, ValueData b)
        {
            return a.Unsigned == b.Unsigned;
        }
        public sealed override bool IsSigned
        {
            get
            {
                return false;
            }
        }
        public sealed override Type Type
        {
            get
            {
                return typeof(ulong);
            }
        }
    }
}
