// Stands in for Android.Support.V4.App.NotificationCompat: builds a notification
// from its title, text, priority, tap intent and auto-cancel (icons, colour, sound and vibration have no effect here).
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Support.V4.App
{
    public partial class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityMin = -2;
        public const int PriorityMax = 2;

        public partial class Style : Java.Lang.Object
        {
        }

        public partial class BigTextStyle : Style
        {
            public string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public partial class Builder : Java.Lang.Object
        {
            private readonly Notification _Notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _Notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetColor(int argb) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetVibrate(long[] pattern) => this;

            public Builder SetContentTitle(string title)
            {
                _Notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _Notification.Text = text;
                return this;
            }

            /// <summary>
            /// A big text replaces the content text.
            /// </summary>
            public Builder SetStyle(Style style)
            {
                if (style is BigTextStyle bigText && bigText.Text != null)
                {
                    // Android keeps the content text for the collapsed view; here the big text
                    // overwrites it.
                    _Notification.Text = bigText.Text;
                }
                return this;
            }

            public Builder SetPriority(int priority)
            {
                _Notification.Priority = priority;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _Notification.ContentIntent = intent;
                return this;
            }

            public Notification Build() => _Notification;
        }
    }
}
