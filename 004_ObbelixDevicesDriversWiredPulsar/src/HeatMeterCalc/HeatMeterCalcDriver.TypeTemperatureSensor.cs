using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Типы термодатчиков
        /// </summary>
        public enum TypeTemperatureSensor
        {
            /// <summary>
            /// Values 0..4 are device codes. Their order follows the device, not the sensor
            /// families.
            /// </summary>
            [Description("Pt100")]
            Pt100 = 0,

            [Description("Pt500")]
            Pt500 = 1,

            [Description("Pt1000")]
            Pt1000 = 2,
            [Description("100П")]
            P100 = 3,
            [Description("500П")]
            P500 = 4,
            /// <summary>
            /// The value newer callers start from before the type is read: no device code (0xFF, as
            /// an unset byte), so lists of the values keep one entry per code.
            /// </summary>
            [Description("Не задан")]
            E = 0xFF
        }
    }
}
