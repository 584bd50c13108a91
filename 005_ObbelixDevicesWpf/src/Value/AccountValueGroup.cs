/*
 * A value group marked for the current view and tagged with one of three account value types. Each
 * type has one shared static instance.
 */
using System;

namespace Obbelix.Devices.Wpf.Value
{
    [NiceForCurrentView]
    public class AccountValueGroup : ValueGroup
    {
        public enum ValueType
        {
            Instant,
            Interval,
            Integral,
        }
        /// <summary>
        /// The constructor is internal, so code outside the assembly can use only the static
        /// instances.
        /// </summary>
        internal AccountValueGroup(ValueType type)
        {
            Type = type;
        }
        public ValueType Type { get; private set; }
        public static readonly ValueGroup Instant = new AccountValueGroup(ValueType.Instant);
        public static readonly ValueGroup Interval = new AccountValueGroup(ValueType.Interval);
        public static readonly ValueGroup Integral = new AccountValueGroup(ValueType.Integral);
    }
}
