using System.Collections.Generic;

namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>
    /// Содержит логику работы с битовыми масками
    /// </summary>
    public interface IValueFormatMasks
    {
        /// <summary>
        /// Таблица значений: <see cref="ValueData"/> - значение, <see cref="string"/> - отображаемый текст.
        /// </summary>
        IReadOnlyDictionary<ValueData, string> Values { get; }

        /// <summary>
        /// True if the item bits are set in the mask.
        /// </summary>
        bool GetIsChecked(ValueData mask, ValueData item);

        /// <summary>
        /// Sets or clears the bits of value inside mask in place, which is why mask is passed by
        /// ref.
        /// </summary>
        void SetIsChecked(ref ValueData mask, ValueData value, bool state);

        /// <summary>
        /// Short text of a mask for narrow places such as a cell.
        /// </summary>
        string GetShortTextValue(ValueData value);
    }
}
