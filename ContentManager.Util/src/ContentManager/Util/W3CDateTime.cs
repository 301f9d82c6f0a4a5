using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ContentManager.Util
{
    /// <summary>
    /// A date and time in the W3C profile of ISO 8601: YYYY, YYYY-MM, YYYY-MM-DD, or a date with
    /// Thh:mm, Thh:mm:ss or Thh:mm:ss.s and a zone of Z or +hh:mm / -hh:mm. Text without a zone is
    /// taken as local time.
    /// </summary>
    public struct W3CDateTime
    {
        /// <summary>
        /// Each part needs all the parts before it. Seconds need minutes, a zone needs a time, and
        /// "2020T10:00" does not match.
        /// </summary>
        private static readonly Regex Pattern = new Regex(
            @"^(?<y>\d{4})(-(?<mo>\d{2})(-(?<d>\d{2})(T(?<h>\d{2}):(?<mi>\d{2})(:(?<s>\d{2})(\.(?<f>\d+))?)?(?<z>Z|[+-]\d{2}:\d{2})?)?)?)?$",
            RegexOptions.CultureInvariant);

        private readonly DateTimeOffset _value;

        private W3CDateTime(DateTimeOffset value)
        {
            _value = value;
        }

        /// <summary>
        /// The moment in this machine's local time.
        /// </summary>
        public DateTime Local
        {
            get { return _value.LocalDateTime; }
        }

        public static bool TryParse(string text, out W3CDateTime result)
        {
            result = default(W3CDateTime);
            if (text == null)
            {
                return false;
            }
            // Surrounding white space is allowed.
            Match match = Pattern.Match(text.Trim());
            if (!match.Success)
            {
                return false;
            }

            try
            {
                // Missing parts take the earliest value: "2021" is 1 January 2021, 00:00 local
                // time.
                int year = Number(match, "y", 1);
                int month = Number(match, "mo", 1);
                int day = Number(match, "d", 1);
                int hour = Number(match, "h", 0);
                int minute = Number(match, "mi", 0);
                int second = Number(match, "s", 0);
                var dateTime = new DateTime(year, month, day, hour, minute, second);
                if (match.Groups["f"].Success)
                {
                    // Example: ".5" is 0.5 s, or 5,000,000 ticks. The cast drops anything finer
                    // than a tick.
                    dateTime = dateTime.AddTicks((long)(Double.Parse("0." + match.Groups["f"].Value, CultureInfo.InvariantCulture) * TimeSpan.TicksPerSecond));
                }

                TimeSpan offset;
                Group zone = match.Groups["z"];
                if (!zone.Success)
                {
                    // The offset is taken for this wall time, so daylight saving is applied by
                    // date.
                    offset = TimeZoneInfo.Local.GetUtcOffset(dateTime);
                }
                else if (zone.Value == "Z")
                {
                    offset = TimeSpan.Zero;
                }
                else
                {
                    // The sign is handled separately so that both hours and minutes are negated:
                    // "-03:30" gives minus 3 h 30 min.
                    offset = new TimeSpan(Int32.Parse(zone.Value.Substring(1, 2), CultureInfo.InvariantCulture),
                                          Int32.Parse(zone.Value.Substring(4, 2), CultureInfo.InvariantCulture), 0);
                    if (zone.Value[0] == '-')
                    {
                        offset = offset.Negate();
                    }
                }
                // DateTimeOffset throws an ArgumentException for an offset beyond 14 hours, so
                // "+15:00" also yields false.
                result = new W3CDateTime(new DateTimeOffset(dateTime, offset));
                return true;
            }
            catch (ArgumentException)
            {
                // Out-of-range fields such as month 13 or hour 25.
                return false;
            }
        }

        private static int Number(Match match, string group, int missing)
        {
            Group g = match.Groups[group];
            return g.Success ? Int32.Parse(g.Value, CultureInfo.InvariantCulture) : missing;
        }
    }
}
