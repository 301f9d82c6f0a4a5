// Stands in for Android.App.NotificationManager and Notification: notifications are posted by writing them to the
// console and keeping them to be tapped (see NotificationManager.Taps.cs).
using System;
using Android.Content;

namespace Android.App
{
    public partial class Notification : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public int Priority { get; set; }
        public PendingIntent ContentIntent { get; set; }
    }

    [SystemService(Context.NotificationService)]
    public partial class NotificationManager : Java.Lang.Object
    {
        public void Notify(string tag, int id, Notification notification)
        {
            Console.WriteLine("[Notification] {0}/{1}: {2}: {3}", tag, id, notification.Title, notification.Text);
            Show(tag, id, notification);
        }
    }
}
