/*
 * Formats an unsigned bit set as a list of flag names and parses such lists back. Keys are bit
 * masks and values are names, and masks that share a name act as one flag. uniqueValuesMask keeps
 * one representative mask per name for the check-box interface, and SetIsChecked maps that mask
 * back to every mask with the same name.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Obbelix.Devices.Wpf.Value
{
    public class MaskValueFormat : LogicalValueFormat, IValueFormatMasks
    {
        protected readonly IDictionary<ulong, string> mask;
        protected readonly string emptyMaskPlaceholder;
        protected readonly string separator;
        protected readonly Dictionary<ValueData, string> uniqueValuesMask = new Dictionary<ValueData, string>();
        public MaskValueFormat(IDictionary<ulong, string> masks, string emptyMaskPlaceholder = "", string separator = ",")
        {
            this.mask = masks.ToDictionary(k => k.Key, v => v.Value);
            this.emptyMaskPlaceholder = emptyMaskPlaceholder;
            this.separator = separator;
            // Groups the masks by name and keeps the first mask in enumeration order, so {1:"A",
            // 2:"B", 4:"A"} gives {1:"A", 2:"B"}.
            foreach (var o in mask.GroupBy(v => v.Value))
            {
                var pair = o.First();
                uniqueValuesMask.Add(ValueData.FromUnsigned(pair.Key), pair.Value);
            }
        }
        public override string ToString(ValueData source)
        {
            ulong value = source.Unsigned;
            // A mask matches when all of its bits are set in the value, so with {1:"A", 2:"B",
            // 4:"C"} the value 5 gives "A, C". A zero key matches every value, so its name is
            // always listed.
            var masks = mask.Where(i => (i.Key & value) == i.Key).Select(i => i.Value).Distinct().ToList();
            if (masks.Count == 0)
            {
                return emptyMaskPlaceholder;
            }
            return string.Join(this.separator + " ", masks);
        }
        public override bool FromString(string source, out ValueData dest)
        {
            if (source == emptyMaskPlaceholder)
            {
                dest = ValueData.FromUnsigned(0UL);
                return true;
            }
            // ToString joins with the separator plus a space, and trimming here undoes that space,
            // so ToString output parses back as long as no name contains the separator.
            var masks = source.Split(new[] { separator },StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());
            ulong value = 0;
            // Unknown names are skipped, and each known name ORs in all of its masks, so "A, C"
            // gives 1 | 4 = 5.
            foreach (var s in masks)
            {
                foreach (var p in mask)
                {
                    if (p.Value == s)
                    {
                        value |= p.Key;
                    }
                }
            }
            // A result of zero is reported as a failure, so an all-unknown list never parses.
            if (value == 0)
            {
                dest = default(ValueData);
                return false;
            }
            dest = ValueData.FromUnsigned(value);
            return true;
        }
        public override object ToValue(ValueData source)
        {
            return source.Unsigned;
        }
        public override bool FromValue(object source, out ValueData dest)
        {
            return ValueData.FromUnsigned(source, out dest);
        }
        public override bool Equals(ValueData a, ValueData b)
        {
            return a.Unsigned == b.Unsigned;
        }
        public override Type Type
        {
            get
            {
                return typeof(ulong);
            }
        }
        public override ulong ToUnsigned(ValueData source)
        {
            return source.Unsigned;
        }
        IReadOnlyDictionary<ValueData, string> IValueFormatMasks.Values
        {
            get
            {
                return uniqueValuesMask;
            }
        }
        bool IValueFormatMasks.GetIsChecked(ValueData source, ValueData value)
        {
            return (source.Unsigned & value.Unsigned) == value.Unsigned;
        }
        void IValueFormatMasks.SetIsChecked(ref ValueData source, ValueData value, bool state)
        {
            // The value must be one of the representative keys from Values, otherwise the lookup
            // throws KeyNotFoundException. All masks that share its name are set or cleared
            // together.
            string valueName = uniqueValuesMask[value];
            foreach (var pair in mask.Where(p => p.Value == valueName))
            {
                if (state)
                {
                    source = ValueData.FromUnsigned(source.Unsigned | pair.Key);
                }
                else
                {
                    source = ValueData.FromUnsigned(source.Unsigned & (~pair.Key));
                }
            }
        }
        public virtual string GetShortTextValue(ValueData value)
        {
            var text = this.ToString(value);
            // Texts of 47 characters or more are cut to their first 47 plus "...", so the result
            // is at most 50 characters.
            if (text.Length < 47)
            {
                return text;
            }
            return text.Substring(0, 47) + "...";
        }
    }
}
