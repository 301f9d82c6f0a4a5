namespace RENRORIX
{
    /// <summary>
    /// Display rotations in 90° steps, in clockwise order of value.
    /// </summary>
    public enum DisplayRotationAngles
    {
        ROTATE_0,
        ROTATE_90,
        ROTATE_180,
        ROTATE_270,

        // Other names callers use for the same angles.
        Angles_0 = ROTATE_0,
        Angles_90 = ROTATE_90,
        Angles_180 = ROTATE_180,
        Angles_270 = ROTATE_270,
        Degrees_270 = ROTATE_270,
    }
}
