using System.Collections.Generic;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>
    /// Содержит логику управления списком значений (дискретов, масок и т.д.)
    /// </summary>
    public interface IValueFormatCollection
    {
        /// <summary>
        /// List of the allowed values; indexes into this list are what GetFriendlyValueName takes.
        /// </summary>
        IList<ValueData> Values { get; }

        /// <summary>
        /// Returns the display name for the value at the given index in Values.
        /// </summary>
        string GetFriendlyValueName(int valueIndex);
    }
}
