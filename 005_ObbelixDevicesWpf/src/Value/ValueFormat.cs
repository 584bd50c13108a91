using System;

namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>Формат данных для отображения с поддержкой сравнения.</summary>
    public abstract class ValueFormat
    {
        /// <summary>Отобразить данные с использованием формата.</summary>
        /// <param name="source">Данные.</param>
        /// <returns>Текст.</returns>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="source"/> равно <see langword="null"/>.</exception>
        public abstract string ToString(ValueData source);

        /// <summary>Создать данные из текста с заданным форматом.</summary>
        /// <param name="source">Текст.</param>
        /// <returns>Данные или <see langword="null"/>.</returns>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="source"/> равно <see langword="null"/>.</exception>
        public abstract bool FromString(string source, out ValueData dest);

        /// <summary>Создать данные из текста с заданным форматом.</summary>
        /// <param name="source">Текст.</param>
        /// <returns>Данные или <see langword="null"/>.</returns>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="source"/> равно <see langword="null"/>.</exception>
        public ValueData? FromString(string source)
        {
            // A text the format cannot parse gives null; only a null text throws.
            if (source == null) throw new ArgumentNullException("source");
            ValueData dest;
            if (!FromString(source, out dest)) return null;
            return dest;
        }

        /// <summary>Получить значение в виде объекта с заданным форматом.</summary>
        /// <param name="source">Данные.</param>
        /// <returns>Значение.</returns>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="source"/> равно <see langword="null"/>.</exception>
        public abstract object ToValue(ValueData source);

        /// <summary>Создать данные из значения с заданным форматом.</summary>
        /// <param name="source">Значение.</param>
        /// <param name="dest">Данные назначения.</param>
        /// <returns>Данные или <see langword="null"/>.</returns>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="source"/> равно <see langword="null"/>.</exception>
        public abstract bool FromValue(object source, out ValueData dest);

        /// <summary>Сравнить 2 значения.</summary>
        /// <param name="a">Первое значение.</param>
        /// <param name="b">Второе значение.</param>
        /// <returns><see langword="true"/> -  равны; <see langword="false"/> - не равны.</returns>
        public abstract bool Equals(ValueData a, ValueData b);

        /// <summary>Отобразить данные с использованием формата.</summary>
        /// <param name="source">Исходные данные.</param>
        /// <returns>Текстовые данные.</returns>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="source"/> равно <see langword="null"/>.</exception>
        public string ToString(object source)
        {
            // FromValue throws on a null source, so null never reaches the null return; that
            // return covers values the format rejects.
            ValueData? data = FromValue(source);
            if (data == null) return null;
            return ToString(data.Value);
        }

        /// <summary>Создать данные из значения с заданным форматом.</summary>
        /// <param name="source">Значение.</param>
        /// <returns>Данные или <see langword="null"/>.</returns>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="source"/> равно <see langword="null"/>.</exception>
        public ValueData? FromValue(object source)
        {
            // Rejected values give null here, while ValueData.FromValue throws for the same case.
            if (source == null) throw new ArgumentNullException("source");
            ValueData dest;
            if (!FromValue(source, out dest)) return null;
            return dest;
        }

        /// <summary>Создать данные по типу.</summary>
        /// <returns>Данные.</returns>
        public virtual ValueData NewData()
        {
            // Gives a primitive with all bits zero; derived formats may return another starting
            // value.
            return new ValueData();
        }

        /// <summary>Тип объекта.</summary>
        public abstract Type Type { get; }
    }
}
