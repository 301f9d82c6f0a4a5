/*
 * Daily recurrence: every date matches, and the next occurrence is midnight of the day after the
 * given time.
 */
using System;

namespace ContentManager.DataModel
{
	[Serializable]
	public class DailyRecurrencePattern : RecurrencePattern
	{
		public override string ToString()
		{
			return "every day";
		}

		public override DateTime NextOccurrence(DateTime after)
		{
			// Date drops the time of day, so 3 May 18:30 yields 4 May 00:00.
			return after.AddDays(1.0).Date;
		}

		public override bool OccursOn(DateTime date)
		{
			return true;
		}

		public override bool Equals(object obj)
		{
			// Equality is by type alone, so any two instances compare equal.
			return obj is DailyRecurrencePattern;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
