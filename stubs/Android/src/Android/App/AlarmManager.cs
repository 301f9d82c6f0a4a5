// Stands in for Android.App.AlarmManager: sends a pending intent at a given time.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;

namespace Android.App
{
    [SystemService(Context.AlarmService)]
    public partial class AlarmManager : Java.Lang.Object
    {
        // Pending timers are held here so they are not collected before they fire.
        private static readonly HashSet<Timer> _Pending = new HashSet<Timer>();

        /// <summary>
        /// A time already past fires at once. The intent is sent on a pool thread.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            long delay = Math.Max(0, triggerAtMillis - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (_Pending)
                {
                    _Pending.Remove(timer);
                }
                timer.Dispose();
                operation.Send();
            }, null, Timeout.Infinite, Timeout.Infinite);
            lock (_Pending)
            {
                _Pending.Add(timer);
            }
            timer.Change(delay, Timeout.Infinite);
        }
    }
}
