using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>
    /// Содержит логику для работы с типом значений "Варианты", когда из списка выбирается одинственный допустимый вариант.
    /// </summary>
    public interface IValueFormatVariants : IValueFormatCollection, IValueFormatCompare
    {
        /// <summary>
        /// True, если поддерживается только одно значение из списка; false, если любое количество из списка; 
        /// </summary>
        bool IsExclusive { get; }
    }
}
