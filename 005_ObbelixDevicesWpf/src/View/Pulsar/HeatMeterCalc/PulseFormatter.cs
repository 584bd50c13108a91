/*
 * Formats pulse weights with six decimals: CreateFormat ignores the unit and returns a six-digit
 * real format for 0 to 9.999999, and Formatted prints with F6.
 */
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public sealed class PulseFormatter : IValueFormatter<double, RealValueFormat, string>
    {
        public RealValueFormat CreateFormat(string unit)
        {
            return new RealValueFormat(6, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(9.999999)));
        }

        public string Formatted(double value, string unit)
        {
            return value.ToString("F6");
        }
    }
}
