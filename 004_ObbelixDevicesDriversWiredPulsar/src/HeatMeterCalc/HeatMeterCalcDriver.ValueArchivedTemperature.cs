/*
 * Two codes, 0 and 1, for how the archived temperature is averaged, stored as one byte at heat
 * input offset +88.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Значение архивируемой температуры
        /// </summary>
        public enum ValueArchivedTemperature
        {
            [Description("Среднеарифметическое")]
            ArithmeticMean = 0,
            [Description("Средневзвешенное")]
            WeightedAverage = 1
        }
    }
}
