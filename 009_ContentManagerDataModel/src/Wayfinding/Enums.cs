namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Shapes used to draw wayfinding markers.
    /// </summary>
    public enum MarkerShape
    {
        None,
        Circle,
        Square,
    }

    /// <summary>
    /// Route animations run either for a fixed time or at a fixed speed.
    /// </summary>
    public enum RouteAnimationTimingBasis
    {
        FixedTime,
        FixedSpeed,
    }
}
