using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Номер канала энтальпии слагаемого формулы расчёта энергии
        /// </summary>
        public enum EnergySummand
        {
            /// <summary>
            ///h₁
            /// </summary> 
            [Description("h₁")]
            h1 = 0,
            /// <summary>
            ///h₂
            /// </summary> 
            [Description("h₂")]
            h2 = 1,
            /// <summary>
            ///h₃
            /// </summary> 
            [Description("h₃")]
            h3 = 2,
            /// <summary>
            ///hₓ
            /// </summary> 
            [Description("hₓ")]
            hx = 3,
            /// <summary>
            /// Value 4 marks an unused enthalpy slot.
            /// </summary>
            [Description("Не исп.")]
            None = 4,
            /// <summary>
            /// The name newer callers give the unused slot.
            /// </summary>
            [Description("Не исп.")]
            NotInscribed = None
        }
    }
}
