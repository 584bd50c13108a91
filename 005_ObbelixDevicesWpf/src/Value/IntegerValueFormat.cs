/*
 * A base for integer formats that validates the digit count and builds the .NET format string that
 * derived ToString methods use.
 */
using System;

namespace Obbelix.Devices.Wpf.Value
{
    public abstract class IntegerValueFormat : NumericValueFormat
    {
        protected readonly string format;
        protected IntegerValueFormat(int? integerRank, ValueRange range, string format = "D") : base(range)
        {
            if (integerRank.HasValue)
            {
                if (integerRank.Value < 0)
                {
                    throw new ArgumentOutOfRangeException("integerRank");
                }
            }
            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentNullException("format");
            }
            IntegerRank = integerRank;
            this.format = format;
            // The rank becomes the precision digits: format "D" with rank 8 gives "D8", so 42
            // prints as "00000042".
            if (integerRank.HasValue)
            {
                this.format += integerRank.ToString();
            }
        }
        public int? IntegerRank { get; private set; }
    }
}
