using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Опция контроля разности температур подачи/обратки
        /// </summary>
        public enum TemperatureDifferenceControlOption
        {
            /// <summary>
            /// Не считать энергии, если ΔT&lt;ΔTmin
            /// </summary>
            [Description("Не считать энергии, если ΔT<ΔTmin")]
            NotCountingEnergy = 0,

            /// <summary>
            /// Контроль ΔT&lt;ΔTmin
            /// </summary>
            [Description("Контроль ΔT<ΔTmin")]
            CalculationEnergiesByTd = 1
        }
    }
}
