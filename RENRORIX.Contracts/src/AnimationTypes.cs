namespace RENRORIX.Contracts
{
    /// <summary>
    /// Easing of an animated transition. The upper-case names are the forms read from scripts.
    /// </summary>
    public enum AnimationTypes
    {
        Linear,
        LINEAR = Linear,
        // No easing given: move at a constant rate.
        None = Linear,
        NONE = Linear,
        Fast = Linear,

        EaseIn,
        EASEIN = EaseIn,
        // Quadratic ease-in.
        QUADRATIC = EaseIn,

        EaseOut,
        EASEOUT = EaseOut,
        Overshoot = EaseOut,
        Spring = EaseOut,

        EaseInAndOut,
        EASEINANDOUT = EaseInAndOut,
        INOUT = EaseInAndOut,
        INTERPOLATE = EaseInAndOut,
        QUADRATIC_EASE_IN_OUT = EaseInAndOut,

        SmoothStep,
        SMOOTHSTEP = SmoothStep
    }
}
