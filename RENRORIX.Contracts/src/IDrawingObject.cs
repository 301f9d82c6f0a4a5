namespace RENRORIX.Contracts
{
    /// <summary>
    /// One queued draw call of the engine's render lists.
    /// </summary>
    public interface IDrawingObject
    {
    }
}
