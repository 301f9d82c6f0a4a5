/*
 * Holds a time offset for a date built-in and applies it to a player clock in Now. The offset is
 * kept as a TimeSpan for code and is written to XML as a tick count. Equality, hashing and Assign
 * all rest on that single value.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class DateBuiltin : FieldDataBuiltin
    {
        /// <summary>
        /// Starts at zero, so Now returns the unshifted clock until an offset is set.
        /// </summary>
        private TimeSpan _offset = TimeSpan.Zero;
        
        [XmlIgnore]
        [ExternalProperty("property_timeOffset")]
        public virtual TimeSpan Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        /// <summary>
        /// XmlSerializer does not write a TimeSpan's value, so the offset goes out as ticks under
        /// the element name Offset; for example, one hour is 36,000,000,000 ticks.
        /// </summary>
        [XmlElement("Offset")]
        public virtual long OffsetTicks
        {
            get
            {
                return Offset.Ticks;
            }
            set
            {
                Offset = TimeSpan.FromTicks(value);
            }
        }

        /// <summary>
        /// Only Offset is compared, so two instances with the same offset are equal whatever their
        /// base-class state.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as DateBuiltin;
            if (other == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            return Offset.Equals(other.Offset);
        }

        /// <summary>
        /// Hashes the same single value that Equals compares, which keeps the two consistent.
        /// </summary>
        public override int GetHashCode()
        {
            return Offset.GetHashCode();
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                // The base copy runs first, then the offset; source must be a DateBuiltin or the
                // cast throws.
                base.Assign(source);
                var template = (DateBuiltin)source;
                Offset = template.Offset;
            }
        }

        /// <summary>
        /// Shifts the player clock by Offset, so an offset of one day makes Now return this time
        /// tomorrow. Without a context the shared TimeSource.Time is the clock.
        /// </summary>
        public virtual DateTime Now(IPlayerContext context)
        {
            return (context != null ? context.TimeSource : ContentManager.Util.TimeSource.Time).Now + Offset;
        }

        #region IDescribable Implementation
        public override string Description
        {
            get
            {
                return "Date built-in";
            }
        }
        #endregion IDescribable Implementation
    }
}
