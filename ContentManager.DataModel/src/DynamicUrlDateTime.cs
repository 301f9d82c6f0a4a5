/*
 * Renders the current time, shifted by an offset, as a formatted string for one part of a dynamic
 * URL. The string constructor parses the serialized form "OFFSET:<ticks>FORMAT:<format>",
 * SerializableValue writes that same form back, and IsDateTime tests a string against the same
 * pattern. At runtime Value reads the time from the player context's time source. With no context
 * it returns the name wrapped in % signs. Offset and OffsetTicks share one field, so either the
 * TimeSpan or its tick count can be set.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class DynamicUrlDateTime : DynamicUrlValue
    {
        public DynamicUrlDateTime()
        {
        }

        public DynamicUrlDateTime(string serializedValue)
        {
            // When the pattern matches, group 1 is the text between "OFFSET:" and "FORMAT:" and
            // group 2 is the rest. For example, "OFFSET:36000000000FORMAT:HH:mm" yields
            // 36000000000 ticks (one hour) and format "HH:mm".
            var match = SerializedFormRegEx.Match(serializedValue);
            if (match.Groups.Count > 1)
            {
                long defaultTicks;
                TimeSpan defaultOffset = TimeSpan.Zero;
                defaultTicks = defaultOffset.Ticks;
                long offsetTicks = defaultTicks;
                // An offset that does not parse as a long falls back to zero ticks, and the format
                // is still taken.
                if (!long.TryParse(match.Groups[1].Value, out offsetTicks))
                {
                    offsetTicks = defaultTicks;
                }

                OffsetTicks = offsetTicks;
                Format = match.Groups[2].Value;
            }
        }

        /// <summary>
        /// The pattern is not anchored, so IsDateTime also accepts strings with extra text before
        /// "OFFSET:". Because of the greedy ".*", a format that itself contains "FORMAT:" moves the
        /// group split to the last occurrence.
        /// </summary>
        private static Regex SerializedFormRegEx = new Regex("OFFSET:(.*)FORMAT:(.*)");

        public override string SerializableValue()
        {
            // Produces exactly the text the string constructor parses, so a value round-trips
            // through this form.
            return "OFFSET:" + OffsetTicks + "FORMAT:" + Format;
        }

        public static bool IsDateTime(string maybeDateTime)
        {
            return SerializedFormRegEx.IsMatch(maybeDateTime);
        }

        private TimeSpan _offset = TimeSpan.Zero;
        [ExternalProperty("property_dateOffset")]
        [XmlIgnore]
        public virtual TimeSpan Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        /// <summary>
        /// XmlSerializer writes this tick count under the element "Offset", because the TimeSpan
        /// property itself is ignored.
        /// </summary>
        [XmlElement("Offset")]
        public virtual long OffsetTicks
        {
            get { return (Offset.Ticks); }
            set { Offset = TimeSpan.FromTicks(value); }
        }

        private string _format = string.Empty;
        [ExternalProperty("property_dateFormat")]
        public virtual string Format
        {
            get { return _format; }
            set { _format = value; }
        }

        public override string Value(IPlayerContext context)
        {
            var res = string.Empty;


            // Runtime: the context's current time plus Offset, formatted with Format. Creator
            // preview: the name wrapped in % delimiters.
            if (context != null)
            {
                // then it's runtime

                res = (context.TimeSource.Now + this.Offset).ToString(Format);
            }
            else
            {
                //creator preview

                // return the variable encapsulated in % delimiters.
                res = string.Format("%{0}%", Name);
            }

            return res;
        }

        /// <summary>
        /// Shows only the format in brackets, instead of the serialized form that the base ToString
        /// would return.
        /// </summary>
        public override string ToString()
        {
            return "[" + Format + "]";
        }

        public override bool IsStatic
        {
            get { return false; }
        }

        /// <summary>
        /// Copies the base members first, then Format and Offset. The source must be a
        /// DynamicUrlDateTime, or the cast throws.
        /// </summary>
        public override void Assign(object source)
        {
            
            if (this != source)
            {
                base.Assign(source);

                DynamicUrlDateTime sourceAsDynamicString = (DynamicUrlDateTime)source;
                Format = sourceAsDynamicString.Format;
                Offset = sourceAsDynamicString.Offset;
            }
        }

        public override bool Equals (object obj)
        {
            if (!(obj is DynamicUrlDateTime))
            {
                return false;
            }

            var otherAsParameter = (DynamicUrlDateTime)obj;

            // Equality depends only on Format and Offset. GetHashCode below combines the same two
            // values, so equal instances hash alike.
            return (Format == otherAsParameter.Format) && (Offset == otherAsParameter.Offset);
		}

        public override int GetHashCode ()
        {
            return Format.GetHashCode() + Offset.GetHashCode() ;
        }
    }
}
