using System;
using System.Globalization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// A date and time in the W3C profile of ISO 8601: YYYY, YYYY-MM, YYYY-MM-DD, or a date with
    /// hh:mm, hh:mm:ss or hh:mm:ss.s and a time zone (Z or +hh:mm / -hh:mm), e.g.
    /// "1997-07-16T19:20:30.45+01:00". A text without a time zone is taken as local time.
    /// </summary>
    public struct W3CDateTime
    {
        private static readonly string[] Formats =
        {
            "yyyy", "yyyy-MM", "yyyy-MM-dd",
            "yyyy-MM-dd'T'HH:mmK", "yyyy-MM-dd'T'HH:mm:ssK", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK"
        };

        private readonly DateTimeOffset _value;

        private W3CDateTime(DateTimeOffset value)
        {
            _value = value;
        }

        /// <summary>
        /// The time in the local time zone.
        /// </summary>
        public DateTime Local
        {
            get { return _value.LocalDateTime; }
        }

        public static bool TryParse(string text, out W3CDateTime result)
        {
            DateTimeOffset value;
            var parsed = DateTimeOffset.TryParseExact(text == null ? null : text.Trim(), Formats, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal, out value);
            result = new W3CDateTime(value);
            return parsed;
        }
    }
}
