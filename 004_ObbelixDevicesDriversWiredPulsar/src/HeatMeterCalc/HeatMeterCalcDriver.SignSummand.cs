using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Знак слагаемого массы и разности масс
        /// </summary>
        public enum SignSummand
        {
            /// <summary>
            /// 0 leaves the summand out of the formula.
            /// </summary>
            [Description("Не исп.")]
            None = 0,
            [Description("➖")]
            Minus = 1,
            [Description("➕")]
            Plus = 2,
            /// <summary>
            /// The name newer callers give the plus sign.
            /// </summary>
            [Description("➕")]
            Excess = Plus
        }
    }
}
