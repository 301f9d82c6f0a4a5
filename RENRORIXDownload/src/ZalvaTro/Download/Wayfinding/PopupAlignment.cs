/*
 * Lists the places a popup can be aligned: Best, plus nine placements from TopLeft through
 * BottomRight.
 */
using System.Data.Common;

using ZalvaTro.Download;
using ZalvaTro.Download.Wayfinding;

namespace ZalvaTro.Download.Wayfinding {
    public enum PopupAlignment {
        Best, TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight
    }
}
