namespace RENRORIX.Contracts
{
    /// <summary>
    /// Where text or content sits inside its box. The nine main values run row by row from the
    /// top left to the bottom right; the other names are the same places under the names the
    /// different components use. The LEFT_/CENTER_/RIGHT_ names give the row first (LEFT = top,
    /// CENTER = middle, RIGHT = bottom) and the column second (TOP = left, CENTER = centre,
    /// BOTTOM = right), as the text scaler reads them.
    /// </summary>
    public enum CenterMode
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,

        // Top left: no centering.
        NONE = TopLeft,
        None = TopLeft,
        LEFT = TopLeft,
        Left = TopLeft,
        AlignLeft = TopLeft,
        UpLeft = TopLeft,
        UpperLeft = TopLeft,
        TOP_LEFT = TopLeft,
        LEFT_TOP = TopLeft,
        MaintainWidth = TopLeft,
        Stretch = TopLeft,

        // Centred horizontally only.
        HORIZONTAL = TopCenter,
        Horizontal = TopCenter,
        HorizontalOnly = TopCenter,
        CenterXOnly = TopCenter,
        X = TopCenter,
        CENTERX = TopCenter,
        CenterX = TopCenter,
        CENTER_X = TopCenter,
        UpperCenter = TopCenter,
        TOP_MIDDLE = TopCenter,
        LEFT_CENTER = TopCenter,

        Right = TopRight,
        UpperRight = TopRight,
        TOP_RIGHT = TopRight,
        LEFT_BOTTOM = TopRight,

        // Centred vertically only.
        VERTICAL = MiddleLeft,
        Vert = MiddleLeft,
        CenterY = MiddleLeft,
        ALLPADINGVERTICAL = MiddleLeft,
        CenterLeft = MiddleLeft,
        WholeMiddleLeft = MiddleLeft,
        Middle_Left = MiddleLeft,
        MIDDLE_LEFT = MiddleLeft,
        LEFT_MIDDLE = MiddleLeft,
        CENTER_TOP = MiddleLeft,

        // Centred both ways.
        BOTH = MiddleCenter,
        Both = MiddleCenter,
        CENTERXY = MiddleCenter,
        CenterXY = MiddleCenter,
        CenterMiddle = MiddleCenter,
        Center = MiddleCenter,
        CENTER = MiddleCenter,
        CenterAll = MiddleCenter,
        CENTEREDBOTH = MiddleCenter,
        CenterSelf = MiddleCenter,
        MIDDLE_CENTER = MiddleCenter,
        CENTER_CENTER = MiddleCenter,

        CenterRight = MiddleRight,
        Right_Center = MiddleRight,
        Middle_Right = MiddleRight,
        RIGHT_MIDDLE = MiddleRight,
        CENTER_BOTTOM = MiddleRight,

        BOTTOM_LEFT = BottomLeft,
        RIGHT_TOP = BottomLeft,

        BOTTOM_MIDDLE = BottomCenter,
        RIGHT_CENTER = BottomCenter,

        BOTTOM_RIGHT = BottomRight,
        RIGHT_BOTTOM = BottomRight,

        // Ticker rows (the ticker keeps only the vertical part).
        MIDDLE_TOP = 9,
        MIDDLE_BOTTOM = 10,

        // RSS web text: vertical alignment with optional centring and scrolling.
        AlignYCenter = 11,
        AlignYCenterX = 12,
        AlignYCenterXY = 13,
        AlignYCenterScroll = 14,
        AlignYCenterScrollRepeat = 15
    }
}
