// Stands in for Android.Content.IServiceConnection and Bind: the caller side of a bound service and the bind flags.
using System;
using Android.OS;

namespace Android.Content
{
    public partial interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }

    [Flags]
    public enum Bind
    {
        None = 0,
        AutoCreate = 1,
    }
}
