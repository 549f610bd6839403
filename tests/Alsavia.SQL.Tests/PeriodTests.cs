/*
 * Pins how named periods turn into start and end times around one fixed reference moment, so the
 * results do not depend on the clock. The values dictionary supplies the range that InPeriod looks
 * up by its number.
 */
using System;
using System.Collections.Generic;
using OblaVo.Utilities;
using Xunit;

namespace Alsavia.SQL.Tests
{
    public class PeriodTests
    {
        /// <summary>
        /// Both ends are compared exactly, so a time-of-day part on either bound fails the check.
        /// </summary>
        private static void AssertRange(DateTime start, DateTime end, DateTimeRange range)
        {
            Assert.Equal(start, range.Start);
            Assert.Equal(end, range.End);
        }

        [Fact]
        public void NamedPeriods_GiveRangesAroundAFixedDate()
        {
            // A Wednesday.
            var now = new DateTime(2026, 12, 16, 10, 30, 0);
            var values = new Dictionary<int, DateTimeRange> { { 7, new DateTimeRange(new DateTime(2026, 3, 2, 8, 0, 0), new DateTime(2026, 3, 9)) } };

            // Named periods give whole days with midnight on both bounds. Weeks run from Sunday to
            // Saturday, here around the Wednesday.
            AssertRange(new DateTime(2026, 12, 15), new DateTime(2026, 12, 15), Period.Yesterday.GetDateRange(now, values));
            AssertRange(new DateTime(2026, 12, 13), new DateTime(2026, 12, 19), Period.ThisWeek.GetDateRange(now, values));
            AssertRange(new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), Period.LastMonth.GetDateRange(now, values));
            AssertRange(new DateTime(2027, 1, 1), new DateTime(2027, 3, 31), Period.NextQuarter.GetDateRange(now, values));
            AssertRange(new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), Period.ThisYear.GetDateRange(now, values));
            AssertRange(new DateTime(2026, 12, 9), new DateTime(2026, 12, 19), new Period(Periods.ThisEra, 7, 3).GetDateRange(now, values));
            // InPeriod uses entry 7 of the values. Its start loses the 8:00 time of day, and its
            // end is pushed to the last second of its day.
            AssertRange(new DateTime(2026, 3, 2), new DateTime(2026, 3, 9, 23, 59, 59), new Period(Periods.InPeriod, 7).GetDateRange(now, values));
            // The week of the year stops at the turn of the year.
            AssertRange(new DateTime(2027, 1, 1), new DateTime(2027, 1, 2), Period.WeekOfYear.GetDateRange(new DateTime(2027, 1, 1), values));
            // Late in December, the week ends on the last day of the year instead of on its
            // Saturday.
            AssertRange(new DateTime(2026, 12, 27), new DateTime(2026, 12, 31), Period.WeekOfYear.GetDateRange(new DateTime(2026, 12, 30), values));
        }
    }
}
