/*
 * Checks the calendar arithmetic on ArchiveType: period bounds, shifting and stepping, whether one
 * period can be built from a finer one, and numbering periods. Every case uses fixed dates parsed
 * by D, so results do not depend on the clock. The only clock-based call, in the last test, exists
 * to show that Increment throws.
 */
using System;
using Obbelix.Helpers;
using Xunit;

namespace Obbelix.Tests.Helpers
{
    public class ArchiveTypeHelperTests
    {
        static DateTime D(string text) => DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", null);

        /// <summary>
        /// A time already on a period boundary gets the same floor and ceiling. Hour4 counts from
        /// midnight, so 10:00 lies between 08:00 and 12:00. Month3 counts quarters from January, so
        /// 15 February lies between 1 January and 1 April.
        /// </summary>
        [Theory]
        [InlineData(ArchiveType.Minute15, "2024-03-10 10:47:33", "2024-03-10 10:45:00", "2024-03-10 11:00:00")]
        [InlineData(ArchiveType.Minute15, "2024-03-10 10:45:00", "2024-03-10 10:45:00", "2024-03-10 10:45:00")]
        [InlineData(ArchiveType.Minute30, "2024-03-10 23:59:01", "2024-03-10 23:30:00", "2024-03-11 00:00:00")]
        [InlineData(ArchiveType.Hour4, "2024-03-10 10:00:00", "2024-03-10 08:00:00", "2024-03-10 12:00:00")]
        [InlineData(ArchiveType.Hour, "2024-03-10 10:00:01", "2024-03-10 10:00:00", "2024-03-10 11:00:00")]
        [InlineData(ArchiveType.Day, "2024-02-29 00:01:00", "2024-02-29 00:00:00", "2024-03-01 00:00:00")]
        [InlineData(ArchiveType.Month, "2024-12-15 00:00:00", "2024-12-01 00:00:00", "2025-01-01 00:00:00")]
        [InlineData(ArchiveType.Month1, "2024-05-01 00:00:00", "2024-05-01 00:00:00", "2024-05-01 00:00:00")]
        [InlineData(ArchiveType.Month3, "2024-02-15 00:00:00", "2024-01-01 00:00:00", "2024-04-01 00:00:00")]
        [InlineData(ArchiveType.Month6, "2024-07-01 00:00:00", "2024-07-01 00:00:00", "2024-07-01 00:00:00")]
        [InlineData(ArchiveType.Year, "2024-01-01 00:00:00", "2024-01-01 00:00:00", "2024-01-01 00:00:00")]
        [InlineData(ArchiveType.Year1, "2024-01-02 00:00:00", "2024-01-01 00:00:00", "2025-01-01 00:00:00")]
        public void FloorAndCellingFindThePeriodBounds(ArchiveType type, string time, string floor, string celling)
        {
            Assert.Equal(D(floor), type.Floor(D(time)));
            Assert.Equal(D(celling), type.Celling(D(time)));
        }

        [Theory]
        [InlineData(ArchiveType.Minute15, -2, "2024-01-01 00:15:00")]
        [InlineData(ArchiveType.Hour12, 1, "2024-01-01 12:45:00")]
        [InlineData(ArchiveType.Day1, 3, "2024-01-04 00:45:00")]
        [InlineData(ArchiveType.Month2, 1, "2024-03-01 00:45:00")]
        [InlineData(ArchiveType.Year1, -1, "2023-01-01 00:45:00")]
        public void ShiftMovesWholePeriods(ArchiveType type, int dx, string expected)
        {
            // Shift moves whole periods without flooring: from 00:45, Hour12 by +1 gives 12:45 and
            // Minute15 by −2 gives 00:15.
            Assert.Equal(D(expected), type.Shift(D("2024-01-01 00:45:00"), dx));
        }

        [Fact]
        public void MonthStepsFollowTheCalendar()
        {
            // Stepping a monthly archive over year ends and short months, as the readers do.
            var time = D("2023-11-01 00:00:00");
            for (int i = 0; i < 4; i++)
                time = ArchiveType.Month.Increment(time);
            Assert.Equal(D("2024-03-01 00:00:00"), time);
            // Four steps from November 2023 cross the year end and land on 1 March 2024. Decrement
            // goes back one calendar month, so 29 March 2024 becomes the leap day.
            Assert.Equal(D("2024-02-29 00:00:00"), ArchiveType.Month.Decrement(D("2024-03-29 00:00:00")));
        }

        [Theory]
        [InlineData(ArchiveType.Minute30, ArchiveType.Minute10, true)]
        [InlineData(ArchiveType.Minute20, ArchiveType.Minute15, false)]
        [InlineData(ArchiveType.Hour1, ArchiveType.Minute20, true)]
        [InlineData(ArchiveType.Hour6, ArchiveType.Hour4, false)]
        [InlineData(ArchiveType.Month1, ArchiveType.Day1, true)]
        [InlineData(ArchiveType.Day1, ArchiveType.Month1, false)]
        [InlineData(ArchiveType.Current, ArchiveType.Minute1, false)]
        public void CanImitateFromFinerPeriods(ArchiveType type, ArchiveType baseType, bool expected)
        {
            // In the true rows the period is a whole multiple of the finer one, e.g. 30 = 3 × 10
            // minutes. In the false rows, 20 by 15 and 6 by 4 hours, it is not.
            Assert.Equal(expected, type.CanImitateFrom(baseType));
        }

        [Theory]
        [InlineData(ArchiveType.Month1, "2024-03-10 00:00:00", 24 * 12 + 2)]
        [InlineData(ArchiveType.Month3, "2024-01-01 00:00:00", 24 * 4)]
        [InlineData(ArchiveType.Month3, "2024-03-31 00:00:00", 24 * 4)]
        [InlineData(ArchiveType.Month3, "2024-04-01 00:00:00", 24 * 4 + 1)]
        public void ToJdNumbersMonthPeriodsFromTheirFloor(ArchiveType type, string time, int expected)
        {
            // Numbers count periods from the start of 2000: March 2024 is 24 × 12 + 2 = 290
            // months. Any date inside a quarter gets that quarter's number, so 1 April starts the
            // next one at 97.
            Assert.Equal(expected, type.ToJd(D(time)));
        }

        [Theory]
        [InlineData(ArchiveType.Current)]
        [InlineData(ArchiveType.Second15)]
        [InlineData(ArchiveType.Year12)]
        public void TypesWithoutAGroupCannotStep(ArchiveType type)
        {
            // These types have no step, so Increment throws whatever time it is given.
            Assert.Throws<ArgumentOutOfRangeException>(() => type.Increment(DateTime.Now));
        }
    }
}
