/*
 * Turns a profile day's time zones into a sorted list and a compact one-line summary in which only
 * tariff changes appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Obbelix.Helpers;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public static class TariffProfileDaykHelper
    {
        /// <summary>
        /// Works on a copy, so the day's own TimeZones keep their order.
        /// </summary>
        public static List<TariffProfileDay.TimeZone> GetSortedTimeZones(this TariffProfileDay day)
        {
            var lst = new List<TariffProfileDay.TimeZone>(day.TimeZones);
            lst.Sort((TariffProfileDay.TimeZone a, TariffProfileDay.TimeZone b) => a.CompareTo(b));
            return lst;
        }
        /// <summary>
        /// Example: zones 07:00 tariff 0 and 23:00 tariff 1 give "00:00T2 07:00T1 23:00T2"; the
        /// last zone's tariff carries over midnight, and a zone repeating the previous tariff is
        /// skipped.
        /// </summary>
        public static string ToShortString(this TariffProfileDay day)
        {
            var tzs = day.GetSortedTimeZones();
            if (tzs.Count <= 0)
                return "Нет временных зон";
            var result = new List<string>();
            var firstTz = tzs.First();
            // -1 matches no tariff from 0 to 3, so the first zone is always printed when no
            // wrap-around entry comes before it.
            int prevValue = -1;
            void add(TariffProfileDay.TimeZone zone, bool zero = false)
            {
                int H = zone.Hour;
                int M = zone.Minute;
                if (zero)
                    H = M = 0;
                result.Add(string.Format("{0:D2}:{1:D2}T{2}", H, M, zone.Tariff + 1));
            }
            // When no zone starts at midnight, the last zone of the day still applies from 00:00,
            // so it is printed first with its time forced to zero.
            if ((firstTz.Hour != 0) || (firstTz.Minute != 0))
            {
                var lastTz = tzs.Last();
                prevValue = lastTz.Tariff;
                add(lastTz, zero: true);
            }
            foreach (var tz in tzs)
            {
                var value = tz.Tariff;
                if (prevValue != value)
                {
                    prevValue = value;
                    add(tz);
                }
            }
            return string.Join(" ", result);
        }
    }
}
