/*
 * Declares contracts for normalizing strings and formatting values against a NumericValueFormat
 * subtype, and for a selection tree in which a selectable item knows its parent and can tell it
 * about child changes.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    using Obbelix.Devices.Wpf.Value;

    /// <summary>
    /// Нормалайзер значения
    /// </summary>
    public interface INormalizeService<T,TFormat>
        where TFormat : NumericValueFormat
    {
        bool TryNormalize(string value, TFormat format, out T normalize);
    }

    public interface ISelectable
    {
        /// <summary>
        /// Nullable, so selection has three states: true, false or null.
        /// </summary>
        bool? IsSelected { get; set; }
    }

    public interface ISelectableParent : ISelectable
    {
        ISelectableParent Parent { get; }

        void NotifyChildChanged(); 
    }

    /// <summary>
    /// The format is built from a unit by CreateFormat, while Formatted takes the value and unit
    /// directly.
    /// </summary>
    public interface IValueFormatter<T, TFormat, TUnit>
        where TFormat : NumericValueFormat 
    {
        TFormat CreateFormat(TUnit unit);

        string Formatted(T value, TUnit unit);
    }
}
