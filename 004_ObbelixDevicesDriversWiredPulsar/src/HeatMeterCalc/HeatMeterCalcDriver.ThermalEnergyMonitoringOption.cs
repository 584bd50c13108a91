using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Опция контроля тепловой энергии
        /// </summary>
        public enum ThermalEnergyMonitoringOption
        {
            /// <summary>
            /// Нет
            /// </summary>
            [Description("Нет")]
            None = 0,
            /// <summary>
            /// Контроль E&lt;0
            /// </summary>
            [Description("Контроль E<0")]
            Control1 = 1,

            /// <summary>
            /// Контроль E&lt;0 и коррекция
            /// </summary>
            [Description("Контроль E<0 и коррекция")]
            Control2 = 2
        }
    }
}
