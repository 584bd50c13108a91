/*
 * Pressure unit codes 0 to 2, written as one byte and parsed back by the common and
 * verification-mode settings. Description gives the label.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Единицы измерения давления в трубопроводе
        /// </summary>
        public enum PressureUnit
        {
            [Description("МПа")]
            MegaPascal = 0,

            [Description("бар")]
            Bar = 1,

            [Description("кгс/см2")]
            KilogramForcePerSquareCentimetre = 2
        }
    }
}
