/*
 * Measurement period codes 0, 1 and 2, stored as one byte in the common settings. Description
 * gives the display label.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Период измерения
        /// </summary>
        public enum Period
        {
            [Description("6 c")]
            SixSeconds = 0,

            [Description("60 c")]
            SixtySeconds = 1,

            [Description("600 c")]
            SixHundredsSeconds = 2
        }
    }
}
