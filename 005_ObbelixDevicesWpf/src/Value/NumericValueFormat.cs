/*
 * A base for numeric formats that holds a validated value range. A null range becomes a default
 * ValueRange before validation, and a range that fails validation throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace Obbelix.Devices.Wpf.Value
{
    public abstract class NumericValueFormat : ValueFormat, IValueFormatRange, IValueFormatCompare
    {
        protected NumericValueFormat(ValueRange range)
        {
            if ((range = range ?? new ValueRange()).Validate(this) == false)
            {
                throw new ArgumentOutOfRangeException("range");
            }
            Range = range;
        }
        public ValueRange Range { get; private set; }
        public abstract int Compare(ValueData a, ValueData b);
        public abstract bool IsSigned { get; }
        public abstract double ToDouble(ValueData source);
    }
}
