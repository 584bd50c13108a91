using System;
using System.ComponentModel;

namespace Obbelix.Helpers
{
    /// <summary>
    /// Months of the year numbered as DateTime.Month (January = 1).
    /// </summary>
    public enum MonthKind
    {
        [Description("январь")]
        January = 1,
        [Description("февраль")]
        February,
        [Description("март")]
        March,
        [Description("апрель")]
        April,
        [Description("май")]
        May,
        [Description("июнь")]
        June,
        [Description("июль")]
        July,
        [Description("август")]
        August,
        [Description("сентябрь")]
        September,
        [Description("октябрь")]
        October,
        [Description("ноябрь")]
        November,
        [Description("декабрь")]
        December
    }

    public static class MonthKindExtension
    {
        /// <summary>
        /// Month name in lower case; callers raise the first letter where needed.
        /// </summary>
        public static string GetFriendlyName(this MonthKind month)
        {
            return EnumHelper<MonthKind>.FriendlyName(month);
        }

        /// <summary>
        /// Largest number of days the month can have, so February gives 29.
        /// </summary>
        public static int GetDayCount(this MonthKind month)
        {
            // 2000 is a leap year.
            return DateTime.DaysInMonth(2000, (int)month);
        }
    }
}
