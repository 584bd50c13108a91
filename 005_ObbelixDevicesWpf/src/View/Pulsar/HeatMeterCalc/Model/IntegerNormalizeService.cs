using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    /// <summary>
    /// Сервис для нормализации значения для свойств типа long
    /// </summary>
    public class IntegerNormalizeService : INormalizeService<long, IntegerValueFormat>
    {
        /// <summary>
        /// Попытка нормализовать значение,
        /// полученное в результате его преобразования из объекта конструктора виджетов в строку
        /// Если успешно, то возвращается true,
        /// </summary>
        /// <param name="value">значение, которое надо преобразовать</param>
        /// <param name="format">формат значения</param>
        /// <param name="normalize">Если true - нормализованное значение
        /// Если false - 0</param>
        public bool TryNormalize(string value, IntegerValueFormat format, out long normalize)
        {
            // Zero is returned through the out parameter whenever the method returns false.
            normalize = 0;
            // Если значение не получилось привести к формату формата, то вернуть false
            if (!format.FromString(value ?? string.Empty, out ValueData data)) return false;

            // A parsed value that normalization moves, for example one outside the range, fails
            // the comparison below and is rejected.
            normalize = format.Range.Normalize(format, data).Signed;
            // Если изначальное значение не равно нормализованному, то вернуть false.
            return data.Signed == normalize;
        }
    }
}
