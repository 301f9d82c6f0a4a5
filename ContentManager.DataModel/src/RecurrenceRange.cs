using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Denotes the range and structure of a recurrence.
	/// Valid subclasses are <see cref="NoRange"/>,
	/// <see cref="EndDateRange"/>,
	/// <see cref="OccurrenceCountRange"/>, and
	/// <see cref="EternalRange"/>.
	/// </summary>
	[Serializable]
	[XmlInclude( typeof(EndDateRange) )]
	[XmlInclude( typeof(OccurrenceCountRange) )]
	[XmlInclude( typeof(EternalRange) )]
	[XmlInclude( typeof(NoRange) )]
	public abstract class RecurrenceRange : BaseLevel, IComparable
	{
        private RangePattern _owner;

		#region Construction

		protected RecurrenceRange()
		{
		}

		#endregion

		#region Data, accessors, and mutators

		[XmlIgnore]
        public override bool NameSpecified
        {
            get { return false; }
        }

        /// <summary>
        /// Container object for <b>this</b>.
        /// This is initialized automatically when set as a
        /// <see cref="Recurrence"/>'s <see cref="Recurrence.Range"/> property.
        /// </summary>
        [XmlIgnore]
		public virtual RangePattern Owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		/// <summary>
		/// Convenience typesafe property for <see cref="Owner"/>.
		/// </summary>
		/// <remarks>
		/// Code at this level must be careful to maintain Recurrence-specifics;
		/// the constructs in place specify that RecurrenceRange <b>is a</b>
		/// RangePattern.  Similar constraints are in place for RecurrencePattern
		/// (the other concrete subclass of RangePattern).
		/// </remarks>
		[XmlIgnore]
		public virtual Recurrence Recurrence {
			// Unlike the pattern's version, this cast throws if the owner is a different
			// RangePattern.
			get { return (Recurrence)Owner; }
			set { Owner = value; }
		}

		public virtual DateTime StartDate
		{
			get { return _startDate; }
			// Only the date part is kept; a time component on the value is discarded.
			set { _startDate = value.Date; }
		}
		protected DateTime _startDate = DateTime.Today;
		#endregion

		#region Methods
	    /// <summary>
		/// Gets a string that describes the summary of the range
        /// with respect to the given pattern.
		/// </summary>
		/// <returns>
		/// A description string that is convenient for admins, or <c>null</c> if a subclass
        /// does not provide one.
		/// </returns>
        /// <param name="pattern">Only used in <see cref="OccurrenceCountRange"/>.</param>
        /// <seealso cref="Recurrence.ToString"/>
		/// <remarks>
		/// Probably implemented badly; the superimposition of the range pattern
        /// with the dates is going to be potentially very inefficient (astronomically).
		/// </remarks>
		public virtual string ToString( RecurrencePattern pattern )
		{
			return null;
		}

        public virtual bool Contains( DateTime date, RecurrencePattern pattern )
        {
            return false;
        }

        /// <summary>
        /// Method to gain access to the dates of this recurrence range.
        /// This is good because subclasses implement this, thus permitting
        /// all service functions to be implemented herein.
        /// </summary>
        /// <param name="start">Most early date to look at.</param>
        /// <param name="pattern">Pattern to use.</param>
        /// <param name="callback">Callback that receives each date as it is iterated.</param>
        public virtual void IterateDates(DateTime start, RecurrencePattern pattern, DateIteration callback)
        {
        }

        /// <summary>
        /// Overload for easy iteration of dates that fall within this recurrence range.
        /// </summary>
        /// <param name="pattern">Specific pattern used in the iteration.</param>
        /// <param name="callback">Callback that receives each date as it is iterated.</param>
        public virtual void IterateDates(RecurrencePattern pattern, DateIteration callback)
        {
            // Iteration always begins at StartDate, whatever date the caller is interested in.
            IterateDates(StartDate, pattern, callback);
        }

        /// <summary>
        /// Gets the dates that occur within <b>this</b> range with respect to
        /// a particular <paramref name="pattern"/>.
        /// </summary>
        public virtual IList<DateTime> Dates(RecurrencePattern pattern)
        {
            var result = new List<DateTime>();
            // Every date is collected, so this ends only for ranges that stop on their own. An
            // EternalRange with a pattern never returns.
            IterateDates(pattern, (DateTime dt, out bool keepGoing) =>
            {
                result.Add(dt);
                keepGoing = true;
            });
            return result;
        }

        /// <summary>
        /// Get the last date of <b>this</b> range.
        /// </summary>
        /// <param name="pattern">Only used in <see cref="OccurrenceCountRange"/>.</param>
        /// <returns>The date (without time component) that is the last day for
        /// this particular range, or <c>null</c> if <b>this</b>
        /// range is infinitely recurring.</returns>
        public virtual DateTime? LastDate(RecurrencePattern pattern)
        {
            DateTime? result = null;
            var dates = Dates(pattern);
            // An empty list gives null, the same result as an infinite range.
            if (dates.Count > 0) { result = dates[dates.Count - 1]; }
            return result;
        }

        /// <summary>
        /// Gets the human readable version of the range but without any raw data.
        /// </summary>
        public override string ToString()
        {
            // No pattern is supplied, so subclasses that need one to describe themselves get null.
            return ToString( null );
        }
		#endregion

		#region Cloneable implementation
		public override void Assign( object source )
		{
			if ( this != source ) {
				base.Assign( source );
				var range = (RecurrenceRange)source;
				StartDate = range.StartDate;
			}
		}

		public override bool Equals( object obj )
		{
			// Equality here compares only the start date; subclasses add their own fields and type
			// checks.
			if ( !(obj is RecurrenceRange) ) { return false; }
			if ( this == obj ) { return true; }
			return StartDate.Equals( ((RecurrenceRange)obj).StartDate );
		}

		public override int GetHashCode()
		{
			return StartDate.GetHashCode();
		}
		#endregion

		#region Comparable implementation
		public virtual int CompareTo( object obj )
		{
			// The cast throws for objects of any other type.
			var oRange = (RecurrenceRange)obj;
			return StartDate.CompareTo( oRange.StartDate );
		}
		#endregion
	}
}
