/*
 * Represents a unit of measurement as a display name, with a catalog of shared static instances
 * grouped by quantity, from energy and power through time and pressure to volume. Equality is not
 * overridden, so two units match by Equals only when they are the same object. A new ValueUnit
 * built with a catalog name is a distinct unit. ToString returns the name, which ParamDataInfo
 * shows inside brackets.
 */
using System;

namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>Единица измерения параметра.</summary>
    public sealed class ValueUnit
    {
        /// <summary>
        /// Null names are rejected, but an empty name is allowed; ValueUnit.Empty uses one.
        /// </summary>
        public ValueUnit(String name)
        {
            if (name == null) throw new ArgumentNullException("name");
            // The name is kept as given, without trimming, so it appears verbatim wherever the
            // unit is printed.
            Name = name;
        }

        /// <summary>Название.</summary>
        public String Name { get; private set; }

        /// <summary>
        /// Returns the name unchanged, so ValueUnit.Empty prints as an empty string.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #region ValueUnit

        /// <summary>Не определена.</summary>
        public static readonly ValueUnit Empty = new ValueUnit(String.Empty);

        #endregion

        #region Энергия

        /// <summary>кВар•ч</summary>
        public static readonly ValueUnit KWarH = new ValueUnit("кВар•ч");

        /// <summary>кВт•ч</summary>
        public static readonly ValueUnit KWattH = new ValueUnit("кВт•ч");

        /// <summary>МВт•ч</summary>
        public static readonly ValueUnit МWattH = new ValueUnit("МВт•ч");

        /// <summary>МДж</summary>
        public static readonly ValueUnit Megajoules = new ValueUnit("МДж");

        /// <summary>ГДж</summary>
        public static readonly ValueUnit Gigajoules = new ValueUnit("ГДж");

        /// <summary>ккал</summary>
        public static readonly ValueUnit Kilocalorie = new ValueUnit("ккал");

        /// <summary>Мкал</summary>
        public static readonly ValueUnit Megacalorie = new ValueUnit("Мкал");

        /// <summary>Гкал</summary>
        public static readonly ValueUnit Gigacalorie = new ValueUnit("Гкал");

        #endregion

        #region Мощность

        /// <summary>кВар</summary>
        public static readonly ValueUnit KWar = new ValueUnit("кВар");

        /// <summary>кВт</summary>
        public static readonly ValueUnit KWatt = new ValueUnit("кВт");

        /// <summary>вар</summary>
        public static readonly ValueUnit War = new ValueUnit("вар");

        /// <summary>В•А</summary>
        public static readonly ValueUnit WA = new ValueUnit("В•А");

        /// <summary>Вт</summary>
        public static readonly ValueUnit Watt = new ValueUnit("Вт");

        #endregion

        #region Напряжение

        /// <summary>В</summary>
        public static readonly ValueUnit Volt = new ValueUnit("В");

        /// <summary>мВ</summary>
        public static readonly ValueUnit Millivolt = new ValueUnit("мВ");

        #endregion

        #region Ток

        /// <summary>А</summary>
        public static readonly ValueUnit Amp = new ValueUnit("А");

        #endregion

        #region Температура

        /// <summary>°C</summary>
        public static readonly ValueUnit Celsius = new ValueUnit("°C");

        #endregion

        #region Частота

        /// <summary>Гц</summary>
        public static readonly ValueUnit Freq = new ValueUnit("Гц");

        #endregion

        #region Угол

        /// <summary>°</summary>
        public static readonly ValueUnit Degree = new ValueUnit("°");

        #endregion

        #region Проценты

        /// <summary>%</summary>
        public static readonly ValueUnit Percent = new ValueUnit("%");

        #endregion

        #region Расход

        /// <summary>м³</summary>
        public static readonly ValueUnit CubicMeter = new ValueUnit("м³");

        /// <summary>м³/ч</summary>
        public static readonly ValueUnit CubicMeterPerHour = new ValueUnit("м³/ч");

        #endregion

        #region Время

        /// <summary>сек</summary>
        public static readonly ValueUnit Second = new ValueUnit("сек");

        /// <summary>мС</summary>
        public static readonly ValueUnit Millisecond = new ValueUnit("мС");

        /// <summary>мин</summary>
        public static readonly ValueUnit Minute = new ValueUnit("мин");

        /// <summary>час</summary>
        public static readonly ValueUnit Hour = new ValueUnit("час");

        /// <summary>мес</summary>
        public static readonly ValueUnit Month = new ValueUnit("мес");

        #endregion

        #region Давление

        /// <summary>МПа</summary>
        public static readonly ValueUnit MegaPascal = new ValueUnit("МПа");

        /// <summary>бар</summary>
        public static readonly ValueUnit Bar = new ValueUnit("Бар");

        /// <summary>кгс/см²</summary>
        public static readonly ValueUnit KilogramForcePerSquareCentimetre = new ValueUnit("кгс/см²");

        #endregion

        #region Вес импульса

        /// <summary>м³/имп</summary>
        public static readonly ValueUnit CubicMeterPerPulse = new ValueUnit("м³/имп");

        /// <summary>л/имп.</summary>
        public static readonly ValueUnit LitersPerPulse = new ValueUnit("л/имп.");

        #endregion

        #region Вес

        /// <summary>т</summary>
        public static readonly ValueUnit Ton = new ValueUnit("т");

        /// <summary>т/ч</summary>
        public static readonly ValueUnit TonePerHour = new ValueUnit("т/ч");

        #endregion

        #region Объем

        /// <summary>л</summary>
        public static readonly ValueUnit Liters = new ValueUnit("л");

        #endregion
    }
}
