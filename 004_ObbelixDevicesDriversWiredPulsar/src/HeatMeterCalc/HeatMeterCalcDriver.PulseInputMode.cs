/*
 * Pulse input setting codes 0 to 2, stored as one byte at the start of each pulse input group.
 * Description gives the label.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Режим настройки импульсного входа
        /// </summary>
        public enum PulseInputMode
        {
            [Description("Не используется")]
            None = 0,
            [Description("Счётный")]
            Calculate = 1,
            [Description("По уровню")]
            ByLevel = 2
        }
    }
}
