using System;

namespace ContentManager.Util
{
    /// <summary>
    /// The clock the player reads the time from. Time is the shared system clock; a player context
    /// may carry its own source instead.
    /// </summary>
    public class TimeSource
    {
        public static TimeSource Time { get; } = new TimeSource();

        /// <summary>
        /// The current local time.
        /// </summary>
        public virtual DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
