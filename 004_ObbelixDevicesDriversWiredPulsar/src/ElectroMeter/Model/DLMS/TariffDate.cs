/*
 * Represents a DLMS tariff date whose four fields can each hold a concrete value or a wildcard
 * marker, with value equality, ordering and a compact text form. TariffDateHelper checks these
 * fields against their allowed values.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public struct TariffDate : IEquatable<TariffDate>, IComparable<TariffDate>
    {
        [XmlAttribute]
        public int Year;
        [XmlAttribute]
        public TariffMonth Month;
        [XmlAttribute]
        public TariffDayOfWeek DayOfWeek;
        [XmlAttribute]
        public TariffDayOfMonth DayOfMonth;
        /// <summary>
        /// Year stays 0, which is the first concrete year in TariffYear.Values (labelled 2000), not
        /// the TariffYear.Any marker.
        /// </summary>
        public static readonly TariffDate Default = new TariffDate
        {
            Month = TariffMonth.January,
            DayOfWeek = TariffDayOfWeek.Every,
            DayOfMonth = TariffDayOfMonth.DayOne
        };
        public bool Equals(TariffDate other)
        {
            return (Year == other.Year)
            && (Month == other.Month)
            && (DayOfWeek == other.DayOfWeek)
            && (DayOfMonth == other.DayOfMonth);
        }
        /// <summary>
        /// Orders by Year, then Month, then DayOfWeek, then DayOfMonth, so DayOfWeek ranks before
        /// DayOfMonth even though ToString prints it last.
        /// </summary>
        public int CompareTo(TariffDate other)
        {
            int r = Year.CompareTo(other.Year);
            if (r != 0)
                return r;
            r = Month.CompareTo(other.Month);
            if (r != 0)
                return r;
            r = DayOfWeek.CompareTo(other.DayOfWeek);
            if (r != 0)
                return r;
            return DayOfMonth.CompareTo(other.DayOfMonth);
        }
        public override bool Equals(object obj)
        {
            if ((obj == null) || (obj is TariffDate) == false)
                return false;
            return Equals((TariffDate)obj);
        }
        /// <summary>
        /// XOR of the field hashes keeps hashing consistent with Equals, since equal dates always
        /// give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return Year.GetHashCode() ^ Month.GetHashCode() ^ DayOfWeek.GetHashCode() ^ DayOfMonth.GetHashCode();
        }
        public override string ToString()
        {
            // Year is stored as an offset, so Year 7 with month 3, day of month 15 and weekday 2
            // prints "2007.3.15 2".
            return string.Format("{0:D4}.{1}.{2} {3}", Year + 2000, (int)Month, (int)DayOfMonth, (int)DayOfWeek);
        }
    }
}
