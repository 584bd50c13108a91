using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Опция контроля показаний массы
        /// </summary>
        public enum MassDifferenceControlOption
        {
            /// <summary>
            /// Нет
            /// </summary>
            [Description("Нет")]
            None = 0,

            /// <summary>
            /// Контроль (M2-M1)&gt;ΔMmax
            /// </summary>
            [Description("Контроль (M2-M1)>ΔMmax")]
            Control1 = 1,

            /// <summary>
            /// Контроль |M2-M1|&gt;ΔMmax
            /// </summary>
            [Description("Контроль |M2-M1|>ΔMmax")]
            Control2 = 2,

            /// <summary>
            /// Контроль (M2-M1)&gt;ΔMmax и коррекция, если (M2-M1)≤ΔMmax
            /// </summary>
            [Description("Контроль (M2-M1)>ΔMmax и коррекция, если (M2-M1)≤ΔMmax")]
            Control3 = 3,

            /// <summary>
            /// Контроль |M2-M1|&gt;ΔMmax и коррекция, если |M2-M1|≤ΔMmax
            /// </summary>
            [Description("Контроль |M2-M1|>ΔMmax и коррекция, если |M2-M1|≤ΔMmax")]
            Control4 = 4
        }
    }
}
