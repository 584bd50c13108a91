/*
 * Formats volume increments with three decimals: CreateFormat ignores the unit and returns a
 * three-digit real format for 0 to 100, and Formatted prints with F3.
 */
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public sealed class VolumeFormatter : IValueFormatter<double, RealValueFormat, string>
    {
        public RealValueFormat CreateFormat(string unit)
        {
            return new RealValueFormat(3, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(100)));
        }


        public string Formatted(double value, string unit)
        {
            return value.ToString("F3");
        }
    }
}
