// Stands in for Android.Media.RingtoneManager: the default sound of each kind, as a settings URI.
namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    public partial class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            string name = type == RingtoneType.Notification ? "notification_sound" : type == RingtoneType.Alarm ? "alarm_alert" : "ringtone";
            return Android.Net.Uri.Parse("content://settings/system/" + name);
        }
    }
}
