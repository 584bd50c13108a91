/*
 * Formats and parses 64-bit signed integers with the base class's "D" format string, optionally
 * zero-padded to a digit count, and compares them numerically.
 */
using System;
using System.Globalization;

namespace Obbelix.Devices.Wpf.Value
{
    public sealed class SignedValueFormat : IntegerValueFormat
    {
        public static readonly ValueFormat Default = new SignedValueFormat();
        /// <summary>
        /// Rank8 pads to eight digits, so -42 prints as "-00000042".
        /// </summary>
        public static readonly ValueFormat Rank8 = new SignedValueFormat(8);
        public SignedValueFormat(int? integerRank = default(int?), ValueRange range = null) : base(integerRank, range, "D") { }
        /// <summary>
        /// Range given as a pair of bounds, e.g. (5, 30).
        /// </summary>
        public SignedValueFormat(int? integerRank, (long Minimum, long Maximum) range)
            : this(integerRank, new ValueRange(ValueData.FromSigned(range.Minimum), ValueData.FromSigned(range.Maximum))) { }
        public override string ToString(ValueData source)
        {
            // A value that Range.Check rejects yields null instead of text, so callers must handle
            // a null result.
            if (Range.Check(this, source) == false)
            {
                return null;
            }
            return source.Signed.ToString(format);
        }
        public override bool FromString(string source, out ValueData dest)
        {
            long value;
            // NumberStyles.Integer allows only surrounding white space and a leading sign using
            // the current culture's sign symbols. Group separators, decimals and values beyond the
            // long range all fail.
            if (long.TryParse(source, NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
            {
                dest = ValueData.FromSigned(value);
                return true;
            }
            dest = default(ValueData);
            return false;
        }
        public override object ToValue(ValueData source)
        {
            return source.Signed;
        }
        public override bool FromValue(object source, out ValueData dest)
        {
            return ValueData.FromSigned(source, out dest);
        }
        public override int Compare(ValueData a, ValueData b)
        {
            return a.Signed.CompareTo(b.Signed);
        }
        public override double ToDouble(ValueData source)
        {
            // Converting long to double is exact only up to 2^53 in magnitude; larger values are
            // rounded.
            return source.Signed;
        }
        public override bool Equals(ValueData a, ValueData b)
        {
            return a.Signed == b.Signed;
        }
        public override bool IsSigned
        {
            get
            {
                return true;
            }
        }
        public override Type Type
        {
            get
            {
                return typeof(long);
            }
        }
    }
}
