/*
 * Tests that drive the Android system config plug-in's service-mode screens by pressing their
 * buttons in code, then check what the screens wrote to SystemConfig.xml in a temporary folder.
 * ServiceModeHost builds the engine, the global and local service containers and the plug-in once
 * per process and shares them with every test. Each test instance fetches that host and starts the
 * plug-in if it is stopped. A test then gets a menu from the plug-in's navigation manager, finds
 * controls by ButtonID and presses them. It reads the file again through Saved() and compares the
 * result with the starting values in the host's Config. The mouse tests instead write
 * UserInputMgr's private raw mouse states by reflection and run one input pass per frame.
 */
extern alias SystemConfigAndroid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.Engine;
using RENRORIX.Tests.GameContent;
using SystemConfigAndroid::SystemConfig.Navigation;
using Xunit;
using Config = CommonShared.SystemConfig;
using Plugin = SystemConfigAndroid::SystemConfig.GameInterface;
using Toggle = SystemConfigAndroid::RENRORIX.ToggleOptionsFieldButton;

namespace RENRORIX.Tests.SystemConfigAndroidTests
{
    /// <summary>
    /// The engine and the services the player registers, with the system config plug-in loaded as
    /// the game loads it. The plug-in keeps its screens in static fields, so one is made for all
    /// the tests.
    /// </summary>
    public class ServiceModeHost
    {
        /// <summary>
        /// The one shared host: Get creates it on the first call and returns the same object after
        /// that, ignoring the fixture passed on later calls.
        /// </summary>
        private static ServiceModeHost _Host;

        /// <summary>
        /// A GUID in "N" form is 32 hex digits with no hyphens, so each test run gets its own
        /// folder and its own config file.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "systemconfigandroidtests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Loaded once when the host is built; tests take their expected starting values from it.
        /// </summary>
        public readonly Config Config;
        public readonly RENRORIXGameEngine Engine;
        public readonly Plugin Plugin = new Plugin();

        public static ServiceModeHost Get(GraphicsFixture graphics)
        {
            return _Host ?? (_Host = new ServiceModeHost(graphics));
        }

        private ServiceModeHost(GraphicsFixture graphics)
        {
            // The activity hosting the game, as the app creates it.
            if (Game.Activity == null)
            {
                // Only made when Game.Activity is null, so an activity that already exists is not
                // replaced; the new object is not kept here.
                new AndroidGameActivity();
            }
            Directory.CreateDirectory(Root);
            // Removes the folder and everything under it when the process exits, which is after
            // all tests in the run.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Root, true);
            // Saved() loads with the same folder and file name, so both read the one file that the
            // screens save to.
            Config = Config.Load(Root, "SystemConfig.xml");
            // The log folders the player's loggers create when it starts.
            Directory.CreateDirectory(Config.FullDebugLogDirectory);
            Directory.CreateDirectory(Config.FullProofOfPlayLogDirectory);
            Directory.CreateDirectory(Config.FullReportDataLogDirectory);
            var log = log4net.LogManager.GetLogger(typeof(ServiceModeHost));

            // Replace removes any service of the type before adding it, so the global container
            // ends up holding exactly these instances whatever it held before.
            GlobalServicesHelper.InitServiceContainer(log);
            RENRORIXServiceContainer global = GlobalServicesHelper.GlobalServiceContainer;
            Replace(global, typeof(ISystemConfigHandler), new SystemConfigHandler(Config, GlobalServicesHelper.GlobalDataStore, GlobalServicesHelper.GlobalEventSystem, log));
            Replace(global, typeof(IDataStore), GlobalServicesHelper.GlobalDataStore);
            Replace(global, typeof(List<IPluginInfo>), new List<IPluginInfo>());

            // The local container gets the same event system and data store instances as the
            // global one.
            var local = new RENRORIXServiceContainer(log);
            local.AddService(typeof(IMCPSystemEventNotify), GlobalServicesHelper.GlobalEventSystem);
            local.AddService(typeof(IDataStore), GlobalServicesHelper.GlobalDataStore);
            // Runs before the engine is built on graphics.Services, so the services passed to it
            // hold no IMCPGameEngine entry at that point.
            graphics.Services.RemoveService(typeof(IMCPGameEngine));
            Engine = new RENRORIXGameEngine(GlobalServicesHelper.GlobalDataStore, null, graphics.Services, local, global, graphics.Window);
            // Sets the engine up at 1920 by 1080, with the temporary folder as its base and the
            // test assembly passed in.
            Engine.SetupEngine(graphics.Device, graphics.Services, new CommonShared.Display(), 1920, 1080, Root, typeof(ServiceModeHost).Assembly);
            // As the game registers its mouse cursor when input is not disabled.
            Replace(global, typeof(BasicCursor), new BasicCursor(Engine.UserInterfaceScreen, Engine.GlobalContentMgr, Engine.UserInterfaceScreen));

            // Must follow SetupEngine, since it hands over the engine's default screen and content
            // manager; the global content manager also serves as the local one.
            Plugin.Initialize(new PluginServices
            {
                GameScreen = Engine.DefaultScreen,
                RENRORIXGameEngine = Engine,
                GlobalContentManager = Engine.GlobalContentMgr,
                LocalContentManager = Engine.GlobalContentMgr,
                GlobalServiceContainer = global,
            });
        }

        private static void Replace(RENRORIXServiceContainer container, Type type, object service)
        {
            container.RemoveService(type);
            container.AddService(type, service);
        }

        /// <summary>
        /// Enters service mode as the game does on F1 or an accepted PIN.
        /// </summary>
        public void EnterServiceMode()
        {
            // Test constructors call this before each test, and the test that leaves service mode
            // stops the plug-in, so the next test starts it again here.
            if (!Plugin.IsStarted)
            {
                Plugin.Start();
            }
        }

        /// <summary>
        /// Returns a new object read from the file at the time of the call, so it shows what the
        /// last SAVE wrote.
        /// </summary>
        public Config Saved()
        {
            return Config.Load(Root, "SystemConfig.xml");
        }
    }

    /// <summary>
    /// xUnit shares the Graphics collection's fixture across these tests and does not run tests of
    /// one collection in parallel.
    /// </summary>
    [Collection("Graphics")]
    public class ServiceModeTests
    {
        private readonly ServiceModeHost _Host;

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test; only the first
        /// call builds the host.
        /// </summary>
        public ServiceModeTests(GraphicsFixture graphics)
        {
            _Host = ServiceModeHost.Get(graphics);
            _Host.EnterServiceMode();
        }

        private static T Find<T>(GameScreen screen, string id) where T : ButtonBase
        {
            // Single throws when no component, or more than one, has the id, so a renamed or
            // duplicated button fails the test here.
            return screen.Components.OfType<T>().Single(b => b.ButtonID == id);
        }

        private static void Press(ButtonBase button)
        {
            // Invokes the release handler directly, as a completed press with no key, without any
            // mouse hit-testing.
            button.OnButtonReleased(Keys.None);
        }

        [Fact]
        public void StartUpScreenSavesTheToggledSettingToSystemConfigXml()
        {
            bool enabled = _Host.Config.StartUpScriptEnabled;

            MenuBase menu = Plugin.NavigationManager.GetMenu(MenuManager.Menus.STARTUP, true);
            var toggle = Find<Toggle>(menu, "StartScriptEnabled");
            // The toggle shows the bool's ToString text, "True" or "False", matching the loaded
            // value.
            Assert.Equal(enabled.ToString(), toggle.Text);
            Press(toggle);
            Press(Find<ButtonBase>(menu, "SAVE"));

            // One press flips the toggle, so the saved value is the opposite of the starting one.
            Assert.Equal(!enabled, _Host.Saved().StartUpScriptEnabled);
        }

        [Fact]
        public void NetworkScreenSavesBindingAndEncryptionSettings()
        {
            MenuBase menu = Plugin.NavigationManager.GetMenu(MenuManager.Menus.NETWORK, true);
            Press(Find<Toggle>(menu, "MulticastOnlyBind"));
            var algorithm = Find<Toggle>(menu, "EncryptionAlgorithm");
            // Starts at AES; one press moves it to XTEA, which is what the saved file must then
            // hold.
            Assert.Equal("AES", algorithm.Text);
            Press(algorithm);
            Press(Find<ButtonBase>(menu, "SAVE"));

            Config saved = _Host.Saved();
            Assert.True(saved.MulticastOnlyBind);
            Assert.Equal("XTEA", saved.EncryptionAlgorithm);
            // Only the network settings are taken from the screen.
            Assert.Equal(_Host.Config.StartupScript, saved.StartupScript);
        }

        [Fact]
        public void TheDisplayScreenSavesAChangeMadeAfterAnEarlierSave()
        {
            // Only the first display's setting is checked.
            bool constrain = _Host.Config.Displays.Displays[0].ConstrainProportions;

            MenuBase menu = Plugin.NavigationManager.GetMenu(MenuManager.Menus.DISPLAY, true);
            var toggle = Find<Toggle>(menu, "ToggleProportions");
            Press(toggle);
            Press(Find<ButtonBase>(menu, "SAVE"));
            // The first save must write the flipped value; the second press and save must then
            // write the original value back.
            Assert.Equal(!constrain, _Host.Saved().Displays.Displays[0].ConstrainProportions);
            Press(toggle);
            Press(Find<ButtonBase>(menu, "SAVE"));

            Assert.Equal(constrain, _Host.Saved().Displays.Displays[0].ConstrainProportions);
        }

        [Fact]
        public void TheDeploymentScreenWithNoDeploymentTakesTheRetrievalToggleAndACancelledNewItem()
        {
            // Precondition: the config starts with no cached deployment data.
            Assert.Empty(_Host.Config.CachedDeploymentData);

            MenuBase menu = Plugin.NavigationManager.GetMenu(MenuManager.Menus.DEPLOYMENT, true);
            // No SAVE is pressed here; the check is that the file still lists no cached deployment
            // after these presses.
            Press(Find<Toggle>(menu, "Deploy_ZalvatroServices"));
            Press(Find<ButtonBase>(menu, "New Item"));
            Press(Find<ButtonBase>(menu, "Edit Cancel"));

            Assert.Empty(_Host.Saved().CachedDeploymentData);
        }

        [Fact]
        public void TheNetworkScreenLeftRightAfterItsSaveAsksNothingThoughTheLoggerScreenIsShownFirst()
        {
            MenuBase network = Plugin.NavigationManager.GetMenu(MenuManager.Menus.NETWORK, true);
            Press(Find<Toggle>(network, "UseEncryption"));
            Press(Find<ButtonBase>(network, "SAVE"));

            // The menu manager shows the next screen before the one left checks for unsaved
            // changes; the default configuration's proof-of-play level is ALL.
            MenuBase logger = Plugin.NavigationManager.GetMenu(MenuManager.Menus.LOGGER, true);
            // Adding and force-removing the logger screen reproduces it being shown before the
            // network screen is left.
            logger.Add();
            logger.ForceRemove();
            // With the change already saved, going back must exit the network screen directly.
            network.OnBackButtonClicked();

            Assert.True(network.Exited);
        }

        /// <summary>
        /// The raw window position of a point in a component's own panel space.
        /// </summary>
        private Vector2 RawPosition(ScreenComponent component, Vector2 local)
        {
            // Multiplies the panel matrices from the component's own panel out through each
            // parent, mapping panel space to screen space. The inverse of the input manager's
            // mouse translation then turns that screen point into the raw window position the
            // input manager reads.
            Matrix panels = Matrix.Identity;
            for (PanelScaler panel = component.Panel; panel != null; panel = panel.ParentScaler)
            {
                panels *= panel.PanelMatrix;
            }
            return Vector2.Transform(Vector2.Transform(local, panels), Matrix.Invert(_Host.Engine.InputMgr.MouseInputTranslationMatrix));
        }

        /// <summary>
        /// One frame of the menu's input with the left mouse button moved from last to now at raw.
        /// </summary>
        private void MouseFrame(GameScreen menu, Vector2 raw, ButtonState last, ButtonState now)
        {
            // Both the previous and current raw states are set, so Input sees the left button go
            // from last to now. The other buttons stay released and the wheel stays at 0.
            foreach (var (field, state) in new[] { ("_LastRawMouseState", last), ("_CurrentRawMouseState", now) })
            {
                typeof(UserInputMgr).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_Host.Engine.InputMgr,
                    new MouseState((int)raw.X, (int)raw.Y, 0, state, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            }
            menu.Input();
        }

        [Fact]
        public void AClickOnAShownPopupsButtonDoesNotReachTheControlUnderIt()
        {
            MenuBase menu = Plugin.NavigationManager.GetMenu(MenuManager.Menus.LOGGER, true);
            PopupWindow popup = PopupWindowHelper.CreateRestartCancelWindow(menu);
            popup.LoadContent();
            popup.Show();
            ButtonBase cancel = popup.Btns[0];
            // The centre of the cancel button: its position plus half its width and height.
            Vector2 raw = RawPosition(cancel, cancel.Position + new Vector2(cancel.Width, cancel.Height) / 2);
            // The menu's field that lies under the popup's cancel button.
            ButtonBase under = menu.Components.OfType<ButtonBase>().First(button => button.Visible &&
                new Rectangle((int)button.Position.X, (int)button.Position.Y, button.Width, button.Height).Contains(_Host.Engine.InputMgr.GetRelativeCoordinates(button, raw)));

            // A press frame followed by a release frame makes one click at the same point.
            MouseFrame(menu, raw, ButtonState.Released, ButtonState.Pressed);
            MouseFrame(menu, raw, ButtonState.Pressed, ButtonState.Released);

            Assert.True(cancel.ReleaseTrigger);
            Assert.False(under.ReleaseTrigger);
            // Once faded out, the popup leaves the menu and blocks its input no more.
            for (int frame = 1; frame <= 4; frame++)
            {
                // Four updates, each 2 seconds long, at total times of 2, 4, 6 and 8 seconds.
                popup.Update(new GameTime(TimeSpan.FromSeconds(2 * frame), TimeSpan.FromSeconds(2)));
            }
            Assert.DoesNotContain(popup, menu.Components);
        }

        /// <summary>
        /// Types day 31 of last year's February into a log screen's date fields.
        /// </summary>
        private static int TypeTheThirtyFirstOfFebruary(MenuBase menu)
        {
            // February of last year has 28 days, or 29 in a leap year, so day 31 is always out of
            // range.
            int year = DateTime.Now.Year - 1;
            Find<InputFieldButton>(menu, "Year").Text = year.ToString();
            Find<InputFieldButton>(menu, "Month").Text = "2";
            Find<InputFieldButton>(menu, "Day").Text = "31";
            // The month's real last day, which the callers compare against.
            return DateTime.DaysInMonth(year, 2);
        }

        [Fact]
        public void ThePlayerLogScreenAppliesDay31OfFebruaryAsTheMonthsLastDay()
        {
            MenuBase menu = Plugin.NavigationManager.GetMenu(MenuManager.Menus.CONTENT_PLAYER_LOG, true);
            int lastDay = TypeTheThirtyFirstOfFebruary(menu);

            Press(Find<ButtonBase>(menu, "Apply Filter"));

            Assert.Equal(lastDay.ToString(), Find<InputFieldButton>(menu, "Day").Text);
        }

        [Fact]
        public void TheProofOfPlayLogScreenPagesBackFromDay31OfFebruary()
        {
            MenuBase menu = Plugin.NavigationManager.GetMenu(MenuManager.Menus.PROOF_OF_PLAY_LOG, true);
            int lastDay = TypeTheThirtyFirstOfFebruary(menu);
            // The page-up control is found in the menu's child screens by its handler's method
            // name; Single requires exactly one.
            ButtonBase pageUp = menu.Components.OfType<GameScreen>().SelectMany(list => list.Components.OfType<ButtonBase>())
                .Single(button => button.OnButtonReleased?.Method.Name == "OnPageUp");

            Press(pageUp);

            // Paging back from the clamped last day gives the day before it, for example 28 gives
            // 27.
            Assert.Equal((lastDay - 1).ToString(), Find<InputFieldButton>(menu, "Day").Text);
        }

        [Theory]
        [InlineData(MenuManager.Menus.CONTENT_PLAYER_LOG)]
        [InlineData(MenuManager.Menus.PROOF_OF_PLAY_LOG)]
        [InlineData(MenuManager.Menus.REPORT_DATA_LOG)]
        public void ALogScreenPagesBackAfterTheYear10000IsTyped(MenuManager.Menus screen)
        {
            MenuBase menu = Plugin.NavigationManager.GetMenu(screen, true);
            // The screen's private keyboard field, read by reflection so the typed text can be set
            // directly.
            var keyboard = (VirtualKeyboard)menu.GetType().GetField("keyboard", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            ButtonBase pageUp = menu.Components.OfType<GameScreen>().SelectMany(list => list.Components.OfType<ButtonBase>())
                .Single(button => button.OnButtonReleased?.Method.Name == "OnPageUp");

            Press(Find<InputFieldButton>(menu, "Year"));
            ((Android.Widget.EditText)typeof(VirtualKeyboard).GetField("_EditView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard)).Text = "10000";
            keyboard.HideKeyBoard();
            Press(pageUp);

            // DateTime's largest year is 9999, so the five-digit year must not survive paging.
            Assert.NotEqual("10000", Find<InputFieldButton>(menu, "Year").Text);
        }

        [Theory]
        [InlineData(MenuManager.Menus.PROOF_OF_PLAY_LOG)]
        [InlineData(MenuManager.Menus.REPORT_DATA_LOG)]
        public void ALogScreenKeepsOneRowPerPlaceThroughItsLayouts(MenuManager.Menus screen)
        {
            MenuBase menu = Plugin.NavigationManager.GetMenu(screen, true);
            // Exactly one scrolling list; it should hold one non-header item for each item
            // position.
            var list = menu.Components.OfType<Common.MenuCreation.ScrollingDropDown>().Single();
            Assert.Equal(list.TotalItemPositions, list.GetAllNonHeaderDropDownItems().Count);

            // A turn of the display lays the screen out again.
            menu.CalculateRotatedPositions(true, true);
            // Laid out rotated and then back, so the count must survive both layouts.
            menu.CalculateRotatedPositions(false, true);

            Assert.Equal(list.TotalItemPositions, list.GetAllNonHeaderDropDownItems().Count);
        }

        [Fact]
        public void BackOnTheMainPageLeavesServiceMode()
        {
            IMCPSystemEvent exited;
            // WaitOne(0) below tests whether this event has already been signalled, without
            // waiting.
            GlobalServicesHelper.GlobalEventSystem.Subscribe("ConfigMenuExitedEvent", out exited);
            // Precondition: the main page is the visible menu when back is pressed.
            Assert.IsType<SystemConfigAndroid::SystemConfig.MainConfig>(Plugin.NavigationManager.GetVisibleMenu());

            Plugin.NavigationManager.OnBackButton();

            Assert.True(exited.Event.WaitOne(0));
            // The plug-in is now stopped; the next test's constructor starts it again.
            Assert.False(_Host.Plugin.IsStarted);
        }
    }
}
