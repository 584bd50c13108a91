using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Номер канала объёма/расхода слагаемого формулы расчёта разности масс
        /// </summary>
        public enum DifferenceMassSummand
        {
            /// <summary>
            ///M₁
            /// </summary> 
            [Description("M₁")]
            M1 = 0,
            /// <summary>
            ///M₂
            /// </summary> 
            [Description("M₂")]
            M2 = 1,
            /// <summary>
            ///M₃
            /// </summary> 
            [Description("M₃")]
            M3 = 2
        }
    }
}
