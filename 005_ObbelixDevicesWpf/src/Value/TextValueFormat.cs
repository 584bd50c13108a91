/*
 * Stores strings as object data and compares them ignoring case under invariant-culture rules.
 * Only the Default instance exists, because the constructor is private.
 */
using System;

namespace Obbelix.Devices.Wpf.Value
{
    public sealed class TextValueFormat : SpecialValueFormat, IValueFormatCompare
    {
        public static readonly ValueFormat Default = new TextValueFormat(StringComparison.InvariantCultureIgnoreCase);
        private readonly StringComparison comparison;
        private TextValueFormat(StringComparison comparison)
        {
            this.comparison = comparison;
        }
        public override string ToString(ValueData source)
        {
            // Data that holds anything other than a string yields null.
            return source.Object as string;
        }
        public override bool FromString(string source, out ValueData dest)
        {
            // Always succeeds and stores the text unchanged, including null or empty text.
            dest = ValueData.FromObject(source);
            return true;
        }
        public override object ToValue(ValueData source)
        {
            return source.Object as string;
        }
        public override bool FromValue(object source, out ValueData dest)
        {
            // Any object is accepted through its ToString text, and a null source throws
            // NullReferenceException.
            dest = ValueData.FromObject(source.ToString());
            return true;
        }
        public int Compare(ValueData a, ValueData b)
        {
            var sa = a.Object as string;
            var sb = b.Object as string;
            // With the ignore-case comparison, "abc" and "ABC" compare as 0 and are equal, and
            // null sorts before any string.
            return string.Compare(sa, sb, this.comparison);
        }
        public override bool Equals(ValueData a, ValueData b)
        {
            var sa = a.Object as string;
            var sb = b.Object as string;
            return string.Equals(sa, sb, this.comparison);
        }
        public override Type Type
        {
            get
            {
                return typeof(string);
            }
        }
        public override ValueData NewData()
        {
            return ValueData.FromObject(string.Empty);
        }
    }
}
