using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Команда перевода прибора в режим поверки
        /// </summary>
        public enum VerificationStatus
        {
            /// <summary>
            /// Отключен
            /// </summary>
            [Description("Отключен")]
            Disable = 0,

            /// <summary>
            /// Включен
            /// </summary>
            [Description("Включен")]
            Enable = 1
        }
    }
}
