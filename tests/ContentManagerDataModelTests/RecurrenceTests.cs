using System;
using ContentManager.DataModel;
using Xunit;

namespace RENRORIX.Tests.ContentManagerDataModelTests
{
    public class RecurrenceTests
    {
        /// <summary>
        /// Builds a weekly recurrence from day names over an eternal range that starts on 1 Jan
        /// 2024.
        /// </summary>
        private static Recurrence Weekly(TimeSpan start, TimeSpan duration, params string[] days)
        {
            var pattern = new WeeklyRecurrencePattern();
            foreach (var day in days)
            {
                pattern.HumanReadableDays.Add(day);
            }
            var recurrence = new Recurrence { Range = new EternalRange { StartDate = new DateTime(2024, 1, 1) }, Pattern = pattern };
            recurrence.SetStartTimeAndDuration(start, duration);
            return recurrence;
        }

        [Fact]
        public void WeeklyWindowPlaysOnItsDaysAndHoursOnly()
        {
            var recurrence = Weekly(TimeSpan.FromHours(9), TimeSpan.FromHours(8), "Monday", "Tuesday");

            // 3 June 2024 is a Monday. The window runs from 9:00 to 17:00, so 9:00 is inside and
            // 17:00, its end, is not.
            Assert.True(recurrence.OccursOn(new DateTime(2024, 6, 3, 9, 0, 0)));
            Assert.False(recurrence.OccursOn(new DateTime(2024, 6, 3, 17, 0, 0)));
            // 5 June is a Wednesday, and 25 Dec 2023 falls before the range starts.
            Assert.False(recurrence.OccursOn(new DateTime(2024, 6, 5, 10, 0, 0)));
            Assert.False(recurrence.OccursOn(new DateTime(2023, 12, 25, 10, 0, 0)));
        }

        [Fact]
        public void WindowRunsPastMidnightIntoTheNextDay()
        {
            var recurrence = Weekly(TimeSpan.FromHours(22), TimeSpan.FromHours(3), "Monday");

            // Monday 22:00 plus 3 h ends at Tuesday 01:00. So 00:30 on Tuesday is inside even
            // though Tuesday is not listed, and 01:30 is outside.
            Assert.True(recurrence.OccursOn(new DateTime(2024, 6, 4, 0, 30, 0)));
            Assert.False(recurrence.OccursOn(new DateTime(2024, 6, 4, 1, 30, 0)));
        }

        [Fact]
        public void YearlyPatternPlaysOnTheAnniversaryOfItsStart()
        {
            var recurrence = new Recurrence { Range = new EternalRange { StartDate = new DateTime(2024, 3, 15) }, Pattern = new YearlyRecurrencePattern() };

            // Only the same day and month, a year on, matches; the next day does not.
            Assert.True(recurrence.OccursOn(new DateTime(2025, 3, 15, 12, 0, 0)));
            Assert.False(recurrence.OccursOn(new DateTime(2025, 3, 16, 12, 0, 0)));
        }
    }
}
