// Stands in for Android.App.PendingIntent: sending with a fill-in intent, whose extras are added to a copy of the
// pending intent (how the system hands a result, such as a geofence transition, to the app).
using Android.Content;

namespace Android.App
{
    public partial class PendingIntent
    {
        public void Send(Context context, int code, Intent intent)
        {
            if (_Cancelled)
            {
                return;
            }

            Intent filled = _Intent.FillIn(intent);
            switch (_Kind)
            {
                case Kind.Service:
                    _Context.StartService(filled);
                    break;
                case Kind.Activity:
                    _Context.StartActivity(filled);
                    break;
                default:
                    _Context.SendBroadcast(filled);
                    break;
            }
        }
    }
}
