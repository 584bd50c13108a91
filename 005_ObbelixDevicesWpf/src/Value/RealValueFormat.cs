/*
 * Formats double values as fixed-point text with an optional number of decimals and parses them
 * back using the same culture. It compares values numerically and handles NaN explicitly. Preset
 * instances cover the default precision and zero to five decimals.
 */
using System;
using System.Globalization;

namespace Obbelix.Devices.Wpf.Value
{
    public sealed class RealValueFormat : NumericValueFormat
    {
        /// <summary>
        /// Default has no rank, so plain "F" uses the culture's NumberDecimalDigits, which is two
        /// in the invariant culture.
        /// </summary>
        public static readonly RealValueFormat Default = new RealValueFormat();
        public static readonly RealValueFormat Rank0 = new RealValueFormat(0);
        public static readonly RealValueFormat Rank1 = new RealValueFormat(1);
        public static readonly RealValueFormat Rank2 = new RealValueFormat(2);
        public static readonly RealValueFormat Rank3 = new RealValueFormat(3);
        public static readonly RealValueFormat Rank4 = new RealValueFormat(4);
        public static readonly RealValueFormat Rank5 = new RealValueFormat(5);
        private readonly string format;
        public RealValueFormat(int? fractionRank = default(int?), ValueRange range = null) : base(range)
        {
            if (fractionRank.HasValue)
            {
                if (fractionRank.Value < 0 || fractionRank.Value > 15)
                {
                    throw new ArgumentOutOfRangeException("fractionRank");
                }
            }
            FractionRank = fractionRank;
            this.format = "F";
            // With rank 2 the format is "F2", so 3.14159 prints as "3.14". Rounding happens here,
            // and reading the text back gives the rounded value.
            if (fractionRank.HasValue)
            {
                this.format += fractionRank.ToString();
            }
        }
        /// <summary>
        /// Range given as a pair of bounds, e.g. (0, 100).
        /// </summary>
        public RealValueFormat(int? fractionRank, (double Minimum, double Maximum) range)
            : this(fractionRank, new ValueRange(ValueData.FromReal(range.Minimum), ValueData.FromReal(range.Maximum)))
        {
        }
        public int? FractionRank { get; private set; }
        /// <summary>
        /// Culture the text is written and parsed in; the current culture when null.
        /// </summary>
        public CultureInfo Culture { get; init; }
        public override string ToString(ValueData source)
        {
            // The current culture is read at each call, so text written under one culture may fail
            // to parse after the culture changes.
            return source.Real.ToString(format, Culture ?? CultureInfo.CurrentCulture);
        }
        public override bool FromString(string source, out ValueData dest)
        {
            // NumberStyles.Float accepts surrounding white space, a leading sign, a decimal point
            // and an exponent, but no group separators, so "1,234.5" fails under en-US.
            double value;
            // Parses with the format's culture, so the decimal separator must match the one
            // ToString produced.
            if (double.TryParse(source, NumberStyles.Float, Culture ?? CultureInfo.CurrentCulture, out value))
            {
                dest = ValueData.FromReal(value);
                return true;
            }
            dest = default(ValueData);
            return false;
        }
        public override object ToValue(ValueData source)
        {
            return source.Real;
        }
        public override bool FromValue(object source, out ValueData dest)
        {
            return ValueData.FromReal(source, out dest);
        }
        public override int Compare(ValueData a, ValueData b)
        {
            // double.CompareTo places NaN below every other number, including negative infinity.
            return a.Real.CompareTo(b.Real);
        }
        public override double ToDouble(ValueData source)
        {
            return source.Real;
        }
        public override bool Equals(ValueData a, ValueData b)
        {
            // Two NaNs count as equal, and a NaN never equals a number. Otherwise the difference
            // must not exceed double.Epsilon, the smallest positive double.
            bool na = double.IsNaN(a.Real);
            bool nb = double.IsNaN(b.Real);
            if (na != nb)
            {
                return false;
            }
            if (na == true)
            {
                return true;
            }
            return Math.Abs(a.Real - b.Real) <= double.Epsilon;
        }
        public override bool IsSigned
        {
            // Always true, because doubles carry a sign.
            get
            {
                return true;
            }
        }
        public override Type Type
        {
            get
            {
                return typeof(double);
            }
        }
    }
}
