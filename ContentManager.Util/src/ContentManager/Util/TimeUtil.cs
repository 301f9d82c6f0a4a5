using System;
using System.Collections.Generic;
using System.Globalization;

namespace ContentManager.Util
{
    /// <summary>
    /// Readable and Unix forms of times.
    /// </summary>
    public static class TimeUtil
    {
        /// <summary>
        /// The length of a span in words, largest units first and zero parts left out, e.g.
        /// "1 day 2 hours" or "90 seconds" as "1 minute 30 seconds". The sign is ignored; a span under
        /// one second gives "0 seconds".
        /// </summary>
        public static string FriendlyTimeSpan(TimeSpan span)
        {
            span = span.Duration();
            var parts = new List<string>();
            AddPart(parts, span.Days, "day");
            AddPart(parts, span.Hours, "hour");
            AddPart(parts, span.Minutes, "minute");
            AddPart(parts, span.Seconds, "second");
            return parts.Count == 0 ? "0 seconds" : String.Join(" ", parts);
        }

        /// <summary>
        /// A time of day in the current culture's short time form, e.g. "9:30 AM" in en-US.
        /// </summary>
        public static string FriendlyTimeOfDay(TimeSpan timeOfDay)
        {
            return DateTime.Today.Add(timeOfDay).ToString("t", CultureInfo.CurrentCulture);
        }

        public static DateTimeOffset FromUnixTimeSeconds(long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC. A time that is not marked UTC is taken as local time.
        /// </summary>
        public static long ToUnixTimeSeconds(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeSeconds();
        }

        private static void AddPart(List<string> parts, int count, string unit)
        {
            if (count != 0)
            {
                parts.Add(count + " " + unit + (count == 1 ? "" : "s"));
            }
        }
    }
}
