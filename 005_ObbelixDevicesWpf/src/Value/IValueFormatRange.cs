using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>
    /// Содержит логику для работы с типами значений, предполагающих диапазоны возможных значений
    /// </summary>
    public interface IValueFormatRange : IValueFormatCompare
    {
        /// <summary>
        /// Allowed range of values; Compare gives the order used to check against it.
        /// </summary>
        ValueRange Range { get; }
    }
}
