/*
 * Describes one day profile as a list of time zones, each switching to a tariff at a given hour
 * and minute, with copy, comparison and the value lists that bound each field.
 * TariffProfileDaykHelper sorts these zones and renders them as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Obbelix.Helpers.Model;
using Obbelix.Helpers;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public sealed class TariffProfileDay : TariffDay, IAssignable<TariffProfileDay>, IEquatable<TariffProfileDay>
    {
        /// <summary>
        /// A switch point; being a struct, it is held in the list by value, so editing one means
        /// replacing the list item.
        /// </summary>
        public struct TimeZone : IComparable<TimeZone>, IEquatable<TimeZone>
        {
            [XmlAttribute]
            public int Tariff;
            [XmlAttribute]
            public int Hour;
            [XmlAttribute]
            public int Minute;
            /// <summary>
            /// Sorts by time of day first, with Tariff only breaking ties between zones at the same
            /// minute.
            /// </summary>
            public int CompareTo(TimeZone other)
            {
                int o = Hour.CompareTo(other.Hour);
                if (o != 0)
                    return o;
                o = Minute.CompareTo(other.Minute);
                if (o != 0)
                    return o;
                return Tariff.CompareTo(other.Tariff);
            }
            public bool Equals(TimeZone other)
            {
                // Equality is defined through CompareTo, so it matches the sort order exactly.
                return CompareTo(other) == 0;
            }
            /// <summary>
            /// Tariff must be 0 to 3, Hour 0 to 23 and Minute 0 to 59, per the value lists below.
            /// </summary>
            public bool IsValid()
            {
                return TariffValues.ContainsValue(Tariff) && HourValues.ContainsValue(Hour) && MinuteValues.ContainsValue(Minute);
            }
        }

        [XmlArray]
        public readonly List<TimeZone> TimeZones = new List<TimeZone>();
        /// <summary>
        /// Copies DayId and the zone list contents; the readonly list instance itself stays the
        /// same.
        /// </summary>
        public void Assign(TariffProfileDay source)
        {
            DayId = source.DayId;
            TimeZones.ReFill(source.TimeZones);
        }
        public bool Equals(TariffProfileDay other)
        {
            // DayId is checked first, and list comparison is handed to DataHelper.ComapreLists.
            return DayId == other.DayId && DataHelper.ComapreLists(TimeZones, other.TimeZones);
        }
        /// <summary>
        /// Tariff is stored zero-based but labelled one-based, so value 0 shows as "Тариф 1".
        /// </summary>
        public static readonly NamedValue<int>[] TariffValues = Enumerable.Range(0, 4)
        .Select(i => new NamedValue<int>("Тариф " + (i + 1), i))
        .ToArray();
        /// <summary>
        /// Hours 0 to 23 and, below, minutes 0 to 59, both labelled with two digits such as "07".
        /// </summary>
        public static readonly NamedValue<int>[] HourValues = Enumerable.Range(0, 24)
        .Select(i => new NamedValue<int>(i.ToString("D2"), i))
        .ToArray();
        public static readonly NamedValue<int>[] MinuteValues = Enumerable.Range(0, 60)
        .Select(i => new NamedValue<int>(i.ToString("D2"), i))
        .ToArray();
    }
}
