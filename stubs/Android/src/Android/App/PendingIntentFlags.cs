// Stands in for Android.App.PendingIntentFlags: how a new pending intent treats an existing one.
using System;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        UpdateCurrent = 0x08000000,
    }
}
