/*
 * Holds a year of special days for the legacy tariff model as months of day models, tracks which
 * days carry a kind, and marks weekends as holidays for a chosen year. Days report kind changes
 * back through UsedDaysChanged, and the 32-day cap in SpecialDayModel reads UsedDays. Assign,
 * Equals and the XML load and save all work on the used days, found by month number and day
 * number. Holiday flags are not written to XML; they follow from HolidayYear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers.Model;
using Obbelix.Helpers;
using System.Xml.Serialization;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy
{
    public sealed class SpecialYearModel : BaseViewModel, IAssignable<SpecialYearModel>, IEquatable<SpecialYearModel>, IXmlStorageObject
    {
        public SpecialMonthModel[] Months { get; private set; }
        /// <summary>
        /// Months follow the order of EnumHelper&lt;MonthKind&gt;.Values, while lookups elsewhere
        /// use (int)kind - 1 as the index, so that order must match the enum's numbering from 1.
        /// HolidayYear is set last, once all days exist, to mark weekends.
        /// </summary>
        public SpecialYearModel()
        {
            var months = EnumHelper<MonthKind>.Values;
            Months = new SpecialMonthModel[months.Length];
            for (int i = 0; i < Months.Length; i++)
                Months[i] = new SpecialMonthModel(this, months[i]);
            HolidayYear = DateTime.Now.Year.ToString();
        }
        private string holidayYear;
        public string HolidayYear
        {
            get { return holidayYear; }
            set
            {
                // Null becomes empty and whitespace is trimmed before comparing, so " 5 " and "5"
                // count as the same year.
                value = value ?? string.Empty;
                value = value.Trim();
                if (holidayYear == value)
                    return;
                holidayYear = value;
                DoPropertyChanged("HolidayYear");
                int year;
                // Text that is not a year from 1 to 2099, such as "abc" or "0", clears every
                // holiday flag instead of throwing.
                if ((int.TryParse(value, out year) == false) || (year <= 0) || (year > 2099))
                {
                    foreach (var m in Months)
                        foreach (var d in m.Days)
                            d.Holiday = false;
                    return;
                }
                for (int i = 0; i < Months.Length; i++)
                {
                    var m = Months[i];
                    // Month i of the array is treated as calendar month i + 1, so each month's
                    // Days must hold at least DaysInMonth entries.
                    int count = DateTime.DaysInMonth(year, i + 1);
                    for (int j = 0; j < count; j++)
                    {
                        var dayOfWeek = new DateTime(year, i + 1, j + 1).DayOfWeek;
                        // Only Saturdays and Sundays become holidays; any flag set by hand is
                        // overwritten.
                        m.Days[j].Holiday = (dayOfWeek == DayOfWeek.Sunday) || (dayOfWeek == DayOfWeek.Saturday);
                    }
                }
            }
        }
        /// <summary>
        /// Built fresh on each read, in month order then day order; Equals depends on that order to
        /// compare days pairwise.
        /// </summary>
        public IList<SpecialDayModel> UsedDays
        {
            get
            {
                return
                (
                    from m in Months
                    from d in m.Days
                    where d.Kind != null
                    select d
                )
                .ToList();
            }
        }
        public void Clear()
        {
            // Iterates a snapshot list, so clearing kinds during the loop does not disturb it.
            foreach (var d in UsedDays)
                d.Kind = null;
        }
        public void Assign(SpecialYearModel source)
        {
            // Clearing first drops the used count to zero, so copying the source days starts well
            // below the 32-day cap.
            Clear();
            foreach (var d in source.UsedDays)
                Months[(int)d.Parent.Kind - 1].Days[d.Number - 1].Kind = d.Kind;
            // Assigned last, which recomputes the weekend holiday flags for the copied year.
            HolidayYear = source.HolidayYear;
        }
        public bool Equals(SpecialYearModel other)
        {
            if (object.ReferenceEquals(other, null))
                return false;
            if (object.Equals(other, this))
                return true;
            // Holiday flags are not compared directly; equal HolidayYear text yields equal flags.
            if (HolidayYear != other.HolidayYear)
                return false;
            var lA = UsedDays.ToArray();
            var lB = other.UsedDays.ToArray();
            if (lA.Length != lB.Length)
                return false;
            for (int i = 0; i < lA.Length; i++)
            {
                var a = lA[i];
                var b = lB[i];
                // Days match only with the same kind, day number and month.
                if ((a.Kind != b.Kind) || (a.Number != b.Number) || (a.Parent.Kind != b.Parent.Kind))
                    return false;
            }
            return true;
        }
        public void UsedDaysChanged()
        {
            DoPropertyChanged("UsedDays");
        }
        private const string ELEMENT_DAY = "Day";
        private const string ATTRIBUTE_MONTH = "Month";
        private const string ATTRIBUTE_DAY = "Value";
        private const string ATTRIBUTE_KIND = "Kind";
        void IXmlStorageObject.LoadFromXmlElementNotify(XmlElement element)
        {
            // Loading replaces all kinds; HolidayYear and the holiday flags are left as they are.
            Clear();
            foreach (XmlElement ee in element.GetChildElements(ELEMENT_DAY))
            {
                XmlAttribute monthAttribute = ee.FindChildAttribute(ATTRIBUTE_MONTH);
                if (monthAttribute == null)
                    continue;
                MonthKind month;
                // Any Day element with a missing or unparsable Month, Value or Kind attribute is
                // skipped rather than failing the load.
                if ((Enum.TryParse<MonthKind>(monthAttribute.InnerText ?? string.Empty, out month) == false))
                    continue;
                var m = Months[(int)month - 1];
                XmlAttribute dayAttribute = ee.FindChildAttribute(ATTRIBUTE_DAY);
                if (dayAttribute == null)
                    continue;
                int day;
                if ((int.TryParse(dayAttribute.InnerText ?? string.Empty, out day)) == false)
                    continue;
                // Value is one-based in XML; after the decrement it indexes Days, and days past
                // the month's length, such as Value 31 in a 30-day month, are skipped.
                day--;
                if ((day < 0) || (day >= m.Days.Length))
                    continue;
                var d = m.Days[day];
                XmlAttribute kindAttribute = ee.FindChildAttribute(ATTRIBUTE_KIND);
                if (kindAttribute == null)
                    continue;
                DayKind kind;
                if ((Enum.TryParse<DayKind>(kindAttribute.InnerText ?? string.Empty, out kind) == false))
                    continue;
                // Goes through the Kind setter, so the 32-day cap and change notifications apply
                // during load.
                d.Kind = kind;
            }
        }
        void IXmlStorageObject.SaveToXmlElementNotify(XmlElement element)
        {
            var lst = UsedDays;
            foreach (var d in lst)
            {
                var ee = element.CreateChildElement(ELEMENT_DAY);
                // Writes the one-based day number, the month's enum name and the kind's name, the
                // same form LoadFromXmlElementNotify reads back.
                ee.CreateChildAttribute(ATTRIBUTE_DAY).InnerText = d.Number.ToString();
                ee.CreateChildAttribute(ATTRIBUTE_MONTH).InnerText = d.Parent.Kind.ToString();
                ee.CreateChildAttribute(ATTRIBUTE_KIND).InnerText = d.Kind.ToString();
            }
        }
    }
}
