namespace RENRORIX.Contracts
{
    /// Services exposed to plugins
    public interface IPluginServices
    {
        /// <summary>
        /// Each plugin gets its own local content manager and service container, plus shared global
        /// ones.
        /// </summary>
        IGameScreen GameScreen { get; }
        IMCPGameEngine RENRORIXGameEngine { get; }
        IMCPContentMgr LocalContentManager { get; }
        IMCPContentMgr GlobalContentManager { get; }
        IMCPServiceContainer LocalServiceContainer { get; }
        IMCPServiceContainer GlobalServiceContainer { get; }
    }
}
