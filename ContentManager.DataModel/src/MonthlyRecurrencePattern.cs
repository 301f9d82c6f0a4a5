/*
 * Models a monthly pattern that picks either a fixed day number or a weekday in a chosen week of
 * the month. DayOfMonth turns that choice into a concrete day number for a given year and month.
 * NextOccurrence and OccursOn are both built on DayOfMonth. The Serializable properties expose the
 * week and weekday to XML, and their string forms are parsed back through Enum.Parse.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Pattern for jobs that occur once a month.
	/// </summary>
	[Serializable]
	public class MonthlyRecurrencePattern : RecurrencePattern
	{
		#region Construction
		public MonthlyRecurrencePattern()
		{
		}
		#endregion

		#region Data, accessors, and mutators
		public virtual bool IsSpecificDay
		{
			get { return _isSpecificDay; }
			set { _isSpecificDay = value; }
		}
		protected bool _isSpecificDay = true;

		public virtual int SpecificDay
		{
			get { return _specificDay; }
			set { _specificDay = value; }
		}
		/// <summary>
		/// Defaults to today's day number at the time the instance is created.
		/// </summary>
		protected int _specificDay = DateTime.Today.Day;

		[XmlIgnore]
		public virtual WeekOfMonth Week { get { return _week; } }

		[XmlElement( "Week" )]
		public virtual WeekOfMonth SerializableWeekOfMonth
		{
			get { return _week; }
			set { _week = value; }
		}

		[XmlIgnore]
		public virtual string SerializableWeek
		{
			get { return SerializableWeekOfMonth.ToString(); }
			// Enum.Parse throws on a name that is not a WeekOfMonth member, leaving the week
			// unchanged.
			set { SerializableWeekOfMonth = (WeekOfMonth)Enum.Parse( typeof( WeekOfMonth ), value ); }
		}

		[XmlIgnore]
		public virtual DayOfWeek Day { get { return _day; } }

		[XmlElement( "Day" )]
		public virtual DayOfWeek SerializableDay
		{
			get { return _day; }
			set { _day = value; }
		}

		[XmlIgnore]
		public virtual string SerializableDayOfWeek
		{
			get { return SerializableDay.ToString(); }
			set { SerializableDay = (DayOfWeek)Enum.Parse( typeof( DayOfWeek ), value ); }
		}

		public virtual void SetWeekAndDay( WeekOfMonth week, DayOfWeek day )
		{
			_week = week;
			_day = day;
			// Choosing a week and weekday switches the pattern out of specific-day mode; the
			// stored SpecificDay is kept and is used again if IsSpecificDay is set back to true.
			_isSpecificDay = false;
		}
		protected WeekOfMonth _week;
		protected DayOfWeek _day;
		#endregion

		#region Methods
		public override string ToString()
		{
			string result;
			if ( IsSpecificDay ) {
				result = "on day " + SpecificDay + " of every month";
			} else {
				var weekStr = Week.ToString().ToLower();
				result = "on the " + weekStr + " " + Day + " of every month";
			}

			return result;
		}

		/// <summary>
		/// Gets the day of month for the given month of the given year.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// If <see cref="Week"/> is not recognized.
		/// </exception>
		public virtual int DayOfMonth( int year, int month )
		{
			int result;

			if ( IsSpecificDay ) {
				int maxDays = DateTime.DaysInMonth( year, month );
				// Clamps to the month's length, so day 31 yields 30 in April and 28 or 29 in
				// February.
				result = Math.Min( SpecificDay, maxDays );
			} else {
				switch ( Week ) {
					case WeekOfMonth.Last: {
						int daysInMonth = DateTime.DaysInMonth( year, month );
						var last = new DateTime( year, month, daysInMonth );
						var lastDayOfWeek = last.DayOfWeek;
						// Steps back from the month's last day to the target weekday. Example: the
						// 31st is a Thursday (4) and the target is Tuesday (2), so 31 - (4 - 2) =
						// 29. If the target comes later in the week than the last day, the result
						// overshoots the month and 7 is subtracted.
						result = daysInMonth - ((int)lastDayOfWeek - (int)Day);
						if ( result > daysInMonth ) {
							result -= 7;
						}
						break;
					}
					case WeekOfMonth.First:
					case WeekOfMonth.Second:
					case WeekOfMonth.Third:
					case WeekOfMonth.Fourth: {
						var first = new DateTime( year, month, 1 );
						var dayOfWeek = first.DayOfWeek;
						// Finds the first date in the month on the target weekday. Example: the
						// 1st is a Wednesday (3) and the target is Monday (1), so 1 + 1 - 3 = -1,
						// which is raised by 7 to the 6th.
						int firstDayOnPatternDayOfWeek = 1 + (int)Day - (int)dayOfWeek;
						if ( firstDayOnPatternDayOfWeek < 1 ) {
							firstDayOnPatternDayOfWeek += 7;
						}
						// Adds ((int)Week - 1) whole weeks to that first date, so a Week value of
						// 3 with the first Monday on the 6th gives 6 + 14 = 20.
						result = firstDayOnPatternDayOfWeek + (((int)Week - 1) * 7);
						break;
					}
					default: {
						throw new InvalidOperationException( "Unknown WeekOfMonth: " + Week );
					}
				}
			}

			return result;
		}

		public override DateTime NextOccurrence( DateTime after )
		{
			var next = after;

			// next occurrence is either this month or next month
			int dayOfMonth = DayOfMonth( next.Year, next.Month );
			// A date already on or past this month's occurrence moves to next month, so the result
			// always falls on a later day. Example: after 15 Jan with day 15 gives 15 Feb. The
			// result carries no time of day.
			if ( next.Day >= dayOfMonth ) {
				// must be next month
				next = next.AddMonths( 1 );
				dayOfMonth = DayOfMonth( next.Year, next.Month );
			}

			return new DateTime( next.Year, next.Month, dayOfMonth );
		}

		public override bool OccursOn( DateTime date )
		{
			// Only the day number is compared with the computed day; the time of date is ignored.
			return date.Day == DayOfMonth( date.Year, date.Month );
		}

		public override void Assign( object source )
		{
			if ( this != source ) {
				base.Assign( source );
				var mrp = (MonthlyRecurrencePattern)source;
				_isSpecificDay = mrp._isSpecificDay;
				_specificDay = mrp._specificDay;
				_week = mrp._week;
				_day = mrp._day;
			}
		}

		public override bool Equals( object obj )
		{
			var oPattern = obj as MonthlyRecurrencePattern;
			return null != oPattern &&
				IsSpecificDay == oPattern.IsSpecificDay &&
				SpecificDay == oPattern.SpecificDay &&
				Week == oPattern.Week &&
				Day == oPattern.Day;
		}

		public override int GetHashCode()
		{
			return Util.HashHelper.GetHashCode( IsSpecificDay, SpecificDay, Week, Day );
		}
		#endregion
	}
}
