using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Тип датчика давления
        /// </summary>
        public enum TypeVolumeSensor
        {
            /// <summary>
            /// Выход по току
            /// </summary>
            [Description("Выход по току")]
            CurrentOutput = 0,

            /// <summary>
            /// Выход по напряжению
            /// </summary>
            [Description("Выход по напряжению")]
            VoltageOutput = 1
        }
    }
}
