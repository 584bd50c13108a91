/*
 * Account value group with optional Minimum, Maximum and Discrete values, each of which is null
 * when not given.
 */
using System;

namespace Obbelix.Devices.Wpf.Value
{
    public sealed class LimitedAccountValueGroup : AccountValueGroup
    {
        /// <summary>
        /// Only code in this assembly can create it. The three values are stored as passed, without
        /// being compared to each other or to the type.
        /// </summary>
        internal LimitedAccountValueGroup(ValueType type, ValueData? minimum = null, ValueData? maximum = null, ValueData? discrete = null)
            : base(type)
        {
            Minimum = minimum;
            Maximum = maximum;
            Discrete = discrete;
        }

        public ValueData? Minimum
        {
            get;
            private set;
        }

        public ValueData? Maximum
        {
            get;
            private set;
        }

        public ValueData? Discrete
        {
            get;
            private set;
        }
    }
}
