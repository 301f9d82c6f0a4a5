/*
 * Holds the screen, the engine, the local and global content managers, and the local and global
 * service containers that are handed to plugins, as settable properties with no logic of their
 * own.
 */
namespace RENRORIX.Engine
{
    public class PluginServices : RENRORIX.Contracts.IPluginServices
    {
        public RENRORIX.Contracts.IGameScreen GameScreen { get; set; }
        public RENRORIX.Contracts.IMCPGameEngine RENRORIXGameEngine { get; set; }
        public RENRORIX.Contracts.IMCPContentMgr LocalContentManager { get; set; }
        public RENRORIX.Contracts.IMCPContentMgr GlobalContentManager { get; set; }
        public RENRORIX.Contracts.IMCPServiceContainer LocalServiceContainer { get; set; }
        public RENRORIX.Contracts.IMCPServiceContainer GlobalServiceContainer { get; set; }

        public PluginServices() { }
    }
}
