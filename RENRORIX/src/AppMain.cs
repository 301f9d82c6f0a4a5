using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml;
using Android.Content;
using Android.Preferences;
using Common.DataManagement;
using CommonShared;
using log4net;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Constants;
using RENRORIX.Engine;
using RENRORIX.RENRORIXDownload;

namespace RENRORIX
{
    /// <summary>
    /// The player's start-up state: where its files are, its system configuration, its loggers and
    /// the services shared by the engine and the plugins. Init runs once when the activity is
    /// created, before the game is built.
    /// </summary>
    public static class AppMain
    {
        private const string WatchdogEnabledPreference = "Watchdog Enabled";

        /// <summary>
        /// The folder Paths.xml is kept in, next to the preferred app directory's contents.
        /// </summary>
        public static string DefaultPath { get; private set; }

        public static Paths SystemPaths { get; private set; }

        public static SystemConfig SystemConfigInfo { get; private set; }

        public static SystemConfigHandler SystemCfgHandler { get; private set; }

        /// <summary>
        /// The music stream volume found at start, put back when the app stops.
        /// </summary>
        public static int VolumeAtStart { get; private set; }

        public static Watchdog SystemWatchDog { get; private set; }

        /// <summary>
        /// One per configured display; a display's game exits once its exitRequest is set.
        /// </summary>
        public static DisplayThread[] DisplayThreads { get; private set; }

        /// <summary>
        /// Class name of the device admin receiver, set by the activity once its kiosk service exists.
        /// </summary>
        public static string COSUName { get; set; } = string.Empty;

        public static RENRORIXServiceContainer GlobalServiceContainer => GlobalServicesHelper.GlobalServiceContainer;
        public static RENRORIXSystemEventNotify GlobalEventSystem => GlobalServicesHelper.GlobalEventSystem;
        public static DataStore GlobalDataStore => GlobalServicesHelper.GlobalDataStore;

        /// <summary>
        /// Reads Paths.xml and SystemConfig.xml (each is written with defaults when missing), sets up
        /// the loggers, registers the shared services and starts the asset manager.
        /// </summary>
        public static void Init()
        {
            DefaultPath = Path.GetDirectoryName(MiscUtilityFunctions.GetPreferredAppDirectory());
            Directory.CreateDirectory(DefaultPath);

            SystemPaths = Paths.ReadConfig(DefaultPath, DataDictionary.PathsFileName);
            string configPath = SystemPaths != null ? SystemPaths.CurrentConfigPath : DefaultPath;
            SystemConfigInfo = SystemConfig.Load(configPath, DataDictionary.EngineConfigName);

            ILog log = ConfigureLoggers();
            while (SystemConfig.SystemConfigLogMessages.Count > 0)
            {
                log.Info(SystemConfig.SystemConfigLogMessages.Dequeue());
            }
            log.Info(string.Format("Paths file: {0}, system config: {1}", Path.Combine(DefaultPath, DataDictionary.PathsFileName), SystemConfigInfo.SystemConfigFile));

            GlobalServicesHelper.InitServiceContainer(log);
            SystemCfgHandler = new SystemConfigHandler(SystemConfigInfo, GlobalDataStore, GlobalEventSystem, log);

            RENRORIXServiceContainer services = GlobalServiceContainer;
            services.AddService(typeof(ILog), DataDictionary.DebugLog, log);
            services.AddService(typeof(IMCPSystemEventNotify), GlobalEventSystem);
            services.AddService(typeof(IDataStore), GlobalDataStore);
            services.AddService(typeof(ISystemConfig), SystemConfigInfo);
            services.AddService(typeof(ISystemConfigHandler), SystemCfgHandler);
            var variableFactory = new VariableContainerFactory();
            services.AddService(typeof(IVariableContainerFactory), variableFactory);
            services.AddService(typeof(IVariableContainer), variableFactory.CreateSystemVarContainer(GlobalDataStore));
            services.AddService(typeof(IMinMax), SystemConfigInfo.MinMaxData);
            services.AddService(typeof(ISharedPreferences), PreferenceManager.GetDefaultSharedPreferences(Game.Activity));

            // The text drawing thread ends when the application exits.
            IMCPSystemEvent exitEvent;
            GlobalEventSystem.Subscribe(DataDictionary.ApplicationExitingEvent, out exitEvent);
            CommonAndroid.Android.AndroidTextThread.AppExitEvent = exitEvent.Event;

            IDSItem pathsItem = new DSItem(SystemPaths);
            GlobalDataStore.AddItem(DataDictionary.SystemPathsFileObject, ref pathsItem);

            SystemWatchDog = new Watchdog();
            DisplayThreads = Enumerable.Range(0, Math.Max(1, (int)SystemConfigInfo.Displays.DisplayCount)).Select(i => new DisplayThread()).ToArray();

            try
            {
                var audioManager = (Android.Media.AudioManager)Game.Activity.GetSystemService(Context.AudioService);
                VolumeAtStart = audioManager.GetStreamVolume(Android.Media.Stream.Music);
            }
            catch (Exception ex)
            {
                log.Debug("Could not read the start volume", ex);
            }

            HandleConnectionStatusChange();

            AssetManager.AssetCacheFolder = SystemConfigInfo.FullCacheDirectory;
            AssetManager.ScriptFolder = SystemConfigInfo.FullScriptDirectory;
            AssetManager.ScriptCacheFolder = SystemConfigInfo.FullScriptCacheDirectory;
            AssetManager.GetInstance().SetHostServices(services);
            // The deployment state machine starts from the active deployment of the system config.
            Common.Engine.DeploymentConfigHelper.SetDeploymentEvent(GlobalDataStore, GlobalEventSystem);
            SystemCfgHandler.RedeployActiveDeployment();
            AssetManager.Start();
        }

        /// <summary>
        /// Configures log4net from the logger settings of SystemConfig.xml and hands the debug and
        /// report data loggers to the shared Logging class.
        /// </summary>
        private static ILog ConfigureLoggers()
        {
            var document = new XmlDocument();
            document.LoadXml(SystemConfig.LoggerConfiguration);
            var repository = LogManager.GetRepository(typeof(Easy.Logger.Log4NetService).Assembly);
            log4net.Config.XmlConfigurator.Configure(repository, (XmlElement)document.SelectSingleNode("/configuration/log4net"));

            foreach (string name in new[] { DataDictionary.DebugLog, "ProofOfPlayLogger", "AuditLogger", "ReportDataLogger" })
            {
                LogManager.GetLogger(repository.Name, name);
            }

            ILog log = MiscUtilityFunctions.GetLogger(DataDictionary.DebugLog);
            Logging.SetLogger(log);
            Logging.SetReportDataLogger(MiscUtilityFunctions.GetLogger("ReportDataLogger"));
            return log;
        }

        /// <summary>
        /// Read from the preferences, so it also answers before the activity exists.
        /// </summary>
        public static bool IsWatchdogEnabled()
        {
            bool enabled = false;
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            return bool.TryParse(prefs?.GetString(WatchdogEnabledPreference, bool.FalseString), out enabled) && enabled;
        }

        public static void EnableWatchdog()
        {
            (Game.Activity as IRenrorixActivity)?.EnableWatchdog();
        }

        public static void DisableWatchdog()
        {
            (Game.Activity as IRenrorixActivity)?.DisableWatchdog();
        }

        /// <summary>
        /// Tells the player whether a network is up now.
        /// </summary>
        public static void HandleConnectionStatusChange()
        {
            MiscUtilityFunctions.SetNetworkAvailable(NetworkInterface.GetIsNetworkAvailable());
        }

        /// <summary>
        /// Asks every display to exit, stops the watchdog and the asset manager.
        /// </summary>
        public static void Cleanup()
        {
            if (DisplayThreads != null)
            {
                foreach (DisplayThread display in DisplayThreads)
                {
                    display.exitRequest = true;
                }
            }

            SystemWatchDog?.Exit();
            AssetManager.Stop();
        }
    }
}
