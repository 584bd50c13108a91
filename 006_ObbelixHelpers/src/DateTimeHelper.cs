/*
 * Maps a timestamp to an archive period according to which of its fields are non-zero, and
 * shortens a delay by the time elapsed since a start moment.
 */
using System;

namespace Obbelix.Helpers
{
    public static class DateTimeHelper
    {
        public const string DATETIME_FORMAT = "dd.MM.yy HH:mm:ss";

        /// <summary>
        /// Checks run from the finest field to the coarsest: 10:00:00 gives Hour1, midnight on the
        /// 3rd gives Day1 and midnight on the 1st gives Month1. Minutes test 2 before 3 and 5, so
        /// :06 is Minute2, :15 is Minute3 and :07 is null.
        /// </summary>
        public static ArchiveType? GetArchiveType(this DateTime value)
        {
            if (value.Second > 0 || value.Millisecond > 0) return null;

            if (value.Minute > 0)
            {
                if (value.Minute == 1) return ArchiveType.Minute1;
                else if (value.Minute % 2 == 0) return ArchiveType.Minute2;
                else if (value.Minute % 3 == 0) return ArchiveType.Minute3;
                else if (value.Minute % 5 == 0) return ArchiveType.Minute5;

                return null;
            }

            if (value.Hour > 0) return ArchiveType.Hour1;
            if (value.Day > 1) return ArchiveType.Day1;

            return ArchiveType.Month1;
        }

        /// <summary>
        /// correcting delay by elapsed time between request and response
        /// </summary>
        public static int DelayCorrection(int value, DateTime? startTime)
        {
            if (value < 0)
                throw new ArgumentOutOfRangeException(nameof(value));

            // Subtracts the elapsed milliseconds and clamps at 0; e.g. 500 with 200 ms elapsed
            // gives 300.
            if (startTime.HasValue)
                value = Math.Max(0, value - (int)DateTime.Now.Subtract(startTime.Value).TotalMilliseconds);

            return value;
        }
    }
}
