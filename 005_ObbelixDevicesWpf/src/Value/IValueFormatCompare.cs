using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>
    /// Содержит логику для сравнения значений
    /// </summary>
    public interface IValueFormatCompare
    {
        /// <returns>
        /// Больше 0 - <paramref name="a"/> больше, чем <paramref name="b"/>.
        /// Меньше 0 - <paramref name="b"/> больше, чем <paramref name="a"/>.
        /// 0 - <paramref name="a"/> равно <paramref name="b"/>.
        /// </returns>
        int Compare(ValueData a, ValueData b);
    }
}
