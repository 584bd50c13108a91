using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Номер канала объёма слагаемого формулы расчёта  массы
        /// </summary>
        public enum VolumeSummand
        {
            /// <summary>
            ///  V₁
            /// </summary>
            [Description("V₁")]
            V1 = 0,
            /// <summary>
            ///  V₂
            /// </summary>
            [Description("V₂")]
            V2 = 1,
            /// <summary>
            ///  V₃
            /// </summary>
            [Description("V₃")]
            V3 = 2
        }
    }
}
