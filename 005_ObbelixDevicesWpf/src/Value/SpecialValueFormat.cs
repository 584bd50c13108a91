/*
 * The base for non-numeric formats; TextValueFormat and VariantValueFormat derive from it.
 */
namespace Obbelix.Devices.Wpf.Value
{
    public abstract class SpecialValueFormat : ValueFormat
    {
        protected SpecialValueFormat() { }
    }
}
