using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Номер разъёма для подключения датчика температуры
        /// </summary>
        public enum TemperatureSensorConnector
        {
            /// <summary>
            /// Х4
            /// </summary>
            [Description("X4")]
            X4 = 0,

            /// <summary>
            /// Х5
            /// </summary>
            [Description("X5")]
            X5 = 1,

            /// <summary>
            /// Х6
            /// </summary>
            [Description("X6")]
            X6 = 2,

            /// <summary>
            /// Х7
            /// </summary>
            [Description("X7")]
            X7 = 3,

            /// <summary>
            /// Х8
            /// </summary>
            [Description("X8")]
            X8 = 4,

            /// <summary>
            /// Х9
            /// </summary>
            [Description("X9")]
            X9 = 5,
            /// <summary>
            /// Не используется
            /// </summary>
            [Description("Не используется")]
            None = 6
        }
    }
}
