/*
 * TimeSpanToString writes a sign, then two-digit days and hours:minutes:seconds, so 90 minutes
 * gives +00.01:30:00.
 */
using System;
using Obbelix.Helpers;
using Xunit;

namespace Obbelix.Tests.Helpers
{
    public class StringHelperTests
    {
        [Fact]
        public void ClockOffsetShowsItsSign()
        {
            Assert.Equal("+00.01:30:00", StringHelper.TimeSpanToString(TimeSpan.FromMinutes(90)));
            Assert.Equal("-00.01:30:00", StringHelper.TimeSpanToString(TimeSpan.FromMinutes(-90)));
        }
    }
}
