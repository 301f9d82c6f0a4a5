namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Shapes used to draw wayfinding markers. All the dimensions specified here are located at the
    /// center of the shape.
    /// </summary>
    public enum MarkerShape
    {
        None,

        /// <summary>
        /// Circle of fixed size in pixels; never rotated.
        /// </summary>
        Circle,
        Square,

        /// <summary>
        /// Stylized teardrop shape, with the the point/tip
        /// drawn at the bottom.
        /// </summary>
        Balloon,

        /// <summary>
        /// A closed, four-point diamond shape.
        /// </summary>
        Diamond,
        RoundedRectangle,
        Ellipse,
    }

    /// <summary>
    /// Route animations run either for a fixed time or at a fixed speed.
    /// </summary>
    public enum RouteAnimationTimingBasis
    {
        FixedTime,
        FixedSpeed,
        LegDuration = FixedTime,
    }
}
