/*
 * Represents one database block holding two heat inputs 256 indices apart. The driver places such
 * blocks at 512, 1280 and 2560.
 */
using System.Collections.Generic;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver : PulsarIotDeviceDriver
    {
        /// <summary>
        /// DB1..DBp. База данных
        /// </summary>
        public sealed class DataBase : DataGroupVector<HeatMeterCalcDriver> 
        {
            internal DataBase(HeatMeterCalcDriver driver, int paramOffset) : base(driver, paramOffset)
            {
                HeatInput1 = new HeatInput(driver, paramOffset);
                // For base 1280 the second input starts at 1536. Each input's highest index is
                // +195, the last hot-water summand field, so it stays within the 256 step.
                HeatInput2 = new HeatInput(driver, paramOffset + 256);
                // The list holds the same two objects as HeatInput1 and HeatInput2, not copies.
                HeatInputs = new List<HeatInput> { HeatInput1, HeatInput2 };
            }
            /// <summary>
            /// Тепловой ввод 1
            /// </summary>
            public HeatInput HeatInput1 { get; }
            /// <summary>
            /// Тепловой ввод 2
            /// </summary>
            public HeatInput HeatInput2 { get; }
            /// <summary>
            /// Тепловой ввод
            /// </summary>
            public IList<HeatInput> HeatInputs { get; }
        }
    }
}
