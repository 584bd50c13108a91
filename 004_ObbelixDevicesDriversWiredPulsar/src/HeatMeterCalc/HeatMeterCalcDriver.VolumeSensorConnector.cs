using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Номер разъема для подключения датчика объема/расхода
        /// </summary>
        public enum VolumeSensorConnector
        {
            /// <summary>
            /// X16.1
            /// </summary>
            [Description("X16.1")]
            X16Dot1 = 0,

            /// <summary>
            /// X16.2
            /// </summary>
            [Description("X16.2")]
            X16Dot2 = 1,

            /// <summary>
            /// X17.1
            /// </summary>
            [Description("X17.1")]
            X17Dot1 = 2,

            /// <summary>
            /// X17.2
            /// </summary>
            [Description("X17.2")]
            X17Dot2 = 3,

            /// <summary>
            /// X18.1
            /// </summary>
            [Description("X18.1")]
            X18Dot1 = 4,
            /// <summary>
            /// X18.2
            /// </summary>
            [Description("X18.2")]
            X18Dot2 = 5,

            /// <summary>
            /// Не используется
            /// </summary>
            [Description("Не используется")]
            None = 6,

        }
    }
}
