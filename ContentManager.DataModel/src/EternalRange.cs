/*
 * Represents a range with no end. A date belongs to it when it is on or after StartDate and, if
 * there is a pattern, matches that pattern. LastDate returns null to signal that there is no last
 * date.
 */
using System;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Recurrence range that never ends.
	/// </summary>
	[Serializable]
	public class EternalRange : RecurrenceRange
	{
		public override string ToString( RecurrencePattern pattern ) {
			return "effective " + _startDate.ToShortDateString();
		}

		public override bool Contains( DateTime date, RecurrencePattern pattern )
		{
			// A null pattern counts as matching every date, so only the start-date bound applies.
			return StartDate <= date.Date && ((pattern == null) || pattern.OccursOn( date ));
		}

        public override DateTime? LastDate(RecurrencePattern pattern)
        {
            return null;
        }

        public override void IterateDates(DateTime start, RecurrencePattern pattern, DateIteration callback)
        {
            if (callback == null) {
                throw new ArgumentNullException("callback");
            }

            var keepGoing = true;
            var dt = start;

            if (Contains( dt, pattern )) {
                callback(start, out keepGoing);
            }

            // With no pattern there is no way to step forward, so at most the first date is
            // offered. With a pattern, the loop ends only when the callback clears keepGoing.
            if (keepGoing && pattern != null)
            {
                while (keepGoing)
                {
                    dt = pattern.NextOccurrence(dt);
                    if (StartDate <= dt.Date) {
                        callback(dt, out keepGoing);
                    }
                }
            }
        }

        public override bool Equals( object obj )
        {
            if ( !(obj is EternalRange) ) { return false; }
            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
