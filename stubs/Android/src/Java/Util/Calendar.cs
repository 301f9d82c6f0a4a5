// Stands in for Java.Util.Calendar: a point in time on the wall clock.
using System;

namespace Java.Util
{
    public partial class Calendar : Java.Lang.Object
    {
        private readonly DateTimeOffset _Time;

        private Calendar(DateTimeOffset time)
        {
            _Time = time;
        }

        /// <summary>
        /// A calendar set to the current time.
        /// </summary>
        public static Calendar Instance => new Calendar(DateTimeOffset.UtcNow);

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public long TimeInMillis => _Time.ToUnixTimeMilliseconds();
    }
}
