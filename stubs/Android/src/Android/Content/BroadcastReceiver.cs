// Stands in for Android.Content.BroadcastReceiver: code run when a matching broadcast intent is sent.
namespace Android.Content
{
    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
