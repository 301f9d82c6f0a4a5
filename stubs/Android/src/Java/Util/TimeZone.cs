// Stands in for Java.Util.TimeZone: a time zone by id, from this machine's time zone database.
using System;

namespace Java.Util
{
    public partial class TimeZone : Java.Lang.Object
    {
        private readonly TimeZoneInfo _Zone;

        private TimeZone(TimeZoneInfo zone)
        {
            _Zone = zone;
        }

        public string ID => _Zone.Id;

        public string DisplayName => _Zone.StandardName;

        /// <summary>
        /// An unknown id gives GMT, as in Java.
        /// </summary>
        public static TimeZone GetTimeZone(string id)
        {
            TimeZoneInfo zone;
            return new TimeZone(TimeZoneInfo.TryFindSystemTimeZoneById(id, out zone) ? zone : TimeZoneInfo.Utc);
        }
    }
}
