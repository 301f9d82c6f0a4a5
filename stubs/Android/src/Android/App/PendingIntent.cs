// Stands in for Android.App.PendingIntent: an intent to be sent later on the app's behalf.
using System;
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
        private readonly string _Key;
        private bool _Cancelled;

        private PendingIntent(Context context, Intent intent, Kind kind, string key)
        {
            _Context = context;
            _Intent = intent;
            _Kind = kind;
            _Key = key;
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

                var pendingIntent = new PendingIntent(context, intent, kind, key);
                _Current[key] = pendingIntent;
                return pendingIntent;
            }
        }

        /// <summary>
        /// Kind, request code and action, as the platform keeps the pending intent beyond the app's process;
        /// null once cancelled, or for an intent without an action.
        /// </summary>
        internal string Key => _Cancelled || _Intent.Action == null ? null : _Key;

        /// <summary>
        /// The pending intent of the app's context that a key names.
        /// </summary>
        internal static PendingIntent FromKey(string key)
        {
            string[] parts = key.Split('/', 3);
            return Get(Enum.Parse<Kind>(parts[0]), Application.Context, int.Parse(parts[1]), new Intent(parts[2]), 0);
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
