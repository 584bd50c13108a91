/*
 * DateTimeValueFormat and BoolValueFormat turn a ValueData into display text or a boxed .NET value
 * and back, and compare and test two values for equality. DateTimeValueFormat passes every
 * conversion through its ValueRange: a value that fails Range.Check gives null from ToString and
 * ToValue and false from FromString and FromValue. Callers such as ParameterPanelModel treat a
 * null from ToString as a rejected value. BoolValueFormat maps true and false to two caption
 * strings and lists them as a fixed two-entry collection. LogicalValueFormat adds the conversion
 * of a logical value to an unsigned number.
 */
using System;

namespace Obbelix.Devices.Wpf.Value
{
    public sealed class DateTimeValueFormat : SpecialValueFormat, IValueFormatRange, IValueFormatCompare
    {
        public const string NOW = "NOW";

        public DateTimeValueFormat(string format = null, ValueRange range = null)
        {
            // With no range given, a range built from three nulls is used, and it still has to
            // pass Validate against this format.
            range = range ?? new ValueRange(null, null, null);

            if (!range.Validate(this))
                throw new ArgumentOutOfRangeException(nameof(range));

            Range = range;

            Format = format;
        }

        public string Format { get; private set; }
        public ValueRange Range { get; private set; }

        /// <summary>
        /// DateTime comparison works on ticks alone, so two values that differ only in DateTimeKind
        /// compare as equal.
        /// </summary>
        public int Compare(ValueData a, ValueData b)
        {
            return a.DateTime.CompareTo(b.DateTime);
        }

        public override string ToString(ValueData source)
        {
            // A value outside the range has no text. Callers read the null as a rejection rather
            // than as an empty string.
            if (!Range.Check(this, source))
                return null;

            // With the Default format, 5 March 2024 14:07:09 gives "05.03.24 14:07:09". A null
            // Format uses the general DateTime pattern of the current culture.
            return source.DateTime.ToString(Format);
        }

        public override bool FromString(string source, out ValueData dest)
        {
            DateTime value;

            // The NOW keyword is matched exactly and case-sensitively and stands for the local
            // time at parse time. Any other text goes through TryParse with the current culture.
            if (source == NOW)
                value = DateTime.Now;
            else if (!DateTime.TryParse(source, out value))
            {
                dest = default(ValueData);
                return false;
            }

            // dest is filled before the range check, so on a false return caused by the range it
            // still holds the parsed value.
            dest = ValueData.FromDateTime(value);

            return Range.Check(this, dest);
        }

        public override object ToValue(ValueData source)
        {
            if (!Range.Check(this, source))
                return null;

            return source.DateTime;
        }

        public override bool FromValue(Object source, out ValueData dest)
        {
            // Only a boxed DateTime is accepted. Strings and other types fail without any attempt
            // to convert them.
            if (source is DateTime)
            {
                dest = ValueData.FromDateTime((DateTime)source);
                return Range.Check(this, dest);
            }

            dest = default(ValueData);
            return false;
        }

        public override bool Equals(ValueData a, ValueData b)
        {
            return a.DateTime == b.DateTime;
        }

        public override Type Type
        {
            get { return typeof(DateTime); }
        }

        public override ValueData NewData()
        {
            // The new value starts at 1 January 2000 and is then brought into the range by
            // Normalize.
            var result = ValueData.FromDateTime(new DateTime(2000, 1, 1));

            if (Range != null)
                result = Range.Normalize(this, result);

            return result;
        }

        /// <summary>
        /// Shared instance with a two-digit year pattern, limited to values from 1 January 2000 to
        /// 31 December 2099.
        /// </summary>
        public static readonly ValueFormat Default = new DateTimeValueFormat(
            "dd.MM.yy HH:mm:ss",
            new ValueRange(
                ValueData.FromDateTime(new DateTime(2000,1,1)),
                ValueData.FromDateTime(new DateTime(2099,12,31)),
                null));

    }

    /// <summary>
    /// Maps a bool to one of two caption strings. Text is parsed back case-insensitively against
    /// those captions.
    /// </summary>
    public sealed class BoolValueFormat : LogicalValueFormat, IValueFormatVariants, IValueFormatCollection, IValueFormatCompare
    {
        private readonly string nameTrue;
        private readonly string nameFalse;

        public BoolValueFormat(string nameTrue, string nameFalse)
        {
            // A caption that is only whitespace is refused like null, because it could not be told
            // apart from empty input after trimming.
            if (String.IsNullOrWhiteSpace(nameTrue))
                throw new ArgumentNullException(nameof(nameTrue));

            if (String.IsNullOrWhiteSpace(nameFalse))
                throw new ArgumentNullException(nameof(nameFalse));

            // The two captions must differ even when case is ignored. Otherwise FromString would
            // always resolve to true.
            if (String.Equals(nameFalse, nameTrue, StringComparison.InvariantCultureIgnoreCase))
                throw new ArgumentOutOfRangeException();

            this.nameTrue = nameTrue;
            this.nameFalse = nameFalse;
        }

        public override string ToString(ValueData source)
        {
            return source.Bool ? nameTrue : nameFalse;
        }

        public override bool FromString(string source, out ValueData dest)
        {
            // source is trimmed straight away, so it must not be null.
            // ParameterPanelModel.ValueText passes an empty string in place of null.
            source = source.Trim();

            bool value;
            // With the captions "Yes" and "No", the input " yes " is trimmed to "yes" and gives
            // true. Input matching neither caption fails with a default dest.
            if (String.Equals(source, nameTrue, StringComparison.InvariantCultureIgnoreCase))
                value = true;
            else if (String.Equals(source, nameFalse, StringComparison.InvariantCultureIgnoreCase))
                value = false;
            else
            {
                dest = default(ValueData);
                return false;
            }

            dest = ValueData.FromBool(value);
            return true;
        }

        public override object ToValue(ValueData source)
        {
            return source.Bool;
        }

        public override bool FromValue(Object source, out ValueData dest)
        {
            return ValueData.FromBool(source, out dest);
        }

        public override bool Equals(ValueData a, ValueData b)
        {
            return a.Bool == b.Bool;
        }

        public override Type Type
        {
            get { return typeof(bool); }
        }

        public override UInt64 ToUnsigned(ValueData source)
        {
            return BoolToUnsigned(source.Bool);
        }

        /// <summary>
        /// true gives 1 and false gives 0.
        /// </summary>
        internal static UInt32 BoolToUnsigned(Boolean value)
        {
            return ((value) ? (UInt32)1 : (UInt32)0);
        }

        bool IValueFormatVariants.IsExclusive
        {
            // Exactly one of the two values applies at a time.
            get { return true; }
        }

        System.Collections.Generic.IList<ValueData> IValueFormatCollection.Values
        {
            // A new array is built on each read. Index 0 is false and index 1 is true, and
            // GetFriendlyValueName relies on that order.
            get { return new ValueData[] { ValueData.FromBool(false), ValueData.FromBool(true) }; }
        }

        string IValueFormatCollection.GetFriendlyValueName(int valueIndex)
        {
            switch (valueIndex)
            {
                // These indexes must line up with Values, because VariantParameterModel pairs the
                // two by position.
                case 0: return nameFalse;
                case 1: return nameTrue;
                default: throw new ArgumentOutOfRangeException(nameof(valueIndex));
            }
        }

        int IValueFormatCompare.Compare(ValueData a, ValueData b)
        {
            // false sorts before true.
            return a.Bool.CompareTo(b.Bool);
        }

        /// <summary>
        /// Shared instances with fixed captions for yes/no and on/off.
        /// </summary>
        public static readonly BoolValueFormat YesNo = new BoolValueFormat("Да", "Нет");
        public static readonly BoolValueFormat OnOff = new BoolValueFormat("Включено", "Отключено");

    }

    public abstract class LogicalValueFormat : ValueFormat
    {
        /// <summary>
        /// Gives the numeric form of a logical value, for example 1 or 0 for BoolValueFormat.
        /// </summary>
        public abstract UInt64 ToUnsigned(ValueData source);
    }
}
