using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Provides information about a content interruption.
	/// </summary>
	[Serializable]
	public class Interruption : RangePattern
	{
		#region Private Fields

		/// <summary>
		/// Defaults to the start of the current hour, e.g. created at 14:37 gives 14:00.
		/// </summary>
		private TimeSpan _timeOfDay = new TimeSpan(TimeSource.Time.Now.Hour,0,0);
		private int _priority;

		#endregion Private Fields

		#region Public Properties

		/// <summary>
		/// What time of the day it occurs.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_timeOfDay")]
		public virtual TimeSpan TimeOfDay
		{
			get { return _timeOfDay; }
			set { _timeOfDay = value; }
		}

		/// <inheritdoc cref="TimeOfDay" />
		public virtual long TimeOfDayTicks
		{
			get { return TimeOfDay.Ticks; }
			set { TimeOfDay = TimeSpan.FromTicks(value); }
		}

		/// <summary>
		/// The priority of the Interruption
		/// </summary>
		public virtual int Priority
		{
			get { return _priority; }
			set { _priority = value; }
		}

		#endregion Public Properties

		#region Public Methods

		///<inheritdoc/>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("Occurs on ");
			sb.Append(TimeUtil.FriendlyTimeOfDay(TimeOfDay));
			
			if (Pattern != null)
			{
				sb.Append(" ");
				sb.Append(Pattern.ToString());
			}
			sb.Append(" ");
			sb.Append(Range.ToString(Pattern));
			
			return sb.ToString();
		}

		/// <summary>
		/// Enumerates over all the dates between the <param name="start"/> and <param name="end"/>
		/// parameters inclusive, invoking the <param name="onDate"/> event on each date until
		/// it either completes the iteration or the <param name="onDate"/> event returns false.
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="onDate"></param>
		public virtual void IterateDates(DateTime start, DateTime end, DateIteration onDate)
		{
			// onDate is required; a null callback throws before any iteration.
			if (onDate == null)
				throw new ArgumentNullException("callback");
			// Normalize the range
			if (start > end)
			{
				var midpoint = start;
				start = end;
				end = midpoint;
			}
			Range.IterateDates(Pattern, delegate(DateTime dt, out bool keepGoing)
				{
					// Iteration stops once a pattern date passes end; earlier dates are skipped,
					// not stopping the walk.
					keepGoing = dt <= end;
					if (keepGoing && onDate != null)
					{
						// Each pattern date plus TimeOfDay gives the occurrence, e.g. date 00:00 +
						// 09:30 = 09:30; only occurrences inside [start, end] reach the callback.
						var actual = dt + TimeOfDay;
						if (start <= actual && actual <= end)
							onDate(actual, out keepGoing);
					}
				});
		}

		/// <summary>
		/// Finds the last date on which the Interruption would occur.
		/// </summary>
		/// <returns></returns>
		public virtual DateTime? LastDate()
		{
			return Range.LastDate(Pattern);
		}

		///<summary>
		/// Returns whether the Interruption happens between the specified start and end dates.
		///</summary>
		///<param name="start">The start date to check from.</param>
		///<param name="end">The end date to check to.</param>
		///<returns><c>True</c> if the Interruption happens between the two given dates.</returns>
		public virtual bool Happens(DateTime start, DateTime end)
		{
			var happens = false;
			// Iterate the dates and see if any occur between strart and end
			IterateDates(start, end,
				delegate(DateTime dt, out bool keepGoing)
				{
					// Start is exclusive here though IterateDates includes it, so an occurrence
					// exactly at start does not count.
					happens = start < dt && dt <= end;
					keepGoing = !happens;
				});
			return happens;
		}

		///<summary>
		/// Returns whether any Interruption in the collection happens between the
		/// specified start and end dates.
		///</summary>
		///<param name="interruptions">The collection of Interruptions to check.</param>
		///<param name="start">The start date to check from.</param>
		///<param name="end">The end date to check to.</param>
		///<returns><c>True</c> if one of the Interruptions happens between the two given dates.</returns>
		public static bool InterruptionHappens(IEnumerable<Interruption> interruptions, DateTime start, DateTime end)
		{
			var result = false;
			// An empty collection yields false; stops at the first interruption that happens.
			foreach (var interruption in interruptions)
			{
				if (interruption.Happens(start, end))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns whether the {@link IScheduled} schedule happens between the specified
		/// start and end dates.
		/// </summary>
		/// <param name="schedule">The {@link IScheduled} schedule.</param>
		/// <param name="start">The start date to check from.</param>
		/// <param name="end">The end date to check to.</param>
		/// <returns><c>True</c> if one of the Interruptions of the schedule happens between the two given dates.</returns>
		public static bool InterruptionHappens(IScheduled schedule, DateTime start, DateTime end)
		{
			return InterruptionHappens(schedule.Interruptions, start, end);
		}

		#endregion Public Methods

		#region Object Overrides

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			var i = obj as Interruption;
			if (i == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			// Equality compares occurrence settings only, not base-class state.
			return TimeOfDay.Equals(i.TimeOfDay) && Priority == i.Priority
				&& EqualsHelpers.ObjectEquals(Pattern, i.Pattern)
				&& EqualsHelpers.ObjectEquals(Range, i.Range);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return TimeOfDay.GetHashCode()
				^ Priority.GetHashCode()
				^ EqualsHelpers.ObjectGetHashCode(Pattern)
				^ EqualsHelpers.ObjectGetHashCode(Range);
		}

		/// <inheritdoc />
		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var intr = (Interruption)source;
				TimeOfDay = intr.TimeOfDay;
				Pattern = Cloning ? Clone(intr.Pattern) : intr.Pattern;
				Range = Cloning ? Clone(intr.Range) : intr.Range;
				Priority = intr.Priority;
			}
		}
		#endregion Object Overrides
	}
}
