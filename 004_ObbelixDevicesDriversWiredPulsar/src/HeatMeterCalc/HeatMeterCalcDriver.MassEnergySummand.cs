using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Номер канала массы/расхода слагаемого формулы расчёта энергии
        /// </summary>
        public enum MassEnergySummand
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
            M3 = 2,
            /// <summary>
            ///ΔM
            /// </summary> 
            [Description("ΔM")]
            dM = 3
        }
    }
}
