/*
 * Extension checks on TariffDate: one tests that every field holds an allowed value, and the other
 * two test whether the date is made only of wildcard markers, strictly or loosely.
 */
using System;
using System.Linq;
using Obbelix.Helpers;
using System.Xml.Serialization;
using System.Xml.Schema;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public static class TariffDateHelper
    {
        /// <summary>
        /// Year must be one of TariffYear.Values (the Any marker or an offset 0 to 99), and the
        /// other three fields must be declared members of their enums.
        /// </summary>
        public static bool IsValid(this TariffDate date)
        {
            return
            (
                TariffYear.Values.ContainsValue(date.Year)
                && EnumHelper<TariffMonth>.Values.Contains(date.Month)
                && EnumHelper<TariffDayOfWeek>.Values.Contains(date.DayOfWeek)
                && EnumHelper<TariffDayOfMonth>.Values.Contains(date.DayOfMonth)
            );
        }
        /// <summary>
        /// True only when every field is its plain any-marker; SummerTime, WinterTime, LastDay or
        /// LastLastDay make it false.
        /// </summary>
        public static bool IsAllNotSpecified(this TariffDate date)
        {
            return
            (
                (date.Year == TariffYear.Any)
                && (date.Month == TariffMonth.Any)
                && (date.DayOfWeek == TariffDayOfWeek.Every)
                && (date.DayOfMonth == TariffDayOfMonth.Any)
            );
        }
        /// <summary>
        /// Looser than IsAllNotSpecified: month may also be a daylight-saving marker and day of
        /// month a last-day marker, so every date passing IsAllNotSpecified passes here too.
        /// </summary>
        public static bool IsAllWildcards(this TariffDate date)
        {
            return
            (
                (date.Year == TariffYear.Any)
                && (date.DayOfWeek == TariffDayOfWeek.Every)
                && (
                    (date.Month == TariffMonth.Any)
                    || (date.Month == TariffMonth.SummerTime)
                    || (date.Month == TariffMonth.WinterTime)
                )
                && (
                    (date.DayOfMonth == TariffDayOfMonth.Any)
                    || (date.DayOfMonth == TariffDayOfMonth.LastDay)
                    || (date.DayOfMonth == TariffDayOfMonth.LastLastDay)
                )
            );
        }
    }
}
