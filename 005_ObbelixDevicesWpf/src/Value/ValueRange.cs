using System;

namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>Описание диапазона данных.</summary>
    public sealed class ValueRange
    {
        public ValueRange(
            ValueData? minimum = null,
            ValueData? maximum = null,
            ValueData? discrete = null)
        {
            Minimum = minimum;
            Maximum = maximum;
            Discrete = discrete;
        }

        /// <summary>Минимум.</summary>
        public ValueData? Minimum { get; private set; }

        /// <summary>Максимум.</summary>
        public ValueData? Maximum { get; private set; }

        /// <summary>Точность.</summary>
        public ValueData? Discrete { get; private set; }

        /// <summary>Диапазон задан полностью.</summary>
        public bool IsFull
        {
            // Discrete alone does not make a range full; both bounds are needed.
            get { return Minimum != null && Maximum != null; }
        }

        /// <summary>Возможно отслеживать значения из диапазона по границам и точности.</summary>
        public bool IsCanTrack
        {
            // Tracking needs both bounds and the step.
            get { return IsFull && Discrete != null; }
        }

        /// <summary>Проверить диапазон.</summary>
        /// <param name="format">Формат данных для сравнения.</param>
        /// <returns>Значение диапазона корректно.</returns>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="format"/> равно <see langword="null"/>.</exception>
        public bool Validate(IValueFormatCompare format)
        {
            if (format == null) throw new ArgumentNullException("format");
            // Equal bounds fail, so a range must have at least two distinct points; a half-open
            // range is always valid.
            if (Minimum != null && Maximum != null)
                return format.Compare(Minimum.Value, Maximum.Value) < 0;
            return true;
        }

        /// <summary>Проверить диапазон на вхождение значения.</summary>
        /// <param name="format">Формат данных для сравнения.</param>
        /// <param name="value">Значение.</param>
        /// <returns>Значение находится в диапазоне.</returns>
        public bool Check(IValueFormatCompare format, ValueData value)
        {
            // Bounds are inclusive: a value equal to Minimum or Maximum passes. A null format is
            // not checked here.
            if (Minimum != null && format.Compare(value, Minimum.Value) < 0) return false;
            if (Maximum != null && format.Compare(value, Maximum.Value) > 0) return false;
            return true;
        }

        /// <summary>Нормализовать значение по диапазону.</summary>
        /// <param name="format">Формат данных для сравнения.</param>
        /// <param name="value">Значение для нормализации.</param>
        /// <returns>Скорректированное значение.</returns>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="format"/> равно <see langword="null"/>.</exception>
        public ValueData Normalize(IValueFormatCompare format, ValueData value)
        {
            // Clamps to the nearest bound, so with bounds 0 and 100, -5 becomes 0 and 120 becomes
            // 100; Discrete is not applied.
            if (Minimum != null && format.Compare(value, Minimum.Value) < 0) return Minimum.Value;
            if (Maximum != null && format.Compare(value, Maximum.Value) > 0) return Maximum.Value;
            return value;
        }
    }
}
