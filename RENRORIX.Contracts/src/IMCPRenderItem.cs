namespace RENRORIX.Contracts
{
    /// <summary>
    /// A component whose transform the engine applies to the objects drawn for it.
    /// </summary>
    public interface IMCPRenderItem : IMCPGameComponent
    {
    }
}
