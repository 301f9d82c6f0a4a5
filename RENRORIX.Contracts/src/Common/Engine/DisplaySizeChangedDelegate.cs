namespace Common.Engine
{
    /// <summary>
    /// Called by the engine when the display size or rotation changes.
    /// </summary>
    public delegate void DisplaySizeChangedDelegate(uint width, uint height, uint rotation);
}
