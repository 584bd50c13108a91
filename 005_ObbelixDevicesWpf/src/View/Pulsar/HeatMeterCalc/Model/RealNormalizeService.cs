using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    /// <summary>
    /// Сервис для нормализации значения для свойств типа double
    /// </summary>
    public class RealNormalizeService : INormalizeService<double, RealValueFormat>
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
        public bool TryNormalize(string value, RealValueFormat format, out double normalize)
        {
            // Zero is the out value on every failed path, including a value that was parsed but
            // then changed by normalization.
            normalize = 0;

            // Если значение не получилось привести к формату формата, то вернуть false
            if (!format.FromString(value ?? string.Empty, out ValueData data)) return false;

            // The input is forced into the format's range. A value outside the range comes back
            // changed, which makes the final comparison fail.
            normalize = format.Range.Normalize(format, data).Real;
            // Округление с учетом дробной части описанной в формате
            // иначе значение, попадающее в поле ввода, округляется
            // к байтам и результат округлирования снова попадает в поле ввода
            // в результате возникает следующее: 
            // 1) мерцает поле ввода;
            // 2) курсор сбрасывается;
            if (format.FractionRank.HasValue)
                normalize = Math.Round(normalize, format.FractionRank.Value);
            // Если изначальное значение не равно нормализованному, то вернуть false.
            return data.Real == normalize;
        }
    }
}
