// Stands in for Firebase.Messaging.RemoteMessage and FirebaseMessagingService: a received message, read from the
// extras Firebase delivers it in ("from", the notification's "gcm.notification.<field>" entries and the data pairs),
// and the app's service that Firebase starts with each message (action com.google.firebase.MESSAGING_EVENT).
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    public partial class RemoteMessage : Java.Lang.Object, IParcelable
    {
        internal const string NotificationPrefix = "gcm.notification.";

        private readonly Bundle _Bundle;

        public RemoteMessage(Bundle bundle)
        {
            _Bundle = bundle ?? new Bundle();
        }

        public string From => _Bundle.GetString("from");

        /// <summary>
        /// Every extra that is not the sender or a Firebase entry.
        /// </summary>
        public IDictionary<string, string> Data =>
            _Bundle.KeySet().Where(k => k != "from" && !k.StartsWith("gcm.") && !k.StartsWith("google."))
                .ToDictionary(k => k, k => _Bundle.GetString(k));

        /// <summary>
        /// Null for a message that carries data only.
        /// </summary>
        public Notification GetNotification()
        {
            return _Bundle.KeySet().Any(k => k.StartsWith(NotificationPrefix)) ? new Notification(_Bundle) : null;
        }

        public partial class Notification : Java.Lang.Object
        {
            private readonly Bundle _Bundle;

            internal Notification(Bundle bundle)
            {
                _Bundle = bundle;
            }

            public string Title => _Bundle.GetString(NotificationPrefix + "title");
            public string Body => _Bundle.GetString(NotificationPrefix + "body");
            public string Color => _Bundle.GetString(NotificationPrefix + "color");
            public string Sound => _Bundle.GetString(NotificationPrefix + "sound");
            public string Tag => _Bundle.GetString(NotificationPrefix + "tag");
            public string Icon => _Bundle.GetString(NotificationPrefix + "icon");
        }
    }

    public partial class FirebaseMessagingService : Service
    {
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent.Extras != null)
            {
                OnMessageReceived(new RemoteMessage(intent.Extras));
            }
            return StartCommandResult.NotSticky;
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
