namespace RENRORIX.Contracts
{
    /// <summary>
    /// Where a toast is shown on the screen.
    /// </summary>
    public enum ZALVATROToastPosition
    {
        TopLeft,
        TopCenter,
        TopRight,
        CenterLeft,
        Center,
        CenterRight,
        BottomLeft,
        BottomCenter,
        BottomRight,

        TOP = TopCenter,
        Bottom = BottomCenter,
        BOTTOM = BottomCenter,
        BOTTOM_CENTER = BottomCenter
    }

    /// <summary>
    /// How long a toast stays on the screen.
    /// </summary>
    public enum ZALVATROToastLength
    {
        Short,
        SHORT = Short,
        Long
    }
}
