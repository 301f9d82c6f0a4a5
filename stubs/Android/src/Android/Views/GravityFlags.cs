// Stand-in for Android.Views.GravityFlags: placement of content inside a view.
using System;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Top = 48,
        Bottom = 80,
        Center = 17,
        FillHorizontal = 7,
        FillVertical = 112,
        Fill = 119,
    }
}
