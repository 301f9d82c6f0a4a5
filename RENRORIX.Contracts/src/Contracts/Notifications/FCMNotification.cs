using System.Collections.Generic;

namespace Contracts.Notifications
{
    /// <summary>
    /// A push notification message: the notification fields plus the sender and its data pairs.
    /// </summary>
    public class FCMNotification : Android.OS.IParcelable
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public bool ShowOverApp { get; set; }
        public string Tag { get; set; }
        public string Color { get; set; }
        public string Icon { get; set; }
        public string From { get; set; }
        public string Sound { get; set; }
        /// <summary>
        /// This may be null; the parameterless constructor leaves it unset.
        /// </summary>
        public IDictionary<string, string> Data { get; set; }

        public FCMNotification()
        {
        }

        public FCMNotification(string title, string body, bool showOverApp, string tag, string color, string icon,
                               string from, string sound, IDictionary<string, string> data)
        {
            Title = title;
            Body = body;
            ShowOverApp = showOverApp;
            Tag = tag;
            Color = color;
            Icon = icon;
            From = from;
            Sound = sound;
            // The caller's dictionary is kept, not copied, so later changes to it show here.
            Data = data;
        }
    }
}
