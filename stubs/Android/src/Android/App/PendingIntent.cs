// Stands in for Android.App.PendingIntent: an intent to be sent later on the app's behalf.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public partial class PendingIntent : Java.Lang.Object
    {
        private enum Kind
        {
            Broadcast,
            Service,
            Activity,
        }

        private static readonly Dictionary<string, PendingIntent> _Current = new Dictionary<string, PendingIntent>();

        private readonly Context _Context;
        private readonly Intent _Intent;
        private readonly Kind _Kind;
        private bool _Cancelled;

        private PendingIntent(Context context, Intent intent, Kind kind)
        {
            _Context = context;
            _Intent = intent;
            _Kind = kind;
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(Kind.Broadcast, context, requestCode, intent, flags);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(Kind.Service, context, requestCode, intent, flags);
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(Kind.Activity, context, requestCode, intent, flags);
        }

        /// <summary>
        /// Pending intents are matched by kind, request code and action. With NoCreate only an existing
        /// match is returned (or null); with CancelCurrent an existing match is cancelled and a new one
        /// made; otherwise the existing one is returned.
        /// </summary>
        private static PendingIntent Get(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            string key = kind + "/" + requestCode + "/" + (intent.Action ?? intent.ComponentType?.FullName);
            lock (_Current)
            {
                PendingIntent existing;
                bool found = _Current.TryGetValue(key, out existing) && !existing._Cancelled;
                if ((flags & PendingIntentFlags.NoCreate) != 0)
                {
                    return found ? existing : null;
                }
                if (found)
                {
                    if ((flags & PendingIntentFlags.CancelCurrent) == 0)
                    {
                        return existing;
                    }
                    existing.Cancel();
                }

                var pendingIntent = new PendingIntent(context, intent, kind);
                _Current[key] = pendingIntent;
                return pendingIntent;
            }
        }

        public void Cancel()
        {
            _Cancelled = true;
        }

        /// <summary>
        /// Sends the broadcast, or starts the service or activity, unless the pending intent was
        /// cancelled.
        /// </summary>
        public void Send()
        {
            if (_Cancelled)
            {
                return;
            }

            switch (_Kind)
            {
                case Kind.Service:
                    _Context.StartService(_Intent);
                    break;
                case Kind.Activity:
                    _Context.StartActivity(_Intent);
                    break;
                default:
                    _Context.SendBroadcast(_Intent);
                    break;
            }
        }
    }
}
