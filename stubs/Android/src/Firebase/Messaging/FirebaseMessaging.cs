// Stands in for Firebase.Messaging.FirebaseMessaging: the topics this app instance is subscribed to, kept one a line
// in the file "topics" of the app's Firebase folder, and the delivery of messages, fed from this machine. A message
// written as a JSON file (*.json) into the folder "inbox" there, in the form of a send request
//   {"to": "/topics/<topic>" or the token, "from": "...", "notification": {"title": "...", "body": "...",
//    "color": "...", "sound": "...", "tag": "...", "icon": "..."}, "data": {"key": "value", ...}}
// is handed to the app's messaging service and the file removed. A message to a topic the app is not subscribed
// to, or to another token, is dropped; one without "to" is for this app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Android.App;
using Android.Content;
using Firebase.Iid;

namespace Firebase.Messaging
{
    public partial class FirebaseMessaging : Java.Lang.Object
    {
        public const string MessagingEventAction = "com.google.firebase.MESSAGING_EVENT";
        private const string TopicPrefix = "/topics/";

        private static readonly object _Lock = new object();
        private static FirebaseMessaging _Instance;

        private readonly HashSet<string> _Topics = new HashSet<string>(StringComparer.Ordinal);
        private Thread _Delivery;

        private FirebaseMessaging()
        {
            if (File.Exists(TopicsPath))
            {
                _Topics.UnionWith(File.ReadAllLines(TopicsPath).Where(t => t.Length > 0));
            }
        }

        public static FirebaseMessaging Instance
        {
            get
            {
                lock (_Lock)
                {
                    return _Instance ??= new FirebaseMessaging();
                }
            }
        }

        private static string TopicsPath => Path.Combine(FirebaseInstanceId.Folder, "topics");

        private static string InboxPath => Path.Combine(FirebaseInstanceId.Folder, "inbox");

        public void SubscribeToTopic(string topic)
        {
            lock (_Topics)
            {
                if (_Topics.Add(topic))
                {
                    SaveTopics();
                }
            }
        }

        public void UnsubscribeFromTopic(string topic)
        {
            lock (_Topics)
            {
                if (_Topics.Remove(topic))
                {
                    SaveTopics();
                }
            }
        }

        private void SaveTopics()
        {
            Directory.CreateDirectory(FirebaseInstanceId.Folder);
            File.WriteAllLines(TopicsPath, _Topics.OrderBy(t => t, StringComparer.Ordinal));
        }

        /// <summary>
        /// Starts watching the inbox, once.
        /// </summary>
        internal void StartDelivery()
        {
            lock (_Lock)
            {
                if (_Delivery == null)
                {
                    _Delivery = new Thread(Deliver) { IsBackground = true, Name = "FirebaseMessaging" };
                    _Delivery.Start();
                }
            }
        }

        /// <summary>
        /// Reads the inbox twice a second, the files in name order; a file still being written is read next time.
        /// </summary>
        private void Deliver()
        {
            Directory.CreateDirectory(InboxPath);
            Console.WriteLine("[Firebase] messages are read from {0}", InboxPath);
            while (true)
            {
                string[] files;
                try
                {
                    files = Directory.GetFiles(InboxPath, "*.json");
                }
                catch (IOException)
                {
                    // The folder was taken away; messages arrive again once it is back.
                    files = new string[0];
                }

                foreach (string file in files.OrderBy(f => f, StringComparer.Ordinal))
                {
                    string json;
                    try
                    {
                        json = File.ReadAllText(file);
                        File.Delete(file);
                    }
                    catch (IOException)
                    {
                        continue;
                    }

                    try
                    {
                        Receive(json);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[Firebase] {0} not delivered: {1}", Path.GetFileName(file), e.GetBaseException().Message);
                    }
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Hands the message to the app's messaging service as the extras of its intent; a topic message comes
        /// from its topic.
        /// </summary>
        private void Receive(string json)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;
            string to = Text(root, "to");
            string from = Text(root, "from");
            if (to != null && to.StartsWith(TopicPrefix, StringComparison.Ordinal))
            {
                lock (_Topics)
                {
                    if (!_Topics.Contains(to.Substring(TopicPrefix.Length)))
                    {
                        Console.WriteLine("[Firebase] message to {0} dropped: not subscribed", to);
                        return;
                    }
                }
                from = to;
            }
            else if (to != null && to != FirebaseInstanceId.Instance.Token)
            {
                Console.WriteLine("[Firebase] message to another token dropped");
                return;
            }

            var intent = new Intent(MessagingEventAction);
            if (from != null)
            {
                intent.PutExtra("from", from);
            }
            if (root.TryGetProperty("notification", out JsonElement notification) && notification.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty field in notification.EnumerateObject())
                {
                    intent.PutExtra(RemoteMessage.NotificationPrefix + field.Name, Text(field.Value));
                }
            }
            if (root.TryGetProperty("data", out JsonElement data) && data.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty pair in data.EnumerateObject())
                {
                    intent.PutExtra(pair.Name, Text(pair.Value));
                }
            }

            if (Application.Context.StartService(intent) == null)
            {
                Console.WriteLine("[Firebase] message dropped: the app has no messaging service");
            }
        }

        private static string Text(JsonElement element, string name)
        {
            return element.TryGetProperty(name, out JsonElement value) ? Text(value) : null;
        }

        /// <summary>
        /// Firebase carries every value as text.
        /// </summary>
        private static string Text(JsonElement value)
        {
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }
    }
}
