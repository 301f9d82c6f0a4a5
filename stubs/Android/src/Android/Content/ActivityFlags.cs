// Stands in for Android.Content.ActivityFlags: launch flags carried by an intent.
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
    }
}
