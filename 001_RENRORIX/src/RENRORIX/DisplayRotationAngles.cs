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
    }
}
