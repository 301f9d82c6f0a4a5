// Stands in for Android.App.PendingIntent: an intent to be sent later on the app's behalf.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public partial class PendingIntent : Java.Lang.Object
    {
        private static readonly Dictionary<string, PendingIntent> _Current = new Dictionary<string, PendingIntent>();

        private readonly Context _Context;
        private readonly Intent _Intent;
        private bool _Cancelled;

        private PendingIntent(Context context, Intent intent)
        {
            _Context = context;
            _Intent = intent;
        }

        /// <summary>
        /// Pending intents are matched by request code and action. With CancelCurrent an existing
        /// match is cancelled and a new one made; otherwise the existing one is returned.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            string key = requestCode + "/" + intent.Action;
            lock (_Current)
            {
                PendingIntent existing;
                if (_Current.TryGetValue(key, out existing) && !existing._Cancelled)
                {
                    if ((flags & PendingIntentFlags.CancelCurrent) == 0)
                    {
                        return existing;
                    }
                    existing.Cancel();
                }

                var pendingIntent = new PendingIntent(context, intent);
                _Current[key] = pendingIntent;
                return pendingIntent;
            }
        }

        public void Cancel()
        {
            _Cancelled = true;
        }

        /// <summary>
        /// Sends the broadcast, unless the pending intent was cancelled.
        /// </summary>
        public void Send()
        {
            if (!_Cancelled)
            {
                _Context.SendBroadcast(_Intent);
            }
        }
    }
}
