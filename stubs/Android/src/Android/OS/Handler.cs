// Stands in for Android.OS.Handler, IBinder and Binder: work posted to run later (on a pool thread here), and the
// interface a bound service hands out.
using System;
using System.Threading.Tasks;

namespace Android.OS
{
    public partial class Handler : Java.Lang.Object
    {
        public bool Post(Action action)
        {
            Task.Run(action);
            return true;
        }
    }

    public partial interface IBinder
    {
    }

    public partial class Binder : Java.Lang.Object, IBinder
    {
    }
}
