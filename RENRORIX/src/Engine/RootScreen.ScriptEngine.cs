using System.Collections.Generic;
using Common.DataManagement;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Constants;
using RENRORIX.ScriptEngineLib;

namespace RENRORIX.Engine
{
    public partial class RootScreen
    {
        /// <summary>
        /// Replaces the running script engine with a new one that reads its scripts from the
        /// script directory, creates its items on this screen and runs as the main deployment
        /// script.
        /// </summary>
        protected void CreateNewScriptEngine()
        {
            DestroyScriptEngine();

            var configuration = new Dictionary<string, object>();
            configuration[ScriptEngine.ConfigGameScreenTag] = this;
            configuration[ScriptEngine.ConfigScriptDirTag] = AppMain.SystemConfigInfo.FullScriptDirectory;
            configuration[ScriptEngine.ConfigLocalContentManagerTag] = _ContentManager;
            configuration[ScriptEngine.ConfigContentDepotTag] = ContentItem.ContentItemDepot.GetInstance();
            configuration[ScriptEngine.ConfigRootPanelTag] = _PanelContentItem;
            configuration[ScriptEngine.ConfigRootPanelOwnerTag] = true;
            configuration[ScriptEngine.ConfigVariableFactoryTag] = GlobalServicesHelper.GlobalServiceContainer.GetService<IVariableContainerFactory>();
            configuration[ScriptEngine.ConfigDownloadTag] = RENRORIXDownload.AssetManager.GetInstance();
            configuration[ScriptEngine.ConfigFontContainer] = FontsContainer.Instance;
            configuration[ScriptEngine.ConfigGlobalServiceContainer] = GlobalServicesHelper.GlobalServiceContainer;
            configuration[ScriptEngine.ConfigIsMainDeploymentScript] = true;

            _ScriptEngine = new ScriptEngine(configuration);

            // The script engine gets the time event once a second from Update.
            if (_TimeChangeEvent == null)
            {
                GlobalServicesHelper.GlobalEventSystem.Subscribe(DataDictionary.MainAppTimeSecondChangeEvent, out _TimeChangeEvent);
            }
        }

        /// <summary>
        /// A disposed screen no longer follows the engine's screen size.
        /// </summary>
        public override void Dispose()
        {
            if (_Engine != null)
            {
                _Engine.ScreenDimensionsChanged -= ScreenDimensionsChanged;
            }
            DestroyScriptEngine();
            base.Dispose();
        }
    }
}
