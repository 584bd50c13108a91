/*
 * Extension methods that treat each ArchiveType as a fixed calendar step. GetGroup picks the unit
 * (minutes, hours, days, months or years), GetParts gives the count of units, and every other
 * method combines these two. Shift, Increment and Decrement move a time by whole steps. Floor and
 * Celling snap a time to step boundaries counted from midnight, the first of the month or January,
 * and ToJd turns a time into an integer count. A value missing from the switches throws
 * ArgumentOutOfRangeException, so a new ArchiveType must be added to both GetGroup and GetParts.
 */
using System;

namespace Obbelix.Helpers
{
    public static class ArchiveTypeHelper
    {
        public static string GetDescription(this ArchiveType type)
        {
            // Display text comes from EnumHelper's friendly name for the value.
            return EnumHelper<ArchiveType>.FriendlyName(type);
        }
        public static ArchiveGroup GetGroup(this ArchiveType type)
        {
            switch (type)
            {
                case ArchiveType.Minute1:
                case ArchiveType.Minute2:
                case ArchiveType.Minute3:
                case ArchiveType.Minute4:
                case ArchiveType.Minute5:
                case ArchiveType.Minute6:
                case ArchiveType.Minute10:
                case ArchiveType.Minute12:
                case ArchiveType.Minute15:
                case ArchiveType.Minute20:
                case ArchiveType.Minute30:
                    return ArchiveGroup.Minutes;
                case ArchiveType.Hour1:
                case ArchiveType.Hour2:
                case ArchiveType.Hour3:
                case ArchiveType.Hour4:
                case ArchiveType.Hour6:
                case ArchiveType.Hour8:
                case ArchiveType.Hour12:
                    return ArchiveGroup.Hours;
                case ArchiveType.Day1:
                    return ArchiveGroup.Days;
                case ArchiveType.Month1:
                case ArchiveType.Month2:
                case ArchiveType.Month3:
                case ArchiveType.Month4:
                case ArchiveType.Month6:
                    return ArchiveGroup.Months;
                case ArchiveType.Year1:
                    return ArchiveGroup.Years;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }
        /// <summary>
        /// Returns the number of group units in one step, so Hour6 gives 6 and Minute15 gives 15;
        /// Day1 and Year1 give 1.
        /// </summary>
        public static int GetParts(this ArchiveType type)
        {
            switch (type)
            {
                case ArchiveType.Minute1:
                    return 1;
                case ArchiveType.Minute2:
                    return 2;
                case ArchiveType.Minute3:
                    return 3;
                case ArchiveType.Minute4:
                    return 4;
                case ArchiveType.Minute5:
                    return 5;
                case ArchiveType.Minute6:
                    return 6;
                case ArchiveType.Minute10:
                    return 10;
                case ArchiveType.Minute12:
                    return 12;
                case ArchiveType.Minute15:
                    return 15;
                case ArchiveType.Minute20:
                    return 20;
                case ArchiveType.Minute30:
                    return 30;

                case ArchiveType.Hour1:
                    return 1;
                case ArchiveType.Hour2:
                    return 2;
                case ArchiveType.Hour3:
                    return 3;
                case ArchiveType.Hour4:
                    return 4;
                case ArchiveType.Hour6:
                    return 6;
                case ArchiveType.Hour8:
                    return 8;
                case ArchiveType.Hour12:
                    return 12;

                case ArchiveType.Day1:
                    return 1;

                case ArchiveType.Month1:
                    return 1;
                case ArchiveType.Month2:
                    return 2;
                case ArchiveType.Month3:
                    return 3;
                case ArchiveType.Month4:
                    return 4;
                case ArchiveType.Month6:
                    return 6;

                case ArchiveType.Year1:
                    return 1;

                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }
        /// <summary>
        /// Converts a step to minutes through its group: Hour4 gives 4 * 60 = 240 and Day1 gives
        /// 1440. Months and years have no fixed length, so those groups return 0.
        /// </summary>
        public static int GetMinutes(this ArchiveType type)
        {
            switch (GetGroup(type))
            {
                case ArchiveGroup.Minutes:
                    return GetParts(type);
                case ArchiveGroup.Hours:
                    return GetParts(type) * 60;
                case ArchiveGroup.Days:
                    return GetParts(type) * 60 * 24;
                case ArchiveGroup.Months:
                case ArchiveGroup.Years:
                    return 0;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        public static DateTime Shift(this ArchiveType type, DateTime datetime, int dx)
        {
            // dx counts steps, so it is first scaled to units: Increment on Month3 adds 3 months
            // and Decrement on Minute15 subtracts 15 minutes. AddMonths clamps the day to the
            // target month's length, so Month1 after 31 January lands on the last day of February.
            dx *= type.GetParts();
            switch (GetGroup(type))
            {
                case ArchiveGroup.Minutes:
                    return datetime.AddMinutes(dx);
                case ArchiveGroup.Hours:
                    return datetime.AddHours(dx);
                case ArchiveGroup.Days:
                    return datetime.AddDays(dx);
                case ArchiveGroup.Months:
                    return datetime.AddMonths(dx);
                case ArchiveGroup.Years:
                    return datetime.AddYears(dx);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Moves one step forward; Celling uses it to reach the next boundary.
        /// </summary>
        public static DateTime Increment(this ArchiveType type, DateTime datetime)
        {
            return Shift(type, datetime, 1);
        }
        public static DateTime Decrement(this ArchiveType type, DateTime datetime)
        {
            return Shift(type, datetime, -1);
        }
        /// <summary>
        /// Integer division truncates the group's field to a multiple of the step and zeroes every
        /// finer field: Minute15 at 10:37:45 gives 10:30:00, and Hour8 at 17:20 gives 16:00. The
        /// new DateTime is built without a Kind, so it is always Unspecified whatever the input
        /// was.
        /// </summary>
        public static DateTime Floor(this ArchiveType type, DateTime datetime)
        {
            int step = GetParts(type);
            switch (GetGroup(type))
            {
                case ArchiveGroup.Minutes:
                    return new DateTime(datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute / step * step, 0);
                case ArchiveGroup.Hours:
                    return new DateTime(datetime.Year, datetime.Month, datetime.Day, datetime.Hour / step * step, 0, 0);
                case ArchiveGroup.Days:
                    return new DateTime(datetime.Year, datetime.Month, datetime.Day / step * step, 0, 0, 0);
                case ArchiveGroup.Months:
                    // Periods start in January, e.g. Month3 in February gives 1 January.
                    return new DateTime(datetime.Year, (datetime.Month - 1) / step * step + 1, 1, 0, 0, 0);
                case ArchiveGroup.Years:
                    return new DateTime(datetime.Year / step * step, 1, 1, 0, 0, 0);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Checks whether datetime already sits on a boundary. If any finer field is non-zero, or
        /// the group's field is not a multiple of the step, it moves one step forward and then
        /// floors. Minute15 at 10:07:00 goes to 10:22 and then floors to 10:15; at 10:15:00 nothing
        /// is flagged and Floor returns 10:15 unchanged.
        /// </summary>
        public static DateTime Celling(this ArchiveType type, DateTime datetime)
        {
            int step = GetParts(type);
            // Non-zero seconds put the time past a boundary in every group, so the check starts
            // from them.
            bool up = datetime.Second > 0;
            switch (GetGroup(type))
            {
                case ArchiveGroup.Minutes:
                    if (datetime.Minute % step > 0)
                    {
                        up = true;
                    }
                    break;
                case ArchiveGroup.Hours:
                    if (datetime.Minute > 0 || datetime.Hour % step > 0)
                    {
                        up = true;
                    }
                    break;
                case ArchiveGroup.Days:
                    if (datetime.Minute > 0 || datetime.Hour > 0 || datetime.Day % step > 0)
                    {
                        up = true;
                    }
                    break;
                case ArchiveGroup.Months:
                    // Months are counted from January, as in Floor: Month3 boundaries are months
                    // 1, 4, 7 and 10, so (Month - 1) % 3 flags February.
                    if (datetime.Minute > 0 || datetime.Hour > 0 || datetime.Day > 1 || (datetime.Month - 1) % step > 0)
                    {
                        up = true;
                    }
                    break;
                case ArchiveGroup.Years:
                    if (datetime.Minute > 0 || datetime.Hour > 0 || datetime.Day > 1 || datetime.Month > 1 || datetime.Year % step > 0)
                    {
                        up = true;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (up)
            {
                datetime = Increment(type, datetime);
            }
            return Floor(type, datetime);
        }
        /// <summary>
        /// A base that compares greater than type in enum order is rejected. A base whose group is
        /// lower than type's group is accepted at once. Within the same group, type's step must be
        /// a whole multiple of the base step: Minute15 passes with Minute5 (15 % 5 == 0) but not
        /// with Minute10 (15 % 10 == 5).
        /// </summary>
        public static bool CanImitateFrom(this ArchiveType type, ArchiveType baseType)
        {
            if (baseType > type)
            {
                return false;
            }
            ArchiveGroup groupType = type.GetGroup();
            if (baseType.GetGroup() < groupType)
            {
                return true;
            }
            int varType = type.GetParts();
            int varBaseType = baseType.GetParts();
            return varType % varBaseType == 0;
        }
        /// <summary>
        /// Maps a time to an integer counted from the year 2000. The Years and Months groups count
        /// directly from the year and month. Year1 gives (Year - 2000) * 12, the same value Month1
        /// gives for January of that year. Month3 in May 2005 gives 5 * 4 + (5 - 1) / 3 = 21.
        /// </summary>
        public static int ToJd(this ArchiveType type, DateTime datetime)
        {
            ArchiveGroup group = GetGroup(type);
            int step = type.GetParts();
            int y = datetime.Year - 2000;
            if (group == ArchiveGroup.Years)
            {
                return y * (12 / step);
            }
            if (group == ArchiveGroup.Months)
            {
                return y * (12 / step) + (datetime.Month - 1) / step;
            }
            // These lines follow the well-known March-based day-number formula. January and
            // February get a = 1 and become months 10 and 11 of the previous year, so a leap day
            // falls at the end of the counted year. y3 >> 2 equals y3 / 4 for the positive years
            // used here.
            int a = (14 - datetime.Month) / 12;
            int y2 = datetime.Month + 12 * a - 3;
            int y3 = y + 2000 + 4800 - a;
            int jd = 365 * y3;
            jd += datetime.Day + ((153 * y2 + 2) / 5) - (y3 / 100) + (y3 / 400) + (y3 >> 2);
            // A fixed offset is subtracted from the day count; the Days group then returns that
            // count divided by the step.
            jd -= 2483590;
            if (group == ArchiveGroup.Days)
            {
                return jd / step;
            }
            // For hours and minutes the day count is widened to hours and then to minutes, each
            // time adding the time's field divided by the step; for example, Hour1 returns days *
            // 24 + Hour.
            jd *= 24;
            if (group == ArchiveGroup.Hours)
            {
                return jd + datetime.Hour / step;
            }
            jd += datetime.Hour;
            jd *= 60;
            if (group == ArchiveGroup.Minutes)
            {
                return jd + datetime.Minute / step;
            }
            // Reached only for a group outside the five handled above.
            throw new ArgumentOutOfRangeException("type");
        }
    }
}
