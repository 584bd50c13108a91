/*
 * Energy unit codes 0 to 6, cast to one byte when written and parsed from one byte when read by
 * the common and verification-mode settings. Each Description holds the display label.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Единицы измерения энергии
        /// </summary>
        public enum EnergyUnit
        {
            [Description("МДж")]
            Megajoules = 0,

            [Description("ГДж")]
            Gigajoules = 1,

            [Description("ккал")]
            Kilocaloria = 2,

            [Description("Мкал")]
            Megacaloria = 3,

            [Description("Гкал")]
            Gigacaloria = 4,

            [Description("кВт*ч")]
            KWattH = 5,

            [Description("МВт*ч")]
            МWattH = 6,
        }
    }
}
