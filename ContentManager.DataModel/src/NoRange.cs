/*
 * Represents a one-off range. Contains accepts any date from StartDate onward without consulting
 * the pattern. IterateDates passes only the start date it is given to the callback, exactly once,
 * and ignores the pattern.
 */
using System;

namespace ContentManager.DataModel
{
	/// <summary>
	/// A recurrence range of one date only (effectively, no range, just start).
	/// </summary>
	[Serializable]
	public class NoRange : RecurrenceRange
	{
		public override string ToString( RecurrencePattern pattern ) {
			return "on " + _startDate.ToShortDateString();
		}

		public override bool Contains( DateTime date, RecurrencePattern pattern )
		{
			return StartDate <= date.Date;
		}

        public override void IterateDates(DateTime start, RecurrencePattern pattern, DateIteration callback)
        {
            if (callback == null) {
                throw new ArgumentNullException("callback");
            }

            bool keepGoing;
            // The callback must assign keepGoing, but the value is never read, since there is
            // nothing further to iterate.
            callback(start, out keepGoing);
        }

        public override bool Equals( object obj )
		{
			return base.Equals( obj ) && obj is NoRange;
		}

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
