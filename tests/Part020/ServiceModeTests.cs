extern alias SystemConfigAndroid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.Engine;
using RENRORIX.Tests.GameContent;
using SystemConfigAndroid::SystemConfig.Navigation;
using Xunit;
using Config = CommonShared.SystemConfig;

namespace RENRORIX.Tests.Part020
{
    /// <summary>
    /// The engine and the services the player registers, with the system config plug-in started as
    /// service mode starts it.
    /// </summary>
    [Collection("Graphics")]
    public class ServiceModeTests : IDisposable
    {
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "p020-" + Guid.NewGuid().ToString("N"));
        private readonly Config _Config;
        private readonly RENRORIXGameEngine _Engine;
        private readonly SystemConfigAndroid::SystemConfig.GameInterface _Plugin = new SystemConfigAndroid::SystemConfig.GameInterface();

        public ServiceModeTests(GraphicsFixture graphics)
        {
            Directory.CreateDirectory(_Root);
            // The activity hosting the game, as the app creates it.
            if (Game.Activity == null)
            {
                new AndroidGameActivity();
            }
            _Config = Config.Load(_Root, "SystemConfig.xml");
            var log = log4net.LogManager.GetLogger(typeof(ServiceModeTests));

            GlobalServicesHelper.InitServiceContainer(log);
            RENRORIXServiceContainer global = GlobalServicesHelper.GlobalServiceContainer;
            Replace(global, typeof(ISystemConfigHandler), new SystemConfigHandler(_Config, GlobalServicesHelper.GlobalDataStore, GlobalServicesHelper.GlobalEventSystem, log));
            Replace(global, typeof(IDataStore), GlobalServicesHelper.GlobalDataStore);
            Replace(global, typeof(List<IPluginInfo>), new List<IPluginInfo>());

            var local = new RENRORIXServiceContainer(log);
            local.AddService(typeof(IMCPSystemEventNotify), GlobalServicesHelper.GlobalEventSystem);
            local.AddService(typeof(IDataStore), GlobalServicesHelper.GlobalDataStore);
            _Engine = new RENRORIXGameEngine(GlobalServicesHelper.GlobalDataStore, null, graphics.Services, local, global, graphics.Window);
            _Engine.SetupEngine(graphics.Device, graphics.Services, new CommonShared.Display(), 1920, 1080, _Root, typeof(ServiceModeTests).Assembly);

            // As the game registers its mouse cursor when input is not disabled.
            Replace(global, typeof(BasicCursor), new BasicCursor(_Engine.UserInterfaceScreen, _Engine.GlobalContentMgr, _Engine.UserInterfaceScreen));

            _Plugin.Initialize(new PluginServices
            {
                RalvaLorcreen = _Engine.DefaultScreen,
                RENRORIXGameEngine = _Engine,
                GlobalContentManager = _Engine.GlobalContentMgr,
                LocalContentManager = _Engine.GlobalContentMgr,
                GlobalServiceContainer = global,
            });
            _Plugin.Start();
        }

        public void Dispose()
        {
            _Plugin.Stop();
            Directory.Delete(_Root, true);
        }

        private static void Replace(RENRORIXServiceContainer container, Type type, object service)
        {
            container.RemoveService(type);
            container.AddService(type, service);
        }

        private static T Find<T>(RalvaLorcreen screen, string id) where T : ButtonBase
        {
            return screen.Components.OfType<T>().Single(b => b.ButtonID == id);
        }

        [Fact]
        public void StartUpScreenSavesTheToggledSettingToSystemConfigXml()
        {
            Assert.NotNull(SystemConfigAndroid::SystemConfig.GameInterface.MainMenuHeader);
            bool enabled = _Config.StartUpScriptEnabled;

            MenuBase menu = SystemConfigAndroid::SystemConfig.GameInterface.NavigationManager.GetMenu(MenuManager.Menus.STARTUP, true);
            var toggle = Find<SystemConfigAndroid::RENRORIX.ToggleOptionsFieldButton>(menu, "StartScriptEnabled");
            Assert.Equal(enabled.ToString(), toggle.Text);
            toggle.OnButtonReleased(Keys.None);
            Find<ButtonBase>(menu, "SAVE").OnButtonReleased(Keys.None);

            Assert.Equal(!enabled, Config.Load(_Root, "SystemConfig.xml").StartUpScriptEnabled);
        }
    }
}
