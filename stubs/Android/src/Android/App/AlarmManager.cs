// Stands in for Android.App.AlarmManager: sends a pending intent at a given time. The platform keeps the alarms
// beyond the app's process: those still pending when it ends go off in the process started again (Application).
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;

namespace Android.App
{
    [SystemService(Context.AlarmService)]
    public partial class AlarmManager : Java.Lang.Object
    {
        // Pending timers are held here, with their time and intent, so they are not collected before they fire.
        private static readonly Dictionary<Timer, (long At, PendingIntent Operation)> _Pending =
            new Dictionary<Timer, (long At, PendingIntent Operation)>();

        /// <summary>
        /// A time already past fires at once. The intent is sent on a pool thread.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            long delay = Math.Max(0, triggerAtMillis - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                operation.Send();
                // Only once sent: the receiver has then had it.
                lock (_Pending)
                {
                    _Pending.Remove(timer);
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            lock (_Pending)
            {
                _Pending.Add(timer, (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + delay, operation));
            }
            timer.Change(delay, Timeout.Infinite);
        }

        /// <summary>
        /// The alarms not yet gone off whose intent is not cancelled, as "time kind/request code/action".
        /// </summary>
        internal static List<string> Pending()
        {
            var pending = new List<string>();
            lock (_Pending)
            {
                foreach (var alarm in _Pending.Values)
                {
                    if (alarm.Operation.Key != null)
                    {
                        pending.Add(alarm.At + " " + alarm.Operation.Key);
                    }
                }
            }
            return pending;
        }
    }
}
