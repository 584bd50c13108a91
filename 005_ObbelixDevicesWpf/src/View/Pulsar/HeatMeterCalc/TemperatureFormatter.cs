/*
 * Formats temperatures with two decimals: CreateFormat ignores the unit and returns a two-digit
 * real format for 0 to 150, and Formatted prints with F2.
 */
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public sealed class TemperatureFormatter : IValueFormatter<double, RealValueFormat, string>
    {
        public RealValueFormat CreateFormat(string unit)
        {
            return new RealValueFormat(2, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(150)));
        }

        public string Formatted(double value, string unit)
        {
            return value.ToString("F2");
        }
    }
}
