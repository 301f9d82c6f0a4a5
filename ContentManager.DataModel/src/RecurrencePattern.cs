using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// How often a schedule occurs. Valid subclasses are:
    /// <see cref="DailyRecurrencePattern"/>,
    /// <see cref="WeeklyRecurrencePattern"/>,
    /// <see cref="MonthlyRecurrencePattern"/>, and
    /// <see cref="YearlyRecurrencePattern"/>.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DailyRecurrencePattern))]
    [XmlInclude(typeof(CustomRecurrencePattern))]
    [XmlInclude(typeof(YearlyRecurrencePattern))]
    [XmlInclude(typeof(MonthlyRecurrencePattern))]
    [XmlInclude(typeof(WeeklyRecurrencePattern))]
    public abstract class RecurrencePattern : BaseLevel
    {
        protected RecurrencePattern()
        {
        }

        #region Data, accessors, and mutators

        [XmlIgnore]
        public override bool NameSpecified
        {
            get { return false; }
        }

        /// <summary>
        /// Container object for <b>this</b>.
        /// This is initialized automatically when set as a
        /// <see cref="Recurrence"/>'s <see cref="Recurrence.Pattern"/> property.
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
		/// the constructs in place specify that RecurrencePattern <b>is a</b>
		/// RangePattern.  Similar constraints are in place for RecurrenceRange
		/// (the other concrete subclass of RangePattern).
		/// </remarks>
		[XmlIgnore]
		public virtual Recurrence Recurrence
		{
			get
			{
				// The property returns null rather than throwing when the owner is some other
				// RangePattern.
				return (Owner is Recurrence) ? (Recurrence)Owner : null;
			}
			set { Owner = value; }
        }

        #endregion

        #region RecurrencePattern members

        /// <summary>
        /// Gets the next occurrence after the given date and time.
        /// </summary>
        public abstract DateTime NextOccurrence( DateTime after );

        /// <summary>
        /// Checks whether <b>this</b> pattern
        /// occurs on the given date (time is considered to be all day).
        /// </summary>
        public abstract bool OccursOn( DateTime date );

        #endregion

        #region Comparable implementation
        public virtual int CompareTo( object obj )
		{
			var oRec = (RecurrencePattern)obj;
			if ( null == oRec ) { return 1; }
            // Patterns are ordered by their description text, not by date.
            return ToString().CompareTo( oRec.ToString() );
        }
        #endregion

		#region Data
		private RangePattern _owner;
		#endregion
	}
}
