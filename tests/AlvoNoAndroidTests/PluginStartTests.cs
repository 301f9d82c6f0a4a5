/*
 * Tests of the AlvoNo plug-in on a real engine. The constructor builds a temp root and loads its
 * system config. It replaces the config, config handler, min/max data and data store in the global
 * container. It builds a local container with the event system, the data store and a private
 * depot. It then sets up a 1920x1080 engine and initializes GameInterface with both containers.
 * The tests check what plug-in start registered and wrote, the min/max menu's save, RSS ticker
 * text, a wipe-off transition, a child script engine, live data fields and the clock's minute
 * push. Dispose removes the engine registration and deletes the root.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AlvoNo;
using AlvoNo.ChildScriptEngine;
using AlvoNo.LdTable;
using AlvoNo.LiveData;
using AlvoNo.Rss;
using Common.MenuCreation;
using ContentManager.DataModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;
using RENRORIX.Engine;
using RENRORIX.RENRORIXDownload;
using RENRORIX.ScriptEngineLib;
using RENRORIX.Tests.GameContent;
using RENRORIX.Tests.RENRORIXScriptEngineLibTests;
using Xunit;
using Config = CommonShared.SystemConfig;

namespace RENRORIX.Tests.AlvoNoAndroidTests
{
    /// <summary>
    /// The engine and the services the player registers, with the AlvoNo plug-in started as the
    /// plug-in loader starts it.
    /// </summary>
    [Collection("Graphics")]
    public class PluginStartTests : IDisposable
    {
        /// <summary>
        /// A new root for each test instance; Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "alvonoandroidtests-" + Guid.NewGuid().ToString("N"));
        private readonly Config _Config;
        private readonly RENRORIXGameEngine _Engine;
        // A depot of its own, as the shared one holds other tests' items.
        private readonly IContentItemDepot _Depot = (IContentItemDepot)Activator.CreateInstance(
            typeof(PluginLoader).Assembly.GetType("RENRORIX.ContentItem.ContentItemDepot"), true);
        private readonly GameInterface _Plugin = new GameInterface();
        private readonly GraphicsFixture _Graphics;

        public PluginStartTests(GraphicsFixture graphics)
        {
            // Every engine registers itself with the game's services.
            _Graphics = graphics;
            // Clearing this first lets this test's engine register; Dispose clears it again for
            // the next test using the Graphics fixture.
            graphics.Services.RemoveService(typeof(IMCPGameEngine));
            Directory.CreateDirectory(_Root);
            // An activity is created only when none exists yet, so later test instances reuse the
            // first one.
            if (Game.Activity == null)
            {
                new AndroidGameActivity();
            }
            _Config = Config.Load(_Root, "SystemConfig.xml");
            // Plug-in start writes AlvoNoConfig.xml into this directory, which the first test
            // checks.
            Directory.CreateDirectory(_Config.FullPluginConfigDirectory);
            var log = log4net.LogManager.GetLogger(typeof(PluginStartTests));
            // The logger is set only once across all instances.
            if (Logging.Logger == null)
            {
                Logging.SetLogger(log);
            }

            GlobalServicesHelper.InitServiceContainer(log);
            RENRORIXServiceContainer global = GlobalServicesHelper.GlobalServiceContainer;
            // The global container is shared, so each test swaps in its own config-based services
            // through Replace.
            Replace(global, typeof(ISystemConfig), _Config);
            Replace(global, typeof(ISystemConfigHandler), new SystemConfigHandler(_Config, GlobalServicesHelper.GlobalDataStore, GlobalServicesHelper.GlobalEventSystem, log));
            Replace(global, typeof(IMinMax), _Config.MinMaxData);
            Replace(global, typeof(IDataStore), GlobalServicesHelper.GlobalDataStore);

            // The local container gives the engine and plug-in the event system, the data store
            // and this test's depot.
            var local = new RENRORIXServiceContainer(log);
            local.AddService(typeof(IMCPSystemEventNotify), GlobalServicesHelper.GlobalEventSystem);
            local.AddService(typeof(IDataStore), GlobalServicesHelper.GlobalDataStore);
            local.AddService(typeof(IContentItemDepot), _Depot);
            _Engine = new RENRORIXGameEngine(GlobalServicesHelper.GlobalDataStore, null, graphics.Services, local, global, graphics.Window);
            _Engine.SetupEngine(graphics.Device, graphics.Services, new CommonShared.Display(), 1920, 1080, _Root, typeof(PluginStartTests).Assembly);

            // Both content managers are the engine's global one.
            _Plugin.Initialize(new PluginServices
            {
                GameScreen = _Engine.DefaultScreen,
                RENRORIXGameEngine = _Engine,
                GlobalContentManager = _Engine.GlobalContentMgr,
                LocalContentManager = _Engine.GlobalContentMgr,
                LocalServiceContainer = local,
                GlobalServiceContainer = global,
            });
        }

        public void Dispose()
        {
            // The engine registered itself under IMCPGameEngine, so this frees that slot for the
            // next test.
            _Graphics.Services.RemoveService(typeof(IMCPGameEngine));
            Directory.Delete(_Root, true);
        }

        /// <summary>
        /// A subclass that reaches the clock's protected update and its live data container, so a
        /// test can read what was pushed under "Date/Time".
        /// </summary>
        private class Clock : ClockComponent
        {
            public Clock(IGameScreen screen, IMCPContentMgr content) : base(screen, content, null, "Clock", 200, 50) { }

            // The time the clock has pushed to its field, null until one is pushed.
            public string Pushed()
            {
                UpdateComponentsClock();
                return _LiveDataContainer.Event.Value("Date/Time");
            }
        }

        /// <summary>
        /// A subclass that shows the foreground shim's visibility to the test.
        /// </summary>
        private class Field : LiveDataBaseComponent
        {
            public Field(ComponentCreationData creation) : base(creation, new FreeFormTextData()) { }

            public bool ShimVisible => _ForegroundShim.Visible;
        }

        /// <summary>
        /// Removes before adding, so a registration left by an earlier test instance is replaced
        /// instead of clashing.
        /// </summary>
        private static void Replace(RENRORIXServiceContainer container, Type type, object service)
        {
            container.RemoveService(type);
            container.AddService(type, service);
        }

        [Fact]
        public void StartRegistersTheScriptItemsAndWritesTheConfig()
        {
            // Plug-in start must have written its config file and registered the item type names
            // the depot creates below.
            Assert.True(File.Exists(Path.Combine(_Config.FullPluginConfigDirectory, "AlvoNoConfig.xml")));
            IContentItem ticker = _Depot.CreateContentItem("ZalvaTroRssTicker", _Engine.DefaultScreen, null, null, _Engine.GlobalContentMgr);
            Assert.IsType<RssTickerItem>(ticker);
            Assert.IsType<ZalvaTroLiveDataItem>(_Depot.CreateContentItem("ZalvaTroClock", _Engine.DefaultScreen, null, null, _Engine.GlobalContentMgr));
            Assert.NotNull(_Depot.CreateContentItem("ZalvaTroHtml", _Engine.DefaultScreen, null, null, _Engine.GlobalContentMgr));
        }

        [Fact]
        public void MinMaxMenuSavesTheEnabledMinimumToSystemConfigXml()
        {
            // Pressing MIN/MAX DATA opens the min/max screen.
            var menu = (AlvoNoMenu)_Plugin.GetMenu(_Engine);
            menu.Components.OfType<BigMenuButton>().Single(b => b.ButtonID == "MIN/MAX DATA").OnButtonReleased(Keys.None);

            // The min/max menu is a screen of its own, not one of the AlvoNo menu's components.
            Assert.Empty(menu.Components.OfType<AlvoNoMinMaxMenu>());
            // The min/max screen is only reachable through the menu's private field.
            var minMax = (AlvoNoMinMaxMenu)typeof(AlvoNoMenu).GetField("_AlvoNoMinMaxMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu);
            minMax.Components.OfType<IconButton>().Single(b => b.ButtonID == "ENABLE MIN").OnButtonReleased(Keys.None);
            var pad = minMax.Components.OfType<MinMaxPinPad>().Single();
            pad.Update(new GameTime());
            // Typing 5, 0 and Enter gives a minimum that reads back as 5000 below, so the entered
            // 50 is stored times 100.
            foreach (Keys key in new[] { Keys.D5, Keys.D0, Keys.Enter })
                pad.ButtonEventTrigger(key);
            minMax.Components.OfType<IconButton>().Single(b => b.ButtonID == "SAVE").OnButtonReleased(Keys.None);

            // Reloading from disk proves the save wrote SystemConfig.xml; max stays disabled
            // because only min was enabled.
            Config saved = Config.Load(_Root, "SystemConfig.xml");
            saved.MinMaxData.GetMinMaxData(out bool minEnabled, out uint minValue, out bool maxEnabled, out _);
            Assert.True(minEnabled);
            Assert.Equal(5000u, minValue);
            Assert.False(maxEnabled);
        }

        [Fact]
        public void RssTickerShowsTheFeedTitleAndItems()
        {
            // With ShowDescriptionRss on, each item's description follows its title.
            var ticker = new RssTickerComponent(_Engine.DefaultScreen, _Engine.GlobalContentMgr, _Engine.DefaultScreen) { ShowDescriptionRss = true };
            // Setting TickerText to RSS XML replaces it with the formatted text that the assertion
            // reads back.
            ticker.TickerText = "<rss><channel><title>News</title><item><title>One</title><description>&lt;b&gt;First&lt;/b&gt;</description></item>" +
                "<item><title>Two</title><description>Second</description></item></channel></rss>";

            // The description's markup becomes spaces; items are parted by a bullet.
            Assert.Equal("News: One -  First   \u25CF  Two - Second", ticker.TickerText);
        }

        [Fact]
        public void RssTickerShowsNoRawTextOfACutOffFeed()
        {
            var ticker = new RssTickerComponent(_Engine.DefaultScreen, _Engine.GlobalContentMgr, _Engine.DefaultScreen);
            // The feed ends before its elements close, so the ticker shows nothing rather than the
            // raw XML.
            ticker.TickerText = "<rss><channel><title>News</title><item><title>One</title>";

            Assert.Equal(string.Empty, ticker.TickerText);
        }

        [Fact]
        public void WipeOffTakesTheItemOffTheScreen()
        {
            // The item is created through the depot by its registered name.
            IContentItem html = _Depot.CreateContentItem("ZalvaTroHtml", _Engine.DefaultScreen, null, null, _Engine.GlobalContentMgr);
            var component = (ScreenComponent)html.GetComponent();
            try
            {
                // The item starts fully opaque.
                Assert.Equal(255, component.ScreenComponentColor.A);

                // As a script's TRANSITION EFFECT="WIPE OFF" reaches the item.
                html.Transition(new ConcurrentDictionary<string, IScriptAttribute>
                {
                    ["EFFECT"] = new ScriptAttribute { Value = "WIPE OFF" },
                    ["DURATION"] = new ScriptAttribute { Value = "500" },
                });
                // One second past the engine's current time is beyond the 500 ms duration, so the
                // wipe has finished and alpha has reached 0.
                component.TransHelper.Update(new GameTime(_Engine.CurrentGameTime.TotalGameTime + TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)));

                Assert.Equal(0, component.ScreenComponentColor.A);
            }
            finally
            {
                // Disposing in finally frees the item even if an assertion fails.
                html.Dispose();
            }
        }

        [Fact]
        public void ChildScriptLoadsAndItsFirstItemPlaysInThePanel()
        {
            string script = Path.Combine(_Root, "child.xml");
            // The script holds one 800x600 region MAIN whose block creates a TEXT item FIRST and
            // then waits.
            File.WriteAllText(script, "<SCRIPT><REGIONSBLOCK><REGION NAME=\"MAIN\" WIDTH=\"800\" HEIGHT=\"600\"><SCRIPTBLOCKS>" +
                "<SCRIPTBLOCK NAME=\"MAIN\"><CREATEITEM TYPE=\"TEXT\" NAME=\"FIRST\" TEXT=\"child\" /><WAIT DURATION=\"-1\" />" +
                "</SCRIPTBLOCK></SCRIPTBLOCKS></REGION></REGIONSBLOCK></SCRIPT>");
            // The child engine makes its items through the player's depot, with the data helper's variables.
            Replace(GlobalServicesHelper.GlobalServiceContainer, typeof(IContentItemDepot), _Depot.GetType().GetMethod("GetInstance").Invoke(null, null));
            // The child engine needs a variable container factory in the global container.
            Replace(GlobalServicesHelper.GlobalServiceContainer, typeof(IVariableContainerFactory), new Common.DataManagement.VariableContainerFactory());
            var variables = new Common.DataManagement.SystemVariableContainer(GlobalServicesHelper.GlobalDataStore);
            // The helper answers only Variables; every other call gets null.
            var helper = Fake.Of<IExpandingDataHelper>((m, a) => m == "get_Variables" ? variables : null);
            // A 640x360 child engine component named CHILD, added to the screen and given its data
            // helper before the script engine is created.
            var component = new EngineComponent(_Engine.DefaultScreen, _Engine.GlobalContentMgr, "CHILD", null, 640, 360);
            component.AddComponent(_Engine.DefaultScreen);
            component.SetDataHelper(helper);
            try
            {
                component.CreateScriptEngine(script);
                // Creating the script engine puts exactly one scaler panel among the component's
                // children.
                var panel = component.Components.OfType<EngineSubPanelScaler>().Single();
                // Three updates at 100, 200 and 300 ms give the child script time to build its
                // region and item.
                for (int i = 1; i <= 3; i++)
                    panel.Update(new GameTime(TimeSpan.FromMilliseconds(100 * i), TimeSpan.FromMilliseconds(100)));

                // The script's region plays in the panel, and the text item in the region.
                var region = Assert.IsAssignableFrom<RegionItem>(Assert.Single(panel.ParentItem.ChildContentItems));
                // Only the end of the name is checked, since the item's full name carries more
                // than the script's NAME.
                Assert.EndsWith("FIRST", Assert.IsType<TextContentItem>(Assert.Single(region.ChildContentItems)).Name);
            }
            finally
            {
                // Disposing the component frees the child engine.
                component.Dispose();
            }
        }

        [Fact]
        public void AssembliesPanelArrangedFirstWithoutAResolverStartsFromAnEmptyContainer()
        {
            var clock = new Clock(_Engine.MainAppScreen, _Engine.GlobalContentMgr);
            var panel = new LiveDataAssembliesPanel(_Engine.MainAppScreen, _Engine.GlobalContentMgr, clock, "Grid",
                new TableLayoutHelper(clock, new TabularEventListLayout()));

            // An empty layout and a null resolver are passed, and the test passes if this call
            // returns without throwing.
            panel.ArrangeAssembliesWithPositionChange(new List<AssemblyPositionInfo>(), null);
        }

        [Fact]
        public void HiddenFieldStaysHiddenWhenItsEventDataUpdates()
        {
            var clock = new Clock(_Engine.MainAppScreen, _Engine.GlobalContentMgr);
            var field = new Field(new ComponentCreationData(clock, _Engine.MainAppScreen, clock, 1, 0, 0, 200, 50, new RENRORIXTextResolver()));
            // Create builds the shim before the field is hidden.
            field.Create();

            field.Hide();
            // An event data update after Hide must not show the shim again.
            field.UpdateEventData();

            Assert.False(field.ShimVisible);
        }

        [Fact]
        public void MinuteResolutionPushesTheTimeOnlyAtTheStartOfAMinute()
        {
            // Second zero is the one second in which the minute mode pushes.
            while (DateTime.Now.Second == 0 || DateTime.Now.Second == 59)
                Thread.Sleep(200);

            // The page duration the clock shim gives a minute resolution: half of it, capped at one second.
            var minute = new Clock(_Engine.MainAppScreen, _Engine.GlobalContentMgr) { PageDuration = Math.Min(60000 / 2.0, 1000) };
            // This page duration is Math.Min(30000, 1000) = 1000, and the next clock's is
            // Math.Min(500, 1000) = 500; outside second zero only the 500 one pushes.
            Assert.Null(minute.Pushed());

            var second = new Clock(_Engine.MainAppScreen, _Engine.GlobalContentMgr) { PageDuration = Math.Min(1000 / 2.0, 1000) };
            Assert.NotNull(second.Pushed());
        }
    }
}
