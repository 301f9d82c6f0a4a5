/*
 * Defines a recurrence range that is bounded by an end date. Dates are produced from the start
 * date onward while they fall before EndDate, and the pattern decides which of those dates occur.
 * IterateDates drives the caller's callback through pattern.NextOccurrence. It stops at EndDate,
 * or as soon as the callback clears its keep-going flag. Both StartDate and EndDate are stored as
 * dates without a time of day.
 */
using System;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Range which ends on a date.
	/// </summary>
	[Serializable]
	public class EndDateRange : RecurrenceRange
	{
		// Constants

		static protected readonly TimeSpan TenDays = new TimeSpan( 10, 0, 0, 0 );

        // Construction

		public EndDateRange()
		{
			// A new range ends ten days after the start date that the base field initializer set,
			// so a start of today gives an end ten days later.
			EndDate = _startDate.Add( TenDays );
		}

        // Properties

		public virtual DateTime EndDate
		{
			get {
                return _endDate;
            }
			set
			{
				// Drops the time of day, so an end of 5 March 14:30 is stored as midnight on 5
				// March.
				value = value.Date;
				_endDate = value;
			}
		}
        protected DateTime _endDate;

		// Methods

		public virtual void SetStartAndEndDate( DateTime startDate, DateTime endDate )
		{
			// Rejects reversed bounds before changing either field, so a failed call leaves the
			// range as it was; equal dates are allowed.
			if ( startDate > endDate ) {
				throw new ArgumentException( "Start date can't be after end date." );
			}
			base.StartDate = startDate;
			EndDate = endDate;
		}

        public override void IterateDates(DateTime start, RecurrencePattern pattern, DateIteration callback)
        {
            if (callback == null) {
                throw new ArgumentNullException("callback");
            }

            var dt = start;

            // The first date is offered only if it lies before EndDate and passes Contains, which
            // checks StartDate and the pattern.
            var keepGoing = dt < EndDate;
            if (keepGoing && Contains( dt, pattern )) {
                callback(start, out keepGoing);
            }

            dt = pattern.NextOccurrence(dt);
			// The end is exclusive, so a date equal to EndDate is never passed; later dates still
			// need the StartDate check because iteration may begin before the range starts.
			while( keepGoing && (dt < EndDate) ) {
				if ( StartDate <= dt ) {
					callback( dt, out keepGoing );
				}
				dt = pattern.NextOccurrence(dt);
			}
		}

		public override string ToString( RecurrencePattern pattern ) {
			return "effective " + _startDate.ToShortDateString() + " until " + _endDate.ToShortDateString();
		}

		public override bool Contains( DateTime date, RecurrencePattern pattern )
		{
			return StartDate <= date && pattern.OccursOn( date );
		}

		public override void Assign( object source )
		{
			if ( this != source ) {
				base.Assign( source );
				var rea = (EndDateRange)source;
				// Goes through the setter, so the copied end date is normalized again.
				EndDate = rea.EndDate;
			}
		}

		public override bool Equals( object obj )
		{
			var oRange = obj as EndDateRange;
			return base.Equals( obj ) && oRange != null && EndDate == oRange.EndDate;
		}

		public override int GetHashCode()
		{
			return Util.HashHelper.GetHashCode( base.GetHashCode(), EndDate );
		}
	}
}
