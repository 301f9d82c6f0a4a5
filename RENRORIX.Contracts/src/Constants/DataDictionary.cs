using System;
using System.Resources;

namespace RENRORIX.Contracts.Constants
{
    /// <summary>
    /// String keys shared across the application for data-store entries, event names, logs,
    /// configuration files and plugins. Producers and consumers match on these exact strings, so
    /// changing a value breaks every stored entry or subscriber that uses the old one.
    /// </summary>
    public static class DataDictionary
    {
        #region Data keys for the Data Store
        /// <summary>
        /// Stores the DateTime taken at splash launch.
        /// </summary>
        public const string AppStartTime = @"ApplicationStartTime"; // DateTime.Now at Splash launch
        public const string SystemPathsFileObject = @"SystemPathsData"; // StorageService
        public const string TickerSpeed = @"TickerSpeed";

        #region Text size
        /// <summary>
        /// These text size keys are plain upper-case strings with no prefix, so they must stay
        /// distinct from every other key in the shared store.
        /// </summary>
        public const string ActiveGame = "ACTIVEGAME";

        public const string MIN_ENABLED = "MINENABLED";
        public const string MIN_VALUE = "MINVALUE";
        public const string MAX_ENABLED = "MAXENABLED";
        public const string MAX_VALUE = "MAXVALUE";
        #endregion
        #region Content freshness, and caching
        /// <summary>
        /// Keys for content freshness and cache cleanup timing.
        /// </summary>
        public const string ResourceUpdateExpiration = "UpdateExpiration";
        public const string ResourceCleanupInterval = "CleanupInterval";
        public const string ResourceLinger = "Linger";
        public const string DeploymentStatusSymbolChange = "DeploymentStatusSymbolChange";
        #endregion
        #region Main deployment and other channel handling in the DSM
        /// <summary>
        /// Suffixes and prefixes are joined to build per-deployment keys. For example,
        /// DsmPrefixTranslationEvent plus DsmSuffixMainDeployment gives "DSMTranslation_Main".
        /// </summary>
        public const string DsmSuffixMainDeployment = "Main";
        public const string DsmSuffixChildDeployment = "DSMDeploy";
        public const string DsmPrefixDeploymentInfo = "DSMCacheDeployment_"; // Source DSI's Main Deployment Data n stuff
        public const string DsmPrefixDataModelEvent = "DSMDataModel_"; // Channel Data Model Complete Event
        public const string DsmPrefixTranslationEvent = "DSMTranslation_"; // Channel Content Translation Complete Event
        public const string DsmPrefixStartupCompleteEvent = "DSMStartCompleteEvent_"; // Last Source Channel Startup Complete Event
        public const string DsmPrefixStateChangeEvent = "DSMDeploymentStateEvent_"; // A Source Channel has changed playback state
        public const string MainDeploymentRetrievalInfo = "MainDeploymentRetrievalInformation"; // Retrieve Single Source content
        public const string RedeployEventTrigger = "ReDeploymentEventTrigger"; // Redeployment Complete Event
        /// <summary>
        /// This value is identical to MainDeploymentEventName, so both names refer to the same
        /// event key.
        /// </summary>
        public const string MainDeploymentTranslationEvent = DataDictionary.DsmPrefixTranslationEvent + DataDictionary.DsmSuffixMainDeployment; // Single Main Deployment Existing but not Used Content Translation Complete Event
        /// <summary>
        /// Evaluates to "DSMCacheDeployment_Main".
        /// </summary>
        public const string MainDeploymentDataStoreInfo = DataDictionary.DsmPrefixDeploymentInfo + DataDictionary.DsmSuffixMainDeployment; // Single Main Deployment Cache Key 
        /// <summary>
        /// Evaluates to "DSMStartCompleteEvent_Main".
        /// </summary>
        public const string MainDeploymentStartupCompleteEvent = DataDictionary.DsmPrefixStartupCompleteEvent + DataDictionary.DsmSuffixMainDeployment; // Single Main Deployment Startup Event 
        /// <summary>
        /// Evaluates to "DSMDeploymentStateEvent_Main".
        /// </summary>
        public const string MainDeploymentStateChangeEvent = DataDictionary.DsmPrefixStateChangeEvent + DataDictionary.DsmSuffixMainDeployment; // Single Main Deployment State Change Event 
        /// <summary>
        /// Evaluates to "DSMTranslation_Main", the same string as MainDeploymentTranslationEvent,
        /// so subscribers to either name receive the same event.
        /// </summary>
        public const string MainDeploymentEventName = DataDictionary.DsmPrefixTranslationEvent + DataDictionary.DsmSuffixMainDeployment; // DSMTranslation_Main
        #endregion
        #region
        /// <summary>
        /// The constant name and its string value differ; consumers match on the value
        /// "AccessButtonPositionChange".
        /// </summary>
        public const string AccessButtonLayoutChanged = "AccessButtonPositionChange";
        public const string ConfigButtonPressedEvent = @"ConfigButtonPressedEvent";
        public const string ConfigMenuExitedEvent = @"ConfigMenuExitedEvent";

        public const string ActiveConfigurationChanged = @"ActiveConfigurationChanged";

        /// <summary>
        /// ZALVATRO Plugin messages.
        /// These allow for your messages to be handled by the ZALVATRO Plugin
        /// </summary>
        public const string NetworkBindAdapter = @"NetworkBindAdapter";
        /// <summary>
        /// Keys for network binding and download concurrency settings.
        /// </summary>
        public const string NetworkBindMACAddress = @"NetworkBindMACAddress";
        public const string MaximumConcurrentDownloads = @"MaxConcurrentDownloads";

        /// <summary>
        /// Message that the ZALVATRO Downloader Service calls through the AlvoNo.cs class to resend script events.
        /// </summary>
        public const string ResendScriptEvents = @"ResendScriptEvents";

        /// <summary>
        /// Message (Boolean) that the ZALVATRO Downloader Service calls through the AlvoNo.cs class to instruct the deployment
        /// manager to flush the content cache.
        /// </summary>
        public const string FlushContentCache = @"FlushContentCache";
        #endregion

        /// <summary>
        /// Tell RENRORIX what is the name of this hardware platform.
        /// </summary>
        public const string Platform = @"_PLATFORM";

        /// <summary>
        /// RENRORIX Software version to identify base software build revision level.
        /// </summary>
        public const string RENRORIXVersion = @"_SOFTWAREVERSION";

        /// <summary>
        /// RENRORIX build number
        /// </summary>
        public const string RENRORIXBuildNumber = @"_BUILDNUMBER";

        #region Default logs
        /// <summary>
        /// Logger names, kept apart from the log file name prefixes defined further down.
        /// </summary>
        public const string DebugLog = @"DebugLog";
        public const string ProofOfPlayLogger = @"ProofOfPlayLogger";
        public const string AuditLogger = @"AuditLogger";
        public const string ReportDataLog = @"ReportDataLogger";
        #endregion

        #region screenshot related
        public const string ScreenShotClassData    = @"ScreenShotClassData";
        public const string ScreenShotCapturedEvent = @"ScreenShotCapturedEvent";
        /// <summary>
        /// A fixed file name, so each new capture reuses the same name.
        /// </summary>
        public const string ScreenShotFilename     = @"ScreenShot.png";
        #endregion

        #region log upload related
        /// <summary>
        /// Event names for uploads, each paired with an interval key where one exists.
        /// </summary>
        public const string ScreenshotUpload    = @"ScreenShotUploadEvent";
        public const string LogUpload           = @"LogUploadEvent";
        public const string StatusUpload        = @"StatusUploadEvent";
        public const string LogUploadInterval   = @"LogUploadInterval";
        public const string StatusUploadInterval= @"StatusUploadInterval";

        // Event handler retrieval for when log file is rolled over due to file max size
        public const string LogRollOverSizeEvent = @"LogRollOverSizeEvent";
        // Event handler retrieval for when log file is rolled over due to interval
        public const string LogRollOverTimeEvent = @"LogRollOverTimeEvent";
        // used to store the value of the transaction Id used for firsts and last sent logs.
        public const string LastPlaysLogTransactionId = @"LastPlaysLogTransactionId";

        // Used to store the last time we uploaded the RENRORIX log to the server.
        public const string LastLogUploadTime = @"LastLogUploadTime";

        // Used to store the last time we uploaded the RENRORIX dynamic status to the server.
        public const string LastStatusUploadTime = @"LastStatusUploadTime";

        // Used to store the unique indentifier for the device. 
        public const string UniqueDeviceID = @"UniqueDeviceID";
        #endregion

        /// <summary>
        /// This is the keys that are used to persist the value settings in ApplicationSettings.
        /// </summary>
        public const string ZalvatroProgressivePacket = @"ZalvaTroProgressivePacket";
        /// <summary>
        /// The key string differs in casing from ZalvatroProgressivePacket, so the two keys must be
        /// written exactly as they stand.
        /// </summary>
        public const string ZalvatroProgressiveMCastTimeout = @"ZalvatroProgressiveMCastTimeout";
        #endregion

        #region engine config file names
        // The name of the file that contains the list of plugins to RENRORIX
        public const string PluginListName = @"PluginList.xml";


        // The bulk of the engine config goes here
        public const string EngineConfigName = @"SystemConfig.xml"; // Holds system config details

        // Last known static paths to the data directories.
        public const string PathsFileName = @"Paths.xml";

        /// <summary>
        /// Configuration file names, used as plain file names.
        /// </summary>
        public const string CacheMap = @"CacheMap.xml";

        public const string LogFilesUploadedRecord = @"LogFilesUploadedRecord.xml";
        #endregion

        #region MonoGame DLL name
        // Assemblies that make up the plugins in RENRORIX.exe
        public const string InvalidPluginDll = @"";
        /// <summary>
        /// Plugin assembly names, given without a file extension.
        /// </summary>
        public const string SystemConfigDll = @"SystemConfigAndroid"; // Plugin controlling System Config screen 
        public const string SignMonitorDll = @"SignMonitorAndroid"; // Plugin controlling the SignMonitor
        public const string AlvoNoDll = @"AlvoNoAndroid"; // Plugin that Queries the server and hopefully manages the local cache
        /// <summary>
        /// This is a platform name, not an assembly name.
        /// </summary>
        public const string RenrorixPlatform = "Android";

        /// <summary>
        /// Philips control plugin DLL
        /// </summary>
        public const string PhilipsPluginDll = @"DisplayPhilipsAndroid";

        /// <summary>
        /// The assembly name for the push notification plugin.
        /// </summary>
        public const string PushNotificationPluginDll = @"PushNotificationPluginAndroid";

        /// <summary>
        /// The android version of the location services plugin.
        /// </summary>
        public const string LocationServicesPluginDll = @"LocationServicesAndroid";

        /// <summary>
        /// The android version of the location services plugin that utilitizes the direct GPS hardware
        /// </summary>
        public const string GpsServicesPluginDll = @"GPSServices";

        /// <summary>
        /// The android version of the gps location services plugin, what the plugin does.
        /// </summary>
        public const string GpsServicesPluginFriendlyName = @"GPS Service (GPS Location, compass)";

        /// <summary>
        /// The android version of the location services plugin, what the plugin does.
        /// </summary>
        public const string LocationServicesPluginFriendlyName = @"Location Services (beaconing)";

        /// <summary>
        /// The friendly name of the push notifications plugin
        /// </summary>
        public const string PushNotificationPluginFriendlyName = @"GCM Push Notifications";

        /// <summary>
        /// Plugin friendly name for the Philips LED constrol plugin
        /// </summary>
        public const string PhilipsPluginDllFriendly  = @"Philips LED Control";
        #endregion

        #region Store and sync text scaling values
        /// <summary>
        /// The actual native portrait setting detected at an off-angle rotation value.
        /// </summary>
        public const string SystemInPortraitMode = @"InPortraitMode";

        /// <summary>
        /// The required set of permissions that the main app was compiled with.
        /// </summary>
        public const string RequestedMainAppPermissions = @"RequestedBasicPermissions";

        // The last known value for storage permissions, considered on startup when API23+ is in use.
        public const string LastKnownStoragePreferences = @"LAST_KNOWN_STORAGE_PREFERENCE";

        // The picture configured for System Config
        public const string SystemConfigScreen                      = @"SystemConfigScreen";

        /// <summary>
        /// (Event name) To announce when the System Configuration screen is launched or a setting was changed.
        /// The configuration screen will need to subscribe to this event.
        /// </summary>
        public const string SystemConfigUpdateEvent                 = @"SystemConfigUpdateEvent";

        /// <summary>
        /// (Event name) SignMonitor changed its state.
        /// </summary>
        public const string SignMonitorStateChangeEvent             = @"SignMonitorStateChangeEvent";

        /// <summary>
        /// Sign Monitor current state.  See SignMonitorState enum for the various options.
        /// </summary>
        public const string SignMonitorCurrentState                 = @"SignMonitorCurrentState";

        // Menu header size size
        public const string MenuHeaderSize_Landscape                = @"HeaderSize_Landscape";
        /// <summary>
        /// Portrait counterpart to the landscape header size key above.
        /// </summary>
        public const string MenuHeaderSize_Portrait                 = @"HeaderSize_Portrait";

        /// <summary>
        /// Key for whether the device allows rotation.
        /// </summary>
        public const string DeviceAllowsRotation                    = @"DeviceAllowsRotation";

        // Class for sending a message when the RENRORIX application is about to close itself.
        public const string ApplicationExitingEvent                      = @"ApplicationExitingEvent";

        // Application exiting code for extended use as indicated by an application abnormal termination
        public const string EXIT_CODE_CONST = "Exit_Code";

        // Whether the pop up requiring internet connection was shown.
        public const string InternetConnectionRequiredPopUpShown  = @"WasInternetConnectionRequiredPopUpShown";


        /// <summary>
        /// Names of content panel levels, as upper-case strings.
        /// </summary>
        public const string PanelPlaylist = @"PLAYLIST";
        public const string PanelTemplate = @"TEMPLATE";
        public const string PanelRegion = @"REGION";
        public const string PanelItem = @"ITEM";
        public const string PanelCategory = @"CATEGORY";
        public const string PanelCollection = @"COLLECTION";
        #endregion

        #region Log file prefix
        /// <summary>
        /// Default log prefixes
        /// </summary>
        public const string     LogPrefix_PlayerLog   = @"PlayerLog";
        /// <summary>
        /// Log file prefixes; note that the proof-of-play log prefix is "Plays".
        /// </summary>
        public const string     LogPrefix_PoPLog      = @"Plays";
        public const string     LogPrefix_AuditLog    = @"Audit";
        public const string     LogPrefix_ReportDataLog    = @"ReportDataLog";
        #endregion

        #region log uploading
        /// <summary>
        /// Folder that holds logs after they are uploaded.
        /// </summary>
        public const string LogUploadFolder = "UploadedLogs";
        #endregion

        #region Push Notification Settings
        /// <summary>
        /// The message in the last push notification recieved
        /// </summary>
        public const string LastPushNotification_Message = @"LastPushNotification_Message";

        /// <summary>
        /// Event key raised when a user clicks a push notification.
        /// </summary>
        public const string OnUserClickedPushNotification = @"OnUserClickedPushNotification";
        #endregion

        #region Geofence settings
        /// <summary>
        /// Event key raised when a geofence is triggered.
        /// </summary>
        public const string OnTriggeredGeofence = @"OnTriggeredGeofence";

        /// <summary>
        /// The id of the dataset that should be read from when GPS locations enter a perimiter
        /// </summary>
        public const string GeofencingTrigger_DataSet_Enter    = @"GeofencingTrigger_DataSet_Enter";


        /// <summary>
        /// The id of the dataset that should be read from when GPS locations exit a perimiter
        /// </summary>
        public const string GeofencingTrigger_DataSet_Exit     = @"GeofencingTrigger_DataSet_Exit";
        #endregion

        /// <summary>
        /// TO check to see if the application is done loading initial content.  Event specified for this purpose as the main deployment
        /// could not be fetched or something.
        /// </summary>
        public const string MainAppDoneLoadingEvent = @"MainAppDoneLoadingEvent";

        /// <summary>
        /// The constant name says SecondChange, but the string value is "MainAppTimeChangedEvent".
        /// </summary>
        public const string MainAppTimeSecondChangeEvent    = @"MainAppTimeChangedEvent";
    
        #region Data related
        /// <summary>
        /// Prefix that marks a value as referring to Android content data.
        /// </summary>
        public const string ContentDataIndicator = @"content://";
        #endregion

        /// <summary>
        /// This is the friendly name that is used when tagging background images.
        /// </summary>
        public const string BackGroundImageFriendlyName = @"backGRoundImage-scripted";

        #region RENRORIX Registry names
        /// <summary>
        /// The registry key that holds the keys and values.
        /// </summary>
        public const string RenrorixHklmSoftwareRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Four Winds Interactive\MonoGame Content Player";
        /// <summary>
        /// The registry value name holding the data directory path.
        /// </summary>
        public const string RenrorixDataPathRegValueName = @"DataDir";
        #endregion

       #region Default formatting and masking
        /// <summary>
        /// A fixed value mask for a secure text field
        /// </summary>
        public const string SecureTextMask = @"********";

        /// <summary>
        /// A default cache dictionary key where an observable event 
        /// placeholder deployment content is indexed.
        /// </summary>
        public const string DefaultDeploymentKey = @"(global)";
        #endregion

        /// <summary>
		/// Flag to log video messages
		/// </summary>
		public const string VideoMessagesVerbose = @"_VIDEO_MESSAGES_VERBOSE";

         /// <summary>
		/// Flag to log asset messages (files added/removed/modified while monitoring on large content)
		/// </summary>
		public const string AssetMessagesVerbose = @"_ASSET_MESSAGES_VERBOSE";

        /// <summary>
		/// Flag to log the data share 
		/// </summary>
		public const string LiveDataMessagesVerbose = @"_LIVE_DATA_MESSAGES_VERBOSE";

        /// <summary>
		/// Flag to log the general content control
		/// </summary>
		public const string RENRORIXContentMessagesVerbose = @"_MCPCONTENT_MESSAGES_VERBOSE";

        /// <summary>
        /// Required by external applications to provide the instance with the ID
        /// identifying the user.
        /// </summary>
        public const string ReaderIdEventName       = @"READERID";

        /// <summary>
        /// Required by external applications to toggle the player in and out of full screen.true/false.
        /// </summary>
        public const string ToggleFullScreenEvent   = @"TOGGLE_FULL_SCREEN";

        /// <summary>
        /// Model for storing the platform display orientation,
        /// valid values: floating point values .25, .50, .75, and 1.00
        /// </summary>
        /// <remarks>
        /// 25% - 90 deg (or 270 deg)
        /// 50% - flip horizontal or vertical (180 deg)
        /// 75% - 270 deg (or -90 deg)
        /// 100% - normal position (0 deg)
        /// </remarks>
        public const string DisplayOrientation      = @"_orientation";

        #region PUSH NOTIFICATION HANDLING
        /// <summary>
        /// Event to be exclusively consumed by the ZalvaTroApp.cs class and never used
        /// anywhere else; this signals that an intent is pending click processing
        /// when the application is ready to process those intents.  This signal ensures
        /// intents are processed when the application is loaded in memory and ready for it.
        /// </summary>
        public const string PushNotification_PendingClick = @"PENDING_CLICK_NOTIFICATION";

        /// <summary>
        /// Key for the remote message extra carried in the notification intent.
        /// </summary>
        public const string PushNotification_ExtraFCMMessage = @"EXTRA_REMOTE_MESSAGE";
        #endregion

        #region full sync messages/info
        /// <summary>
        /// Parameter name that carries the remote file path.
        /// </summary>
        public const string RemoteFilePathParameter = @"RemoteFilePath";
        #endregion

        #region Android Specific
        #region Text size
        /// <summary>
        /// Custom event raised when the whole display template is scaled up, event args needs to be provided as a float type
        /// containing the scale size original pixel height / new pixel height
        /// </summary>
        public const string ScriptTemplateSizeChanged           = @"ScriptTemplateSizeChanged";
        #endregion
        #endregion
    }
}
