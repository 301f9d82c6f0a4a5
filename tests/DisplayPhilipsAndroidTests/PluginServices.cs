using RENRORIX.Contracts;

namespace RENRORIX.Tests.DisplayPhilipsAndroidTests
{
    /// <summary>
    /// What the game hands a plug-in: here only the global service container.
    /// </summary>
    public class PluginServices : IPluginServices
    {
        public IGameScreen GameScreen { get; set; }
        public IMCPGameEngine RENRORIXGameEngine { get; set; }
        public IMCPContentMgr LocalContentManager { get; set; }
        public IMCPContentMgr GlobalContentManager { get; set; }
        public IMCPServiceContainer LocalServiceContainer { get; set; }
        public IMCPServiceContainer GlobalServiceContainer { get; set; }
    }
}
