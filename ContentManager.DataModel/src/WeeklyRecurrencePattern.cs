/*
 * Holds a weekly pattern as a list of weekday names. Days parses those names into DayOfWeek
 * values, and NextOccurrence and OccursOn test against that set. The same list is exposed as an
 * XML string array and, through JsonListSerializer, as a single string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Recurrence pattern that happens once a week.  Certain days in the recurring
	/// week are marked and these combinations of days are themselves repeated every
	/// week.
	/// </summary>
	[Serializable]
	public class WeeklyRecurrencePattern : RecurrencePattern
	{
		#region Construction

		public WeeklyRecurrencePattern()
		{
		}
		#endregion

		#region Data, accessors, and mutators

		[XmlIgnore]
		public virtual IEnumerable<DayOfWeek> Days
		{
			get
			{
				// Parsing is deferred, so it happens each time Days is enumerated, and a name that
				// is not a DayOfWeek member throws at that point.
				return HumanReadableDays.Select( hrd => (DayOfWeek)Enum.Parse( typeof( DayOfWeek ), hrd ) );
			}
		}

		[XmlIgnore]
		public virtual string DbSerializableHumanReadableDays
		{
			get { return JsonListSerializer.Serialize( _humanReadableDays ); }
			set { JsonListSerializer.Deserialize( value, _humanReadableDays ); }
		}

        [XmlElement("Days")]
        public virtual string[] SerializableDays
        {
            get { return new List<string>( HumanReadableDays ).ToArray(); }
            // Copies the array into a new list, so the field does not share the caller's array.
            set { HumanReadableDays = new List<string>(value); }
        }

		[XmlIgnore]
		public virtual IList<string> HumanReadableDays
		{
			get { return _humanReadableDays; }
			set { _humanReadableDays = value; }
		}
		protected IList<string> _humanReadableDays = new List<string>();
		#endregion

		#region Methods
		public override string ToString()
		{
			string result;
			// Sorted Sunday first, because DayOfWeek gives Sunday the value 0; Monday, Wednesday
			// and Friday give "every Monday, Wednesday and Friday".
			var orderedDays = Days.OrderBy( d => d );
			if ( orderedDays.Any() ) {
				var notLastDays = orderedDays.Take( orderedDays.Count() - 1 );
				var lastDay = orderedDays.Last();
				var resultSb = new System.Text.StringBuilder( "every " );
				if ( notLastDays.Any() ) {
					resultSb.Append( string.Join( ", ", notLastDays ) );
					resultSb.Append( " and " );
				}
				resultSb.Append( lastDay );
				result = resultSb.ToString();
			} else {
				result = "(no days)";
			}

			return result;
		}

		public override DateTime NextOccurrence( DateTime after )
		{
			// With no days selected, returns DateTime.MinValue rather than looping forever.
			// Otherwise it drops the time of day and steps at least one day until it reaches a
			// selected weekday.
			var next = DateTime.MinValue;
			var days = Days;
			if ( days.Any() ) {
				next = after.Date;
				do {
					next = next.AddDays( 1 );
				} while ( !days.Contains( next.DayOfWeek ) );
			}

			return next;
		}

		public override bool OccursOn( DateTime date )
		{
			return Days.Contains( date.DayOfWeek );
		}

		public override void Assign( object source )
		{
			if ( this != source ) {
				base.Assign( source );
				WeeklyRecurrencePattern wrp = (WeeklyRecurrencePattern)source;
                // Copies through SerializableDays, so this pattern gets its own list instead of
                // sharing the source's.
                SerializableDays = wrp.SerializableDays;
            }
		}

		public override bool Equals( object obj )
		{
			var oPattern = obj as WeeklyRecurrencePattern;
			// Compares the days as sets, so their order and any repeats do not matter.
			return (null != oPattern) && new HashSet<DayOfWeek>( Days ).SetEquals( oPattern.Days );
		}

		public override int GetHashCode()
		{
			// Sorting first makes the hash independent of the order in which days were stored.
			return HashHelper.GetHashCode( Days.OrderBy( d => d ) );
		}
		#endregion
	}
}
