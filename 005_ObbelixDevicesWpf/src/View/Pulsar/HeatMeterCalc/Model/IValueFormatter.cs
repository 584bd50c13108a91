/*
 * Contract for turning a value and its unit into text, or building a unit's RealValueFormat.
 */
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public interface IValueFormatter<T, TUnit>
    {
        string Formatted(T value, TUnit unit);

        RealValueFormat CreateFormat(TUnit unit);
    }
}
