using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Номер разъёма для подключения датчика давления
        /// </summary>
        public enum PressureSensorConnector
        {
            /// <summary>
            /// X10.1
            /// </summary>
            [Description("X10.1")]
            X10Dot1 = 0,

            /// <summary>
            /// X10.2
            /// </summary>
            [Description("X10.2")]
            X10Dot2 = 1,

            /// <summary>
            /// X11.1
            /// </summary>
            [Description("X11.1")]
            X11Dot1 = 2,

            /// <summary>
            /// X11.2
            /// </summary>
            [Description("X11.2")]
            X11Dot2 = 3,

            /// <summary>
            /// X12.1
            /// </summary>
            [Description("X12.1")]
            X12Dot1 = 4,
 
            /// <summary>
            /// X12.2
            /// </summary>
            [Description("X12.2")]
            X12Dot2 = 5,

            /// <summary>
            /// Не используется
            /// </summary>
            [Description("Не используется")]
            None = 6
        }
    }
}
