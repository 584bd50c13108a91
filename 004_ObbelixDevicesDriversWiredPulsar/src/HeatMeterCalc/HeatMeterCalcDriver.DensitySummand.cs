using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Номер канала плотности слагаемого формулы расчёта массы
        /// </summary>
        public enum DensitySummand
        {
            /// <summary>
            ///ρ₁
            /// </summary> 
            [Description("ρ₁")]
            P1 = 0,
            /// <summary>
            ///ρ₂
            /// </summary> 
            [Description("ρ₂")]
            P2 = 1,
            /// <summary>
            ///ρ₃
            /// </summary> 
            [Description("ρ₃")]
            P3 = 2,
            /// <summary>
            ///ρₓ
            /// </summary> 
            [Description("ρₓ")]
            Px = 3
        }
    }
}
