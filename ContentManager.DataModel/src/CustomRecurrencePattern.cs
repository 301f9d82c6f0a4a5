/*
 * Defines a recurrence pattern whose next occurrence is the given time plus a fixed interval. The
 * interval is stored as a TimeSpan and exposed to serializers as a tick count, and equality and
 * hashing depend only on that interval.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class CustomRecurrencePattern : RecurrencePattern
    {
        private TimeSpan _interval;

        #region Properties

        [XmlIgnore]
        public virtual TimeSpan Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        /// <summary>
        /// Tick form of Interval used for serialization, since Interval itself is XmlIgnore; for
        /// example 9,000,000,000 ticks round-trips to 15 minutes.
        /// </summary>
        public virtual long IntervalTicks
        {
            get { return this.Interval.Ticks; }
            set { this.Interval = TimeSpan.FromTicks(value); }
        }

        #endregion

        public override DateTime NextOccurrence(DateTime after)
        {
            return after + this.Interval;
        }

        public override bool OccursOn(DateTime date)
        {
            return true;
        }

        public override string ToString()
        {
            return "every day";
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                // Throws InvalidCastException when source is not a CustomRecurrencePattern, after
                // base.Assign has already run.
                CustomRecurrencePattern that = (CustomRecurrencePattern)source;
                this.Interval = that.Interval;
            }
        }

        public override bool Equals(object obj)
        {
            var that =  obj as CustomRecurrencePattern;
            return that != null && this.Interval == that.Interval;
        }

        public override int GetHashCode()
        {
            return Interval.GetHashCode();
        }
    }
}
