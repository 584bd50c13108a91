using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Номер разъема для контроля питания датчика объема/расхода
        /// </summary>
        public enum VolumeMonitoringPowerSensorConnector
        {
            /// <summary>
            /// X19.1
            /// </summary>
            [Description("X19.1")]
            X16Dot1 = 0,

            /// <summary>
            /// X19.2
            /// </summary>
            [Description("X19.2")]
            X16Dot2 = 1,

            /// <summary>
            /// X20.1
            /// </summary>
            [Description("X20.1")]
            X17Dot1 = 2,

            /// <summary>
            /// Не используется
            /// </summary>
            [Description("Не используется")]
            None = 3

        }
    }
}
