// Stands in for Android.OS.Handler, IBinder and Binder: the thread a callback runs on, and the interface a bound
// service hands out.
namespace Android.OS
{
    public partial class Handler : Java.Lang.Object
    {
    }

    public partial interface IBinder
    {
    }

    public partial class Binder : Java.Lang.Object, IBinder
    {
    }
}
