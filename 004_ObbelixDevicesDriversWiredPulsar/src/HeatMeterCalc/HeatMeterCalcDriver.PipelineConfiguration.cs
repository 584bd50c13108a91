using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Конфигурация трубопровода 3
        /// </summary>
        public enum PipelineConfiguration
        {
            /// <summary>
            /// Не используется
            /// </summary>
            [Description("Не используется")]
            NotUsed = 0,

            /// <summary>
            /// Измерение объёма
            /// </summary>
            [Description("Измерение объёма")]
            VolumeMeasurement = 1,

            /// <summary>
            /// Расчёт энергии
            /// </summary>
            [Description("Расчёт энергии")]
            EnergyCalculation = 2,
        }
    }
}
