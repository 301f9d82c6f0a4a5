/*
 * Combines a range, a pattern and a time-of-day window (or all day) to decide when a schedule is
 * active. OccursOn first asks the range and pattern about the date and then checks the time. It
 * then retries the previous day for windows that run past midnight. As a last step it falls back
 * to IterateDates, which turns each range date into a start and end interval. Only the intervals
 * that overlap a query window are passed to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// A recurrence rule for a schedule. This class marries a recurrence
	/// range to a recurrence pattern.
	/// </summary>
	[Serializable]
	public class Recurrence : RangePattern, IComparable
	{
		private static readonly TimeSpan OneDay = TimeSpan.FromDays( 1 );

		public Recurrence()
		{
		}

		#region Data, accessors, and mutators
		public virtual bool IsAllDay
		{
			get { return _isAllDay; }
			set { _isAllDay = value; }
		}
		private bool _isAllDay = true;

        [XmlIgnore]
        public virtual TimeSpan StartTime
        {
            get { return _startTime; }
        }
        /// <summary>
        /// The default start is the current hour from TimeSource with minutes dropped, and the
        /// default duration is three hours.
        /// </summary>
        private TimeSpan _startTime = new TimeSpan( ContentManager.Util.TimeSource.Time.Now.Hour, 0, 0 );

        [XmlIgnore]
        public virtual TimeSpan EndTime
        {
            // EndTime can pass 24 hours: a start of 22:00 plus 3 hours gives 25:00, which the
            // midnight checks in OccursOn depend on.
            get { return _startTime + _duration; }
        }

        [XmlIgnore]
		public virtual TimeSpan Duration
		{
            get { return _duration; }
		}
        private TimeSpan _duration = new TimeSpan( 3, 0, 0 );

        [XmlElement( "StartTime" )]
        public virtual SerializableTimeSpan SerializableStartTime
        {
            get { return new SerializableTimeSpan(_startTime); }
            // XML round-trips the start and duration through these wrappers; setting them leaves
            // IsAllDay unchanged, unlike SetStartTimeAndDuration.
            set { _startTime = value.TimeSpan; }
        }

        [XmlElement("Duration")]
        public virtual SerializableTimeSpan SerializableDuration
        {
            get { return new SerializableTimeSpan(_duration); }
            set { _duration = value.TimeSpan; }
        }

		public virtual void SetStartTimeAndDuration( TimeSpan startTime, TimeSpan duration )
		{
			 _startTime = startTime;
			 _duration = duration;
			// Setting a window always turns off all-day mode.
			_isAllDay = false;
		}
		#endregion

		#region Methods
        ///<summary>
        ///Gets the date of the last occurence (the end date minus one day...)
        /// </summary>
        public virtual DateTime? LastDate()
        {
            DateTime? lastDate = null;
            // Starting from the range's last date, walks forward one day at a time while OccursOn
            // still holds at the same time of day. If the range has no last date, the result stays
            // null.
            var lastDate1 = Range.LastDate(Pattern);

            if (lastDate1 != null)
            {
                var dt = lastDate1.Value;
                lastDate = dt;
                while (OccursOn(dt))
                {
                    lastDate = dt;
                    dt = dt.AddDays(1);
                }
            }

            return lastDate;
        }

        ///<summary>
        ///Determines if the schedule is supposed to be playing at
        ///the given time (<c>true</c> if it should be, <c>false</c> if not).
        /// </summary>
        public virtual bool OccursOn( DateTime dt )
		{
			var date = dt.Date;
			var time = dt.TimeOfDay;
            var start = StartTime;
		    var end = EndTime;
            var duration = Duration;

            // Same-day case: the date must be in the range and match the pattern, and the time
            // must fall in [start, end) unless the recurrence is all day.
            var occursOn = (Range.Contains( dt, Pattern ) &&
                ((IsAllDay) ||
                    ((start <= time) && (time < end))
                )
            );

		    // Previous-day case: a window from the day before that crosses midnight. Example:
		    // 22:00 to 25:00 on the day before covers 00:30, since 22:00 - 24h <= 00:30 < 01:00.
		    occursOn = occursOn ||
		               (!IsAllDay && Range.Contains(dt.Subtract(OneDay), Pattern) &&
		                (start.Subtract(OneDay) <= time) && (time < end.Subtract(OneDay)));

            if ( occursOn ) {
				// With no pattern, the window is anchored to the range's start date, so a moment
				// after StartDate plus start plus duration is inactive. An all-day window covers
				// the whole start day.
				if ( Pattern == null ) {
					// NoRange case.
					if ( IsAllDay ) {
						start = TimeSpan.Zero;
						end = OneDay;
						duration = end.Subtract( start );
					}
					var dtStart = Range.StartDate;
					dtStart = dtStart.Add( start );
					if ( (dtStart.Add( duration )) < dt ) {
						occursOn = false;
					}
				} else {
					// Sometimes end dates are pointless on their own.
					// Consider this pattern: Daily from Sep 1 2012 to Nov 30 2012.
					// Lets say we are playing a 10AM to 4PM [plan on playing, *for content*].
					// Lets say we are viewing description string [plan on playing, *for admin*].
					// If description is not aware of the end time, it will produce Sep 1 to Dec 1.
					// (Including Dec 1 because of the 4PM).  This check fixes that.
					if ( (Range is EndDateRange) && (((EndDateRange)Range).EndDate <= date) ) {
						// Using the other extreme in the last-day calc.
						if ( Pattern is DailyRecurrencePattern ) {
							// On or after the end date, only the tail of a window that began
							// earlier can still count. Example: on EndDate itself, an end of 26:00
							// minus one day keeps times before 02:00, and a window that ends by
							// midnight keeps none.
							occursOn = (end.Subtract(date.Subtract(((EndDateRange)Range).EndDate).Add(OneDay)) > time);
						} else if ( Pattern is WeeklyRecurrencePattern ) {
							// Is it the last week?
							occursOn = false;
							// Weekly patterns re-check by listing intervals from up to eight days
							// back (never before the range start) up to dt, and mark dt active
							// only if one passes the check below.
							var dtFrom = dt.Subtract( TimeSpan.FromDays( 8 ) );
							if ( Range.StartDate > dtFrom ) { dtFrom = Range.StartDate; }
							IterateDates( dtFrom, dt, ( startDate, endDate ) => {
								if ( (startDate.Add( StartTime ) <= dt) && (dt < startDate.Add( Duration )) ) {
									occursOn = true;
								}
							} );
						}
					}
				}
			}
			if ( !occursOn ) {
				// Might have jumped over midnight; try day before.
				IterateDates( dt.Subtract( duration ), dt, ( startDate, endDate ) => {
					if ( (startDate <= dt) && (dt < endDate) ) {
						occursOn = true;
					}
				} );
			}
			return occursOn;
		}

		public override string ToString()
		{
			return Description( IsAllDay,
				StartTime, EndTime, Pattern, Range );
		}

		public static string Description( bool isAllDay,
			TimeSpan startTime, TimeSpan endTime,
			RecurrencePattern pattern, RecurrenceRange range )
		{
			var sb = new StringBuilder();
			if ( isAllDay ) {
				sb.Append( "All day" );
			} else {
				sb.Append( "From " + TimeUtil.FriendlyTimeOfDay( startTime ) );
				sb.Append( " to " + TimeUtil.FriendlyTimeOfDay( endTime ) );
				// The span equals the duration, so 30 hours (1.25 days) appends " the next day"
				// and 50 hours appends " 2 days later".
				var daysSpan = (endTime - startTime).TotalDays;
				if ( daysSpan >= 1 ) {
					sb.Append( (daysSpan < 2) ? " the next day" :
						(" " + (int)daysSpan + " days later") );
				}
			}
			if ( null != pattern ) {
				sb.Append( " " );
				sb.Append( pattern.ToString() );
			}
			sb.Append( " " );
			sb.Append( range.ToString( pattern ) );
			return sb.ToString();
		}

        public virtual void IterateDates( DateTime start, DateTime end, RecurrenceDateIteration callback )
        {
            if (callback == null) {
                throw new ArgumentNullException("callback");
            }
            // Iterates from the range's start date. Setting keepGoing to false once a date passes
            // end is what stops eternal ranges. All-day intervals cover the whole day; otherwise
            // each interval runs from dt plus StartTime for Duration.
            Range.IterateDates( Pattern, ( DateTime dt, out bool keepGoing ) => {
                keepGoing = (dt <= end);
                if ( keepGoing ) {
                    DateTime dtStart, dtEnd;
                    if ( IsAllDay ) {
                        dtStart = dt;
                        dtEnd = dt.AddDays( 1 );
                    } else {
                        dtStart = dt + StartTime;
                        dtEnd = dtStart + Duration;
                    }
                    // Reports an interval whose start or end lies in the window, or that encloses
                    // the window; the bounds are inclusive, so an interval ending exactly at start
                    // is reported.
                    if ( ((start <= dtStart) && (dtStart <= end)) ||
                        ((start <= dtEnd) && (dtEnd <= end)) ||
                        ((dtStart <= start) && (dtEnd >= end))
                    ) {
                        callback( dtStart, dtEnd );
                    }
                }
            } );
        }
		#endregion

		#region Cloneable implementation
		public override void Assign( object source )
		{
			base.Assign( source );

			// Copies only from another Recurrence. Pattern and range are passed through Clone when
			// Cloning is set; otherwise they are shared by reference with the source.
			if ( (null != source) && (source != this) && (source is Recurrence) ) {
				var rec = (Recurrence)source;
				// Called before IsAllDay is copied, because SetStartTimeAndDuration clears
				// IsAllDay.
				SetStartTimeAndDuration( rec.StartTime, rec.Duration );
				IsAllDay = rec.IsAllDay;
                Pattern = Cloning ? Clone( rec.Pattern ) : rec.Pattern;
                Range = Cloning ? Clone( rec.Range ) : rec.Range;
            }
		}

		public override bool Equals( object obj )
		{
			var oRec = obj as Recurrence;
			return (null != oRec &&
				(StartTime == oRec.StartTime) && (Duration == oRec.Duration) &&
				(IsAllDay == oRec.IsAllDay) &&
				Equals( Pattern, oRec.Pattern ) && Equals( Range, oRec.Range )
			);
		}

		public override int GetHashCode()
		{
			// Hashes the same fields that Equals compares.
			return HashHelper.GetHashCode( IsAllDay, StartTime, Duration, Pattern, Range );
		}
		#endregion

		public static bool ScheduleOccursOn( IEnumerable<Recurrence> recurrences,
            DateTime dt )
		{
			var occursOn = false;
			// Returns true as soon as any recurrence matches, and false for an empty sequence.
			foreach ( var r in recurrences ) {
				if ( r.OccursOn( dt ) ) {
					occursOn = true;
					break;
				}
			}

			return occursOn;
		}

		/// <summary>
		/// Returns false for a null schedule. Because &amp;&amp; binds tighter than ||, a
		/// ScheduledFormatTemplateRegion with InheritRecurrences set is always active here; every
		/// other schedule is checked against its own recurrences.
		/// </summary>
		public static bool ScheduleOccursOn( IScheduled schedule, DateTime dt )
		{
            // A format region inherits its timing from its template.
			return (null != schedule) && ((schedule is ScheduledFormatTemplateRegion) &&
                ((ScheduledFormatTemplateRegion)schedule).InheritRecurrences || ScheduleOccursOn( schedule.Recurrences, dt ));
		}

		public virtual bool Contains( Recurrence recurrence )
		{
			if ( !IsAllDay && !recurrence.IsAllDay ) {
			    var range = Range; // Temp variable to try to solve a PeVerify error.
				// For two timed recurrences, the other one must not start its range earlier or
				// last longer than this one.
				if ( range.StartDate > recurrence.Range.StartDate || Duration < recurrence.Duration ) {
					return false;
				}
			}
			// A timed recurrence never contains an all-day one.
			if ( !IsAllDay && recurrence.IsAllDay ) {
				return false;
			}
			if ( (Pattern == null) || (recurrence.Pattern == null) ) {
				// Start and end date check has succeeded and check for all day has succeeded at this
				// point, so everything is fine if no patterns are involved.
				if ( !IsAllDay && !recurrence.IsAllDay && Range.StartDate != recurrence.Range.StartDate ) {
					return false;
				}
			}
			// A weekly pattern contains a weekly one whose days are all among its own, or a
			// monthly one whose weekday is among them; anything else, including a null pattern, is
			// rejected. A monthly pattern needs a monthly one with the same Week and Day. Any
			// other pattern passes.
			if ( Pattern is WeeklyRecurrencePattern ) {
				var recPattern = recurrence.Pattern as WeeklyRecurrencePattern;
				if ( recPattern != null ) {
					foreach ( var day in recPattern.Days ) {
						if ( !(((WeeklyRecurrencePattern)Pattern).Days).Contains( day ) ) {
							return false;
						}
					}
				} else {
					var recPattern2 = recurrence.Pattern as MonthlyRecurrencePattern;
					if ( recPattern2 != null ) {
						if ( !((WeeklyRecurrencePattern)Pattern).Days.Contains( recPattern2.Day ) ) {
							return false;
						}
					} else {
						return false;
					}
				}
			} else if ( Pattern is MonthlyRecurrencePattern ) {
				var mrp = recurrence.Pattern as MonthlyRecurrencePattern;
				if ( mrp == null ) {
					return false;
				}
				if ( ((MonthlyRecurrencePattern)Pattern).Week != mrp.Week ) {
					return false;
				}
				if ( ((MonthlyRecurrencePattern)Pattern).Day != mrp.Day ) {
					return false;
				}
			}

			return true;
		}

		#region Comparable implementation
		public virtual int CompareTo( object obj )
		{
			var oRec = (Recurrence)obj;
			// A non-Recurrence argument makes the cast throw. Ordering goes by range start date,
			// then start time, duration and all-day flag, then pattern text, and a null pattern
			// sorts first.
			if ( null == oRec ) { return 1; }
			if ( this == oRec ) { return 0; }
			var comp = Range.CompareTo( oRec.Range );
			if ( 0 != comp ) { return comp; }
			comp = StartTime.CompareTo( oRec.StartTime );
			if ( 0 != comp ) { return comp; }
			comp = _duration.CompareTo( oRec.Duration );
			if ( 0 != comp ) { return comp; }
			comp = IsAllDay.CompareTo( oRec.IsAllDay );
			if ( 0 != comp ) { return comp; }
			if ( Pattern == null ) {
				if ( oRec.Pattern != null ) {
					return -1;
				} else {
					return 0;
				}
			} else {
				return Pattern.CompareTo( oRec.Pattern );
			}
        }
		#endregion

        #region Schedule profiles

        public static Recurrence CreatePlayAlways()
        {
            // All day, every day, with an eternal range whose default start date is today.
            return new Recurrence
            {
                IsAllDay = true,
                Pattern = new DailyRecurrencePattern(),
                Range = new EternalRange()
            };
        }

	    #endregion
    }
}
