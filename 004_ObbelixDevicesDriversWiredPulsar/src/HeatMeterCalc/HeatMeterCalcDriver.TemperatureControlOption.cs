using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Опция контроля температур
        /// </summary>
        public enum TemperatureControlOption
        {
            /// <summary>
            /// Не считать энергии, если T вне диапазона
            /// </summary>
            [Description("Не считать энергии, если T вне диапазона")]
            NotCountingEnergy = 0,

            /// <summary>
            /// Расчёт энергий по Tд
            /// </summary>
            [Description("Расчёт энергий по Tд")]
            CalculationEnergiesByTd = 1
        }
    }
}
