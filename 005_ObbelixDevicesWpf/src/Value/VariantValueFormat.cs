/*
 * Maps a fixed list of signed integer values to display names, like an enumeration. Names and
 * values sit in two parallel arrays, in the order the constructor's dictionary enumerates them.
 * That array index drives lookup, ordering and the collection interface.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Obbelix.Devices.Wpf.Value
{
    public sealed class VariantValueFormat : SpecialValueFormat, IValueFormatVariants, IValueFormatCollection, IValueFormatCompare
    {
        private readonly string[] names;
        private readonly ValueData[] values;
        public VariantValueFormat(IDictionary<int, string> values)
            : this(values.ToDictionary(p => (long)p.Key, p => p.Value))
        {
        }
        public VariantValueFormat(IDictionary<long, string> values)
        {
            // An empty map throws here, so the first value that NewData returns always exists.
            if (values.Count <= 0)
            {
                throw new ArgumentOutOfRangeException("values");
            }
            names = values.Select(p => p.Value).ToArray();
            this.values = values.Select(p => ValueData.FromSigned(p.Key)).ToArray();
        }
        /// <summary>
        /// A linear search that returns the array index of the first matching value, or -1 when
        /// none matches.
        /// </summary>
        private int Find(ValueData value)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Equals(value))
                {
                    return i;
                }
            }
            return -1;
        }
        public override string ToString(ValueData source)
        {
            int index = Find(source);
            if (index >= 0)
            {
                return this.names[index];
            }
            return null;
        }
        public override bool FromString(string source, out ValueData dest)
        {
            for (int i = 0; i < this.names.Length; i++)
            {
                // Names must match exactly and ordinally, and with duplicate names the first one
                // wins.
                if (source == this.names[i])
                {
                    dest = this.values[i];
                    return true;
                }
            }
            dest = default(ValueData);
            return false;
        }
        public override object ToValue(ValueData source)
        {
            // Values outside the list give null rather than their number.
            if (Find(source) < 0)
            {
                return null;
            }
            return source.Signed;
        }
        public override bool FromValue(object source, out ValueData dest)
        {
            if (ValueData.FromSigned(source, out dest) == false)
            {
                return false;
            }
            // The conversion can succeed and this still returns false when the number is not in
            // the list; dest then holds that unlisted value.
            return Find(dest) >= 0;
        }
        public override bool Equals(ValueData a, ValueData b)
        {
            return a.Signed == b.Signed;
        }
        public int Compare(ValueData a, ValueData b)
        {
            // Orders by position in the list, not by number. With {10:"A", 5:"B"}, A sorts before
            // B, and unlisted values, at index -1, sort before all listed ones.
            return Find(a).CompareTo(Find(b));
        }
        public override Type Type
        {
            get
            {
                return typeof(long);
            }
        }
        public override ValueData NewData()
        {
            return this.values.First();
        }
        IList<ValueData> IValueFormatCollection.Values
        {
            get
            {
                // Returns a new list on each call, so changes to it do not reach the format.
                return this.values.ToList();
            }
        }
        string IValueFormatCollection.GetFriendlyValueName(int valueIndex)
        {
            return this.names[valueIndex];
        }
        bool IValueFormatVariants.IsExclusive => true;
    }
}
