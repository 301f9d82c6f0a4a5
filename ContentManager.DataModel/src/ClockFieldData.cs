using System;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This enum details the different styles of display that the clock can show.
    /// These map to calendar.AMPM and calendar.DateTime.
    /// </summary>
    public enum ClockFieldDataStyle
    {
        /// <summary>
        /// The clock will show as just the time, with an AM/PM marker.
        /// </summary>
        AMPM,
        /// <summary>
        /// The clock shows the date/time in short hand format (ie, numbers)
        /// </summary>
        DateTime
    };

    /// <summary>
    /// This class is a free form data container that presents the time/date in a calendar display.
    /// </summary>
    [Serializable]
    public class ClockFieldData : FreeFormBuiltinData
    {
        /// <summary>
        /// Constructs a FieldData with default values.
        /// </summary>
        public ClockFieldData()
            : base()
        {
            // The builtin is set through the base setter, because this class's override ignores
            // every assignment. A ClockFieldData therefore always starts with a DateBuiltin.
            base.Builtin = new DateBuiltin();
        }

        /// <summary>
        /// The Date/Time field name.
        /// </summary>
        public const string DateTimeFieldName = "Date/Time";

        /// <summary>
        /// Always a date builtin, you can't change me.
        /// </summary>
        public override FieldDataBuiltin Builtin
        {
            // Every assignment through this property is discarded, including virtual calls from
            // base code and deserialization. The builtin stays the DateBuiltin from the
            // constructor.
            set { }
        }

        /// <summary>
        /// This is the style of display.
        /// </summary>
        [ExternalProperty("property_clockStyle")]
        public virtual ClockFieldDataStyle Style
        {
            get { return _style; }
            set { _style = value; }
        }
        /// <summary>
        /// Holds the value for Style.
        /// </summary>
        ClockFieldDataStyle _style;

        /// <summary>
        /// This property is a Serializable form of the style.
        /// It is just the name of the enumeration.
        /// </summary>
        [XmlIgnore]
        public virtual String SerializableStyle
        {
            get { return Style.ToString(); }
            // Enum.Parse is case-sensitive and throws on an unknown name or on null. "AMPM" gives
            // AMPM, while "ampm" throws.
            set { Style = (ClockFieldDataStyle)Enum.Parse(typeof(ClockFieldDataStyle), value); }
        }

        #region Copy-On-Demand
        /// <summary>
        /// Overrides the default equality method to treat this instance as a value type.
        /// </summary>
        /// <param name="obj">The object we are testing against.</param>
        /// <returns>True if we are equal or false otherwise.</returns>
        public override bool Equals(object obj)
        {
            ClockFieldData compareTo = obj as ClockFieldData;

            if (compareTo == null)
                return false;

            // Style is checked on top of base equality, and GetHashCode mixes Style in the same
            // way, keeping the two consistent.
            return base.Equals(obj) && Style == compareTo.Style;
        }
        /// <summary>
        /// Overrides the hash method to get a uniform hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Style.GetHashCode();
        }
        /// <summary>
        /// This method ensures all fields are deep copied.
        /// </summary>
        /// <param name="source">The object we are copying fields from.</param>
        public override void Assign(object source)
        {
            if (source != this)
            {
                base.Assign(source);
                // The cast follows base.Assign, so a source that is not a ClockFieldData throws
                // after the base fields are copied.
                Style = ((ClockFieldData) source).Style;
            }
        }
        #endregion
    }
}
