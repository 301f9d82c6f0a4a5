using System;

namespace ContentManager.DataModel
{
	[Serializable]
	public class YearlyRecurrencePattern : RecurrencePattern
	{
		public override string ToString ()
		{
			return "every year";
		}
		
		public override DateTime NextOccurrence(DateTime after)
		{
			// Drops the time of day, leaving midnight; starting from Feb 29, AddYears lands on Feb
			// 28.
			return after.AddYears(1).Date;
		}
		
		public override bool OccursOn(DateTime date)
		{
			// Occurs on the month and day its range starts on, as NextOccurrence steps from there.
			var range = Owner == null ? null : Owner.Range;
			return range == null || (date.Month == range.StartDate.Month && date.Day == range.StartDate.Day);
		}
		
		public override bool Equals(object obj)
		{
			return obj is YearlyRecurrencePattern;
		}
		
		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}
