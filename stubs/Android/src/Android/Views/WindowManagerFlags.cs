// Stands in for the Android.Views window enums: window features, window flags, soft input modes and the system UI
// visibility flags.
using System;

namespace Android.Views
{
    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        LayoutInScreen = 0x100,
        Fullscreen = 0x400,
        ForceNotFullscreen = 0x800,
        TurnScreenOn = 0x200000,
        HardwareAccelerated = 0x1000000,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 0x10,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 0x1,
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        Immersive = 0x800,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1,
    }
}
