/*
 * Represents a range that ends after Count occurrences of the pattern, counted from the start
 * date. IterateDates offers at most Count dates. Contains and ToString work by listing those dates
 * through the base class's Dates.
 */
using System;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Recurrence range that ends after some number of occurrences.
	/// </summary>
	[Serializable]
	public class OccurrenceCountRange : RecurrenceRange
	{
		#region Construction
		public OccurrenceCountRange()
		{
		}
		#endregion

		#region Data, accessors, and mutators
		public virtual int Count
		{
			get { return _count; }
			set
			{
				// Zero or negative counts are rejected, so iteration always calls the callback at
				// least once.
				if ( value < 1 ) {
					throw new ArgumentException( "Invalid count: " + value );
				}
				_count = value;
			}
		}
		protected int _count = 10;
		#endregion

		#region Methods
		public override string ToString( RecurrencePattern pattern )
		{
			var dates = Dates( pattern );
			// The displayed end is the day after the last occurrence; with Count of at least 1,
			// Dates holds at least one entry here.
			var endDate = dates[dates.Count - 1].AddDays( 1 );
			return "effective " + _startDate.ToShortDateString() + " until " + endDate.ToShortDateString() +
				" (" + dates.Count + " occurrences)";
		}

		/// <remarks>
		/// Inefficient. An equation could have been used instead.
		/// </remarks>
		public override bool Contains( DateTime date, RecurrencePattern pattern )
		{
			date = date.Date;
			// The cheap checks run first, and only a date on or after StartDate that matches the
			// pattern triggers the full listing of Count dates.
			bool contains = (StartDate <= date) && pattern.OccursOn( date );
			if ( contains ) {
				var dates = Dates( pattern );
				contains = false;
				foreach ( var d in dates ) {
					if ( d.Date == date ) {
						contains = true;
						break;
					}
				}
			}

			return contains;
		}

        public override void IterateDates(DateTime start, RecurrencePattern pattern, DateIteration callback)
        {
            if (callback == null) {
                throw new ArgumentNullException("callback");
            }

            var dt = start;

            if (pattern != null)
            {
                if (StartDate > dt || !pattern.OccursOn(dt))
                {
                    dt = pattern.NextOccurrence(dt);
                }
            }

            // Each pass offers one date; with a null pattern the same date is offered on every
            // pass.
            for (int i = 0; i < Count; ++i)
            {
                bool keepGoing;
                callback(dt, out keepGoing);
                if (!keepGoing) { break; }

                if (pattern != null) { dt = pattern.NextOccurrence(dt); }
            }
        }

        public override void Assign( object source )
		{
			if ( this != source ) {
				base.Assign( source );
				var ocrs = (OccurrenceCountRange)source;
				// Going through the setter re-checks that the count is at least 1.
				Count = ocrs.Count;
			}
		}

		public override bool Equals( object obj )
		{
			var oRange = obj as OccurrenceCountRange;
			return base.Equals( obj ) && (null != oRange) && Count == oRange.Count;
		}

		public override int GetHashCode()
		{
            return Util.HashHelper.GetHashCode(base.GetHashCode(), Count);
		}
		#endregion
	}
}
