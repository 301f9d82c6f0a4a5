// Stands in for Firebase.Messaging (Firebase Cloud Messaging): the service that receives push messages, the
// messages and the topic subscriptions. No push server reaches this machine, so no message arrives; the topics
// subscribed to are kept.
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public abstract partial class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public override Android.OS.IBinder OnBind(Android.Content.Intent intent)
        {
            return null;
        }
    }

    public partial class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification _Notification;

        public RemoteMessage(string from, IDictionary<string, string> data, Notification notification)
        {
            From = from;
            Data = data;
            _Notification = notification;
        }

        public string From { get; }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification()
        {
            return _Notification;
        }

        public partial class Notification : Java.Lang.Object
        {
            public string Title { get; set; }
            public string Body { get; set; }
            public string Color { get; set; }
            public string Sound { get; set; }
            public string Tag { get; set; }
            public string Icon { get; set; }
        }
    }

    public partial class FirebaseMessaging : Java.Lang.Object
    {
        private readonly HashSet<string> _Topics = new HashSet<string>();

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public IEnumerable<string> Topics => _Topics;

        public void SubscribeToTopic(string topic)
        {
            lock (_Topics)
            {
                _Topics.Add(topic);
            }
        }

        public void UnsubscribeFromTopic(string topic)
        {
            lock (_Topics)
            {
                _Topics.Remove(topic);
            }
        }
    }
}
