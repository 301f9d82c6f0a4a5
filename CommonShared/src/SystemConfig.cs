/*
 * Holds system settings, reads and writes them as one XML file, and derives folder paths and a
 * log4net configuration from them. Load and LoadWithXmlReader both run LoadSysConfig, which reads
 * through XmlSerializer (LoadOnly) or through ReadConfig's hand-written walk of ReadMainElements
 * and its nested Read callbacks. When the file is missing or unreadable it writes a default file,
 * then runs the Validate steps and saves once if any of them asked for it. The file path, root
 * directory, pending logger config and message queue are static, so all instances share what the
 * last load set. LoggerConfiguration is built from the config a load leaves behind, so read it
 * after loading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

using Easy.Logger;

using log4net;

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Contracts.BaseClasses;

namespace CommonShared
{
    /// <summary>
    /// Serializes under a SystemConfig root element. Each public member's XmlElement name is
    /// repeated by hand in ReadMainElements, so an element renamed in one place must be renamed in
    /// the other, or the XmlReader path will skip it.
    /// </summary>
    [XmlRoot("SystemConfig")]
    public class SystemConfig : XmlReadHelper, ISystemConfig
    {
        #region DependencyProperties

        [XmlElement("MouseCursorEnabled")]
        public bool MouseCursorEnabled = true;

        [XmlElement("ConfigurationAccessInfo")]
        public ConfigurationAccess ConfigAccess = new ConfigurationAccess();

        [XmlElement("MinMaxInfo")]
        public MinMax MinMaxData = new MinMax();

        [XmlElement("DisplayConfig")]
        public DisplayConfig Displays;

        [XmlElement("LoggerConfig")]
        public LoggerConfig Loggers;

        /// <summary>
        /// Has no XmlElement attribute, so XmlSerializer writes it under its own field name,
        /// StatusUploadInterval, which is the name ReadMainElements looks for; the reader path
        /// passes this same initial value to ReadChildInt as its fallback.
        /// </summary>
        public int StatusUploadInterval = 3600000;

        [XmlElement("ContentRoot")]
        public string ContentRootDirectory = string.Empty;

        [XmlElement("ScriptsRoot")]
        public string ScriptRootDirectory = string.Empty;

        [XmlElement("PluginConfigRoot")]
        public string PluginConfigDirectory { get; set; }

        [XmlElement("LogMaxSize")]
        public string LogMaxSize = string.Empty;

        [XmlElement("LogMaxBackups")]
        public string LogMaxBackups = string.Empty;

        [XmlElement("LogAgeLimitDays")]
        public string LogAgeLimitDays = string.Empty;

        [XmlElement("LogDirectorySizeLimit")]
        public string LogDirectorySizeLimit = string.Empty;

        [XmlElement("DeploymentId")]
        public string DeploymentId { get; set; } = string.Empty;

        #region Network parameters

        /// <summary>
        /// Backed by a protected field rather than an auto-property because
        /// ValidateNetworkParameters and CreateDefaultSystemConfig pass the backing fields by ref
        /// to FindNetworkAdapter, and C# can't pass a property by ref.
        /// </summary>
        [XmlElement("NetworkBindAddress")]
        public string NetworkBindAddress
        {
            get { return _NetworkBindAddress; }
            set { _NetworkBindAddress = value; }
        }

        /// <summary>
        /// XmlSerializer writes a byte array as base64 text; the reader path reads the same element
        /// through ReadChildBytes.
        /// </summary>
        [XmlElement("NetworkMACAddress")]
        public byte[] NetworkMACAddress
        {
            get { return _NetworkMACAddress; }
            set { _NetworkMACAddress = value; }
        }

        /// <summary>
        /// Starts as Any; the by-ref call to FindNetworkAdapter during a load or default creation
        /// can replace it in place.
        /// </summary>
        protected string _NetworkBindAddress = "Any";

        protected byte[] _NetworkMACAddress;

        [XmlElement("MulticastOnlyBind")]
        public bool MulticastOnlyBind;

        [XmlElement("BroadcastTTL")]
        public Int32 BroadcastTTL = 1;

        [XmlElement("MulticastTTL")]
        public Int32 MulticastTTL = 1;

        [XmlElement("EncryptionKey")]
        public string EncryptionKey = string.Empty;

        [XmlElement("EncryptionAlgorithm")]
        public string EncryptionAlgorithm = string.Empty;

        [XmlElement("UseEncryption")]
        public bool UseEncryption;

        #endregion

        #region System Password

        [XmlElement("SystemPassword")]
        public string SystemPassword = string.Empty;

        [XmlElement("LoginRequired")]
        public bool LoginRequired = true;

        /// <summary>
        /// Each pin is written as its own Pins element with no wrapper, because XmlElement on a
        /// list flattens it; ReadPins likewise adds one entry per Pins element. ValidatePins
        /// replaces an empty list, or a single entry with no number, with GetDefaultPins.
        /// </summary>
        [XmlElement("Pins")]
        public List<PinEntry> Pins;

        #endregion

        #region Startup Script!

        [XmlElement("StartupScriptPlayTime")]
        public int StartupScriptPlayTime = 15;

        [XmlElement("StartupScript")]
        public string StartupScript = string.Empty;

        [XmlIgnore]
        public const string DefaultStartUpScriptName = "StartupScript.xml";

        [XmlIgnore]
        public const string DefaultStartUpScriptIntroName = "StartupScript_Intro.xml";

        /// <summary>
        /// Not stored in the file, so every instance, loaded or not, holds the constructor's intro
        /// name; TurnOffIntroStartUpScript and CreateDefaultSystemConfig compare StartupScript
        /// against it to tell whether the intro is the active script.
        /// </summary>
        [XmlIgnore]
        public string StartupScriptIntro = string.Empty;

        public const string StartupScriptVerticalExtension = "_Vertical";

        /// <summary>
        /// Derived from StartupScript by dropping its folder and extension and adding the vertical
        /// suffix: StartupScript.xml gives StartupScript_Vertical.xml, and StartupScript_Intro.xml
        /// gives StartupScript_Intro_Vertical.xml, which are the names CreateDefaultStartUpScripts
        /// writes.
        /// </summary>
        [XmlIgnore]
        public string StartupScript_Vertical => $"{Path.GetFileNameWithoutExtension(StartupScript)}{StartupScriptVerticalExtension}.xml";

        [XmlElement("ScriptList")]
        public string ScriptListFile = "ScriptList.xml";

        [XmlElement("StartUpScriptEnabled")]
        public bool StartUpScriptEnabled = true;

        [XmlElement("WatchdogEnabled")]
        public bool WatchdogEnabled = true;

        [XmlElement("AutomaticSafeMode")]
        public bool AutomaticSafeModeEnabled = false;

        /// <summary>
        /// Not part of this file's XML; LoadScriptsIntoConfig and CreateDefaultSystemConfig fill it
        /// from the separate script list file named by ScriptListFile, under FullScriptDirectory.
        /// </summary>
        [XmlIgnore]
        public ScriptList Scripts = new ScriptList();

        #endregion Startup Script!

        #region Deployment

        [XmlElement("CachedResources")]
        public CachedResources CachedResourcesData = new CachedResources();

        /// <summary>
        /// Written inside a DeploymentDataList wrapper element; ValidateDeployments makes sure a
        /// non-empty list has an Active entry after every load.
        /// </summary>
        [XmlArray("DeploymentDataList")]
        public List<DeploymentDataConfig> CachedDeploymentData = new List<DeploymentDataConfig>();

        [XmlElement("DeploymentStatusIconEnabled")]
        public bool DeploymentStatusIconEnabled = true;

        #endregion

        #region Scheduled Restart

        [XmlElement("ScheduledRestartEnabled")]
        public bool ScheduledRestartEnabled;

        /// <summary>
        /// Used both as the initial value and whenever ValidateTimes can't parse the stored time.
        /// </summary>
        [XmlIgnore]
        public static string DefaultScheduledRestartTime => "03:00";

        private string _ScheduledRestartTime = DefaultScheduledRestartTime;

        /// <summary>
        /// False whenever a time was assigned but not yet normalized; the getter uses it to run
        /// ValidateTimes once per assignment rather than on every read.
        /// </summary>
        private bool _ValidatedScheduledTime;

        /// <summary>
        /// Normalizes lazily: the setter stores the raw text and clears the flag, and the first get
        /// afterward rewrites it to HH:mm. For example, a file value of 3:05 becomes 03:05, and
        /// 25:00 becomes 03:00. XmlSerializer reads the property through this getter when saving,
        /// so a saved file holds the normalized form.
        /// </summary>
        [XmlElement("ScheduledRestartTime")]
        public string ScheduledRestartTime
        {
            get
            {
                if (!_ValidatedScheduledTime)
                {
                    _ValidatedScheduledTime = true;
                    // The flag is set before the call, and ValidateTimes catches its own
                    // exceptions, so the stored value is replaced exactly once per assignment.
                    _ScheduledRestartTime = ValidateTimes(_ScheduledRestartTime);
                }

                return _ScheduledRestartTime;
            }
            set
            {
                _ScheduledRestartTime = value;
                _ValidatedScheduledTime = false;
            }
        }

        #endregion

        [XmlElement("Volume")]
        public int Volume
        {
            get { return _Volume; }
            set { _Volume = value; }
        }

        private int _Volume;

        [XmlElement("ZalvatroServicesConnectionProperties")]
        public ZalvatroServicesConnectionProperties ZalvatroServicesConnectionProperties =
            new ZalvatroServicesConnectionProperties();

        [XmlElement("ControlAudio")]
        public bool ControlAudio = true;

        #endregion DependencyProperties

        #region Directories

        /// <summary>
        /// Static, so setting RootDirectory on any instance changes it for all of them.
        /// LoadSysConfig only sets it for a non-empty rootPath; otherwise the value left by an
        /// earlier load or by CreateDefaultSystemConfig stays in force.
        /// </summary>
        private static string _RootDirectory;

        [XmlIgnore]
        public string RootDirectory
        {
            get { return _RootDirectory; }
            set { _RootDirectory = value; }
        }

        /// <summary>
        /// Path.Combine returns the second part alone when it is rooted, so an absolute ContentRoot
        /// replaces RootDirectory; with the default Content, a root of R gives R/Content.
        /// Path.Combine throws ArgumentNullException if RootDirectory was never set, and the same
        /// holds for every directory property below.
        /// </summary>
        [XmlIgnore]
        public string FullContentDirectory => Path.Combine(RootDirectory, ContentRootDirectory);

        /// <summary>
        /// Always one level below the content folder, for example R/Content/Cache with the
        /// defaults.
        /// </summary>
        [XmlIgnore]
        public string FullCacheDirectory => Path.Combine(FullContentDirectory, "Cache");

        [XmlIgnore]
        public string FullScriptDirectory => Path.Combine(RootDirectory, ScriptRootDirectory);

        [XmlIgnore]
        public string FullScriptCacheDirectory => Path.Combine(FullScriptDirectory, "Cache");

        /// <summary>
        /// PluginConfigDirectory has no initializer and holds Plugins only because the constructor
        /// sets it; XmlSerializer runs that constructor too, so the value stays non-null unless the
        /// file overrides it.
        /// </summary>
        [XmlIgnore]
        public string FullPluginConfigDirectory => Path.Combine(RootDirectory, PluginConfigDirectory);

        /// <summary>
        /// Each of the four log-directory properties combines RootDirectory with the matching
        /// logger's LogRoot, and falls back to RootDirectory itself when Loggers or that logger
        /// entry is null; ReplaceLoggerAttrubutesFromSysConfig uses them to fill the file paths of
        /// the log4net appenders.
        /// </summary>
        [XmlIgnore]
        public string FullDebugLogDirectory
        {
            get
            {
                string debugLogDir = RootDirectory;
                if (Loggers != null && Loggers.LoggerDebug != null)
                {
                    debugLogDir = Path.Combine(RootDirectory, Loggers.LoggerDebug.LogRoot);
                }

                return debugLogDir;
            }
        }

        [XmlIgnore]
        public string FullProofOfPlayLogDirectory
        {
            get
            {
                string proofOfPlayLogDir = RootDirectory;
                if (Loggers != null && Loggers.LoggerProofOfPlay != null)
                {
                    proofOfPlayLogDir = Path.Combine(RootDirectory, Loggers.LoggerProofOfPlay.LogRoot);
                }

                return proofOfPlayLogDir;
            }
        }

        [XmlIgnore]
        public string FullAuditLogDirectory
        {
            get
            {
                string auditLogDir = RootDirectory;
                if (Loggers != null && Loggers.LoggerAudit != null)
                {
                    auditLogDir = Path.Combine(RootDirectory, Loggers.LoggerAudit.LogRoot);
                }

                return auditLogDir;
            }
        }

        [XmlIgnore]
        public string FullReportDataLogDirectory
        {
            get
            {
                string reportDataLogDir = RootDirectory;
                if (Loggers != null && Loggers.LoggerReportData != null)
                {
                    reportDataLogDir = Path.Combine(RootDirectory, Loggers.LoggerReportData.LogRoot);
                }

                return reportDataLogDir;
            }
        }

        #endregion

        #region Logging Configuration
        /// <summary>
        /// Cached result of the last build of the log4net XML; it stays empty until
        /// LoggerConfiguration is read after a load.
        /// </summary>
        private static string _sParsedLoggerConfig = string.Empty;

        /// <summary>
        /// Builds the log4net configuration at most once per load. When a load has left a config in
        /// _LoggerSysConfig, it fills the template from that config, caches the text and clears the
        /// pending config, so later reads return the cached text without rebuilding. Reading it
        /// before any load returns an empty string.
        /// </summary>
        public static string LoggerConfiguration
        {
            get
            {
                if (_LoggerSysConfig != null)
                {
                    string lconfig = string.Empty;
                    CreateDefaultLoggerConfiguration(ref lconfig);
                    _sParsedLoggerConfig = ReplaceLoggerAttrubutesFromSysConfig(lconfig, ref _LoggerSysConfig);
                    // Clearing here makes the next rebuild wait for the next load, because
                    // ValidateLoggers sets _LoggerSysConfig again on each one.
                    _LoggerSysConfig = null;
                }

                return _sParsedLoggerConfig;
            }
        }
        #endregion

        #region Protected and Private members

        /// <summary>
        /// Reports the static path, so it is the same for every instance and reflects the most
        /// recent load.
        /// </summary>
        [XmlIgnore]
        public string SystemConfigFile => _SystemConfigFile;

        private static string _SystemConfigFile = string.Empty;

        /// <summary>
        /// Lazy pattern that matches each Volume element together with its content;
        /// RemoveVolumeFromHashEquation applies it with Singleline so a match can span line breaks.
        /// </summary>
        private string RegexExpFilterString { get; set; } = "<Volume>.*?</Volume>";

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the defaults that both XmlSerializer and ReadConfig start from, since both create
        /// the object through this constructor; any element missing from the file keeps these
        /// values. The display default here is 1280x1024 at 4:3, while ValidateDisplays and
        /// CreateDefaultSystemConfig use 1280x720 at 16:9.
        /// </summary>
        public SystemConfig()
        {
            ContentRootDirectory = "Content";
            ScriptRootDirectory = "Scripts";
            PluginConfigDirectory = "Plugins";
            Displays = new DisplayConfig(1);
            Displays.SetDisplay(0, 1280, 1024, 4, 3, 0, false);

            Loggers = new LoggerConfig();
            // The last argument of each SetLogger call is the key that
            // ReplaceLoggerAttrubutesFromSysConfig later passes to GetLogger, so the two sets of
            // names must stay equal.
            Loggers.SetLogger("RENRORIX.LogLayoutDebug", "Warn", "Logs", "DEBUG");
            Loggers.SetLogger("RENRORIX.LogLayoutPoP", "ALL", "Logs", "PROOFOFPLAY");
            Loggers.SetLogger("RENRORIX.LogLayoutAudit", "ALL", "Logs", "AUDIT");
            Loggers.SetLogger("RENRORIX.LogLayoutReportData", "ALL", "Logs", "REPORTDATA");

            Pins = new List<PinEntry>();

            // The log limits are kept as text. LogMaxSize and LogMaxBackups are pasted verbatim
            // into the log4net template, so they must be in a form log4net accepts for
            // maximumFileSize and maxSizeRollBackups.
            LogMaxSize = "10MB";
            LogMaxBackups = "5";
            LogAgeLimitDays = "90";
            LogDirectorySizeLimit = "500MB";

            // Both start-up names point at the default files; CreateDefaultSystemConfig switches
            // StartupScript to the intro name when it has to write the script files.
            StartupScript = DefaultStartUpScriptName;
            StartupScriptIntro = DefaultStartUpScriptIntroName;

            EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            EncryptionAlgorithm = "AES";
            UseEncryption = false;
            EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Copies the current file to the same path with _corrupt appended, for example
        /// SystemConfig.xml to SystemConfig.xml_corrupt. Any earlier copy is deleted first, because
        /// File.Copy without overwrite fails when the target exists. A failure is only reported
        /// through SystemConfigLogMessages; callers in this class go on to
        /// CreateDefaultSystemConfig whether or not the copy worked.
        /// </summary>
        private static void BackUpSystemConfig()
        {
            bool success = false;
            try
            {
                var bakfilename = $"{_SystemConfigFile}_corrupt";
                if (File.Exists(bakfilename))
                {
                    File.Delete(bakfilename);
                }

                File.Copy(_SystemConfigFile, bakfilename);
                success = true;
            }
            catch (Exception ex)
            {
                SystemConfigLogMessages.Enqueue(
                    $"Failed to backup system config. Fatal error. Creating default system config, but not saving it. {ex.Message}");
            }

            // A message is queued in both outcomes, so a backup attempt leaves one queue entry on
            // success and two on failure.
            var successStr = success ? "Corrupt System Config was backed up safely." : "Corrupt system config could not be saved/backed-up.";
            SystemConfigLogMessages.Enqueue($"The system config file (at {_SystemConfigFile}) may be corrupt. Save a default system config file? {successStr}");
        }

        /// <summary>
        /// Loads through XmlSerializer via LoadOnly, then validates; see LoadSysConfig.
        /// </summary>
        public static SystemConfig Load(string rootPath, string filename)
        {
            return LoadSysConfig(rootPath, filename, true);
        }

        /// <summary>
        /// Same as Load, but reads with the hand-written XmlTextReader walk in ReadConfig and loads
        /// the script list the same way.
        /// </summary>
        public static SystemConfig LoadWithXmlReader(string rootPath, string filename)
        {
            return LoadSysConfig(rootPath, filename, false);
        }

        /// <summary>
        /// Resolves the file path, reads or creates the file, then runs the validators and saves
        /// once if any of them changed something. An empty or null filename reuses the path from
        /// the previous load. Any exception thrown while reading or validating lands in the catch,
        /// which backs up the file and returns a fresh default, or null if even that fails.
        /// </summary>
        private static SystemConfig LoadSysConfig(string rootPath, string filename, bool useSerializer)
        {
            try
            {
                SystemConfig systemConfig = null;

                // Null becomes an empty string so Path.Combine does not throw; an empty root makes
                // the combined path the filename itself.
                if (rootPath == null)
                {
                    rootPath = string.Empty;
                }
                if (!string.IsNullOrEmpty(filename))
                {
                    _SystemConfigFile = Path.Combine(rootPath, filename);
                }

                // When the file is missing, a default is created and saved to the path first, so
                // the read below finds a file. That default object is replaced by the read result,
                // and its use as the pending logger config is overwritten later by
                // ValidateLoggers.
                if (!File.Exists(_SystemConfigFile))
                {
                    SystemConfigLogMessages.Enqueue($"ERROR: No SystemConfig.xml file was found at {_SystemConfigFile}. Creating the file.");
                    systemConfig = CreateDefaultSystemConfig(_SystemConfigFile);

                    _LoggerSysConfig = systemConfig;
                }
                // ReadConfig never returns null, because it creates the object before reading and
                // swallows its own exceptions, so the null fallback below can only trigger on the
                // serializer path.
                if (useSerializer)
                {
                    systemConfig = LoadOnly(rootPath, _SystemConfigFile);
                }
                else
                {
                    systemConfig = ReadConfig(rootPath, _SystemConfigFile);
                }

                // LoadOnly returns null when the file is missing or when even its own fallback
                // failed; the file is then backed up and a default is written in its place.
                if (systemConfig == null)
                {
                    BackUpSystemConfig();

                    systemConfig = CreateDefaultSystemConfig(_SystemConfigFile);
                }
                if (systemConfig != null)
                {
                    // Each later step is written as save = Step(...) || save with the call on the
                    // left, so every validator still runs after an earlier one has already asked
                    // for a save.
                    bool save = ValidateNetworkParameters(systemConfig);

                    // Set before LoadScriptsIntoConfig, which builds the script list path from
                    // RootDirectory; with an empty rootPath the static value from an earlier load
                    // or default creation is kept.
                    if (!string.IsNullOrEmpty(rootPath))
                    {
                        systemConfig.RootDirectory = rootPath;
                    }

                    save = ValidateDisplays(systemConfig) || save;

                    save = ValidateLoggers(systemConfig) || save;

                    // ConvertMinMaxData, ConvertData and ConvertAccessData run on every load
                    // result, including a default created above; CreateDefaultSystemConfig itself
                    // only calls ConvertAccessData.
                    systemConfig.MinMaxData.ConvertMinMaxData();

                    systemConfig.CachedResourcesData.ConvertData();

                    systemConfig.ConfigAccess.ConvertAccessData();

                    save = ValidatePins(systemConfig) || save;

                    save = ValidateDeployments(systemConfig) || save;

                    // Reads the script list with the same mechanism as the config itself, or
                    // creates and saves a default list when that file is missing; this step does
                    // not affect save.
                    LoadScriptsIntoConfig(systemConfig, useSerializer);

                    // Save() writes to the static _SystemConfigFile, which is the path resolved at
                    // the top of this method.
                    if (save)
                    {
                        systemConfig.Save();
                    }
                }

                return systemConfig;
            }
            catch (Exception ex)
            {
                // Queued for any exception thrown while loading or validating, not only for a
                // failed save.
                SystemConfigLogMessages.Enqueue(
                    $"error attempting to save default configuration file: {filename}\nMessage: {ex.Message}");

                // The possibly corrupt file is copied aside before CreateDefaultSystemConfig
                // overwrites it.
                BackUpSystemConfig();

                var sysConfig = CreateDefaultSystemConfig(_SystemConfigFile);
                if (sysConfig == null)
                {
                    SystemConfigLogMessages.Enqueue("Failed to even create system config file. Fatal error.");
                }

                return sysConfig;
            }
        }

        /// <summary>
        /// Tries three parses in order: HH:mm, then H:mm, then a general DateTime.TryParse with the
        /// current culture. The first success is re-formatted as HH:mm, keeping only hour and
        /// minute. For example, 7:30 matches H:mm and becomes 07:30, and 3:05 PM fails both exact
        /// formats but passes the general parse in an English culture, giving 15:05. Text that none
        /// of them accept, including null or empty, gives DefaultScheduledRestartTime.
        /// </summary>
        private static string ValidateTimes(string timeString)
        {
            string validatedTime;
            try
            {
                DateTime dt;
                // A newly constructed DateTimeFormatInfo is culture-independent, so the two exact
                // patterns behave the same on every machine; only the last, general parse depends
                // on the current culture.
                if (DateTime.TryParseExact(timeString, "HH:mm", new DateTimeFormatInfo(),
                    DateTimeStyles.AssumeLocal, out dt)
                    || DateTime.TryParseExact(timeString, "H:mm", new DateTimeFormatInfo(),
                    DateTimeStyles.AssumeLocal, out dt)
                    || DateTime.TryParse(timeString, out dt))
                {
                    validatedTime = dt.ToString("HH:mm");
                }
                else
                {
                    validatedTime = DefaultScheduledRestartTime;
                }
            }
            catch (Exception)
            {
                validatedTime = DefaultScheduledRestartTime;
            }

            return validatedTime;
        }
        
        /// <summary>
        /// Makes sure a non-empty deployment list has an active entry. If none is Active, the first
        /// one is made active and true is returned so the change is saved. With three inactive
        /// entries, entry 0 becomes active; with entries 1 and 2 both active, nothing changes, so
        /// more than one active entry passes. A null or empty list is left as it is.
        /// </summary>
        private static bool ValidateDeployments(SystemConfig systemConfig)
        {
            var validated = false;
            if (systemConfig.CachedDeploymentData != null && systemConfig.CachedDeploymentData.Count > 0)
            {
                if (systemConfig.CachedDeploymentData.Find(e => e.Active) == null)
                {
                    systemConfig.CachedDeploymentData[0].Active = true;
                    validated = true;
                }
            }

            return validated;
        }

        /// <summary>
        /// Resolves ScriptListFile under FullScriptDirectory (R/Scripts/ScriptList.xml with the
        /// defaults) and loads it with ScriptList.Load or ScriptList.ReadConfig, matching how the
        /// system config was read. A missing file is replaced by a one-entry default that is also
        /// written to disk. An empty ScriptListFile leaves Scripts as it was, which for a freshly
        /// constructed config is the empty list from the field initializer.
        /// </summary>
        private static void LoadScriptsIntoConfig(SystemConfig systemConfig, bool useSerializer)
        {
            if (!string.IsNullOrEmpty(systemConfig.ScriptListFile))
            {
                var path = Path.Combine(systemConfig.FullScriptDirectory, systemConfig.ScriptListFile);
                if (File.Exists(path))
                {
                    ScriptList scriptList;
                    if (useSerializer)
                    {
                        scriptList = ScriptList.Load(path);
                    }
                    else
                    {
                        scriptList = ScriptList.ReadConfig(path);
                    }

                    systemConfig.Scripts = scriptList;
                }
                else
                {
                    systemConfig.Scripts = CreateDefaultScriptList(systemConfig.FullScriptDirectory, systemConfig.ScriptListFile);
                }
            }
        }

        /// <summary>
        /// Repairs the pin list after a load: null becomes a list, and an empty list, or a single
        /// entry with no PIN number, is replaced by GetDefaultPins. Two or more entries are kept
        /// even if some have empty numbers. It returns false in every case, so this repair alone
        /// does not make LoadSysConfig save the file.
        /// </summary>
        private static bool ValidatePins(SystemConfig systemConfig)
        {
            var save = false;

            if (systemConfig.Pins == null)
            {
                systemConfig.Pins = new List<PinEntry>();
            }

            // && binds tighter than ||, so this reads as Count == 0 || (Count == 1 && first number
            // empty).
            if (systemConfig.Pins.Count == 0 || systemConfig.Pins.Count == 1 && string.IsNullOrEmpty(systemConfig.Pins[0].PINNumber))
            {
                systemConfig.Pins.Clear();
                systemConfig.Pins = GetDefaultPins();
            }

            return save;
        }

        /// <summary>
        /// Supplies an empty LoggerConfig if the file had none, and asks for a save in that case.
        /// Every load passes through here, so it also records the loaded config in
        /// _LoggerSysConfig, which is what makes the next read of LoggerConfiguration rebuild the
        /// log4net XML.
        /// </summary>
        private static bool ValidateLoggers(SystemConfig systemConfig)
        {
            var save = false;
            if (systemConfig.Loggers == null)
            {
                SystemConfigLogMessages.Enqueue($"ERROR: Could not find field for loggers in SystemConfig file: {_SystemConfigFile}. Creating the field. ");
                systemConfig.Loggers = new LoggerConfig();
                save = true;
            }

            _LoggerSysConfig = systemConfig;

            return save;
        }

        /// <summary>
        /// Makes three repairs. A missing display section becomes one 1280x720 16:9 display and
        /// triggers a save. If every display has input disabled, input is re-enabled on the first
        /// one. Every display is then forced to full screen. Only the first repair sets save, so
        /// the other two take effect in memory and reach the file only when something else saves
        /// it.
        /// </summary>
        private static bool ValidateDisplays(SystemConfig systemConfig)
        {
            var save = false;
            if (systemConfig.Displays == null)
            {
                SystemConfigLogMessages.Enqueue($"DEBUG: Could not find a display listed. Will create a default display in file: {_SystemConfigFile}");
                systemConfig.Displays = new DisplayConfig(1);
                systemConfig.Displays.SetDisplay(0, 1280, 720, 16, 9, 0, false);
                save = true;
            }
            else
            {
                var foundAvailDisplayInput = false;
                foreach (var disp in systemConfig.Displays.Displays)
                {
                    if (disp.InputDisabled == false)
                    {
                        foundAvailDisplayInput = true;
                        break;
                    }
                }

                if (foundAvailDisplayInput == false)
                {
                    systemConfig.Displays.Displays[0].InputDisabled = false;
                }

                foreach (var disp in systemConfig.Displays.Displays)
                {
                    // always full screen; windowed mode without resolution dependence does not work
                    disp.FullScreen = true;
                }
            }

            return save;
        }
        /// <summary>
        /// Passes MulticastOnlyBind and the bind address and MAC backing fields, by ref, to
        /// FindNetworkAdapter, so it can rewrite them in place. A save is requested only when that
        /// call returns true and its out flag is false; any other outcome leaves save false.
        /// </summary>
        private static bool ValidateNetworkParameters(SystemConfig systemConfig)
        {
            var save = false;

            bool adapterFlag;
            if (MiscUtilityFunctions.FindNetworkAdapter(systemConfig.MulticastOnlyBind,
                ref systemConfig._NetworkBindAddress,
                ref systemConfig._NetworkMACAddress,
                out adapterFlag) && !adapterFlag)
            {
                save = true;
            }

            return save;
        }


        /// <summary>
        /// Builds a default config, which CreateDefaultSystemConfig already writes once. It then
        /// sets the intro as the start-up script and writes the file a second time to the same
        /// static path. If creating the default fails, a message is queued and nothing more is
        /// written.
        /// </summary>
        private static void SaveDefaultSystemConfigFile()
        {
            SystemConfig systemConfig = CreateDefaultSystemConfig(_SystemConfigFile, true);
            if (systemConfig == null)
            {
                SystemConfigLogMessages.Enqueue("Failed to restore defaults to System Config file");
                return;
            }

            // The intro name is always the constructor's StartupScript_Intro.xml here, because
            // StartupScriptIntro is never read from a file.
            systemConfig.StartupScript = systemConfig.StartupScriptIntro;
            systemConfig.Save(_SystemConfigFile);
        }

        /// <summary>
        /// Fills each token in the template from CreateDefaultLoggerConfiguration with values from
        /// the given config: four log file paths, four levels, the rollover count and file size
        /// shared by all appenders, and four layouts. The calls nest, so the innermost replacement,
        /// LOGGINGFILENAMEHERE, runs first and LAYOUTSTYLEREPORTDATAHERE runs last. Each token is
        /// used as a regex pattern, but none contains a metacharacter, so each matches its text
        /// literally.
        /// </summary>
        private static string ReplaceLoggerAttrubutesFromSysConfig(string loggerConfig,
            ref SystemConfig systemConfig)
        {
            Logger debugLogger;
            // Looked up by the same keys that the constructor registers the four loggers under.
            systemConfig.Loggers.GetLogger("DEBUG", out debugLogger);

            Logger popLogger;
            systemConfig.Loggers.GetLogger("PROOFOFPLAY", out popLogger);

            Logger auditLogger;
            systemConfig.Loggers.GetLogger("AUDIT", out auditLogger);

            Logger reportDataLogger;
            systemConfig.Loggers.GetLogger("REPORTDATA", out reportDataLogger);


            // The debug appender's file value becomes FullDebugLogDirectory combined with
            // PlayerLog; the other three use Plays, Audit and ReportDataLog under their own log
            // directories.
            return Regex.Replace(Regex.Replace(Regex.Replace(
                Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(
                loggerConfig,
                "LOGGINGFILENAMEHERE", Path.Combine(systemConfig.FullDebugLogDirectory, "PlayerLog")),
                "POPLOGFILENAMEHERE", Path.Combine(systemConfig.FullProofOfPlayLogDirectory, "Plays")),
                "AUDITLOGFILENAMEHERE", Path.Combine(systemConfig.FullAuditLogDirectory, "Audit")),
                "REPORTDATALOGFILENAMEHERE", Path.Combine(systemConfig.FullReportDataLogDirectory, "ReportDataLog")),
                "ROOTLOGGINGLEVELHERE", debugLogger.Level),
                "POPLOGGINGLEVELHERE", popLogger.Level),
                "AUDITLOGGINGLEVELHERE", auditLogger.Level),
                "REPORTDATALOGGINGLEVELHERE", reportDataLogger.Level),
                "MAXSIZEROLLBACKUPSHERE", systemConfig.LogMaxBackups),
                "MAXLOGFILESIZEHERE", systemConfig.LogMaxSize),
                "LAYOUTSTYLEDEBUGHERE", debugLogger.Layout),
                "LAYOUTSTYLEPOPHERE", popLogger.Layout),
                "LAYOUTSTYLEAUDITHERE", auditLogger.Layout),
                "LAYOUTSTYLEREPORTDATAHERE", reportDataLogger.Layout);
        }

        /// <summary>
        /// Produces the log4net template whose tokens ending in HERE are filled by
        /// ReplaceLoggerAttrubutesFromSysConfig. The root logger sends events to the console and,
        /// through an asynchronous buffering forwarder, to the main rolling file. The
        /// proof-of-play, audit and report-data loggers have additivity off, so their events go
        /// only to their own rolling file and not to the root appenders. Each file appender rolls
        /// by both date and size (Composite) and names dated files with the yyyyMMdd'.log' pattern.
        /// </summary>
        private static void CreateDefaultLoggerConfiguration(ref string loggerConfig)
        {
             loggerConfig = @"<configuration>" +
                            "<configSections>" +
                            "<section name=\"log4net\" type=\"log4net.Config.Log4NetConfigurationSectionHandler, log4net\"/>" +
                            "</configSections>" +
                            "<log4net>" +
                            "<!--This writes the log information to the console window.  It only logs events that are at least at the INFO level (which would mean that DEBUG events are not captured.-->" +
                            "<appender name=\"ConsoleAppender\" type=\"log4net.Appender.ConsoleAppender\">" +
                            "<layout type=\"log4net.Layout.PatternLayout\">" +
                            "<conversionPattern value=\"%date [%thread] %level %logger - %message%newline%exception\"/>" +
                            "</layout>" +
                            "<filter type=\"log4net.Filter.LevelRangeFilter\">" +
                            "<levelMin value=\"DEBUG\"/><levelMax value=\"FATAL\"/></filter>" +
                            "</appender>" +
                            "<appender name=\"AsyncBufferingForwarder\" type=\"Easy.Logger.AsyncBufferingForwardingAppender, Easy.Logger\" >" +
                            "<lossy value=\"false\" /><bufferSize value=\"512\" /><!--Must fix Message, ThreadName and Exception --><Fix value=\"268\" />" +
                            "<!--Any other appender or forwarder...-->" +
                            "<appender-ref ref=\"RollingFileAppender\" />" +
                            "</appender>" +
                            "<!-- This stores information in the PlayerLog.xml file.-->" +
                            "<appender name=\"RollingFileAppender\" type=\"RENRORIX.CustomRollingAppender\">" +
                            "<file type=\"log4net.Util.PatternString\" value=\"LOGGINGFILENAMEHERE\" />" +
                            "<appendToFile value=\"true\" /><datePattern value=\"yyyyMMdd'.log'\" /><rollingStyle value=\"Composite\" />" +
                            "<maxSizeRollBackups value=\"MAXSIZEROLLBACKUPSHERE\" /><maximumFileSize value=\"MAXLOGFILESIZEHERE\" />" +
                            "<layout type=\"LAYOUTSTYLEDEBUGHERE\">" +
                            "<locationInfo value=\"true\" />" +
                            "</layout></appender>" +
                            "<appender name=\"RollingFileAppenderPOP\" type=\"RENRORIX.CustomRollingAppender\">" +
                            "<file type=\"log4net.Util.PatternString\" value=\"POPLOGFILENAMEHERE\" />" +
                            "<appendToFile value=\"true\" />" +
                            "<datePattern value=\"yyyyMMdd'.log'\" />" +
                            "<rollingStyle value=\"Composite\" />" +
                            "<maxSizeRollBackups value=\"MAXSIZEROLLBACKUPSHERE\" />" +
                            "<maximumFileSize value=\"MAXLOGFILESIZEHERE\" />" +
                            "<layout type=\"LAYOUTSTYLEPOPHERE\">" +
                            "<conversionPattern value=\"%message\" />" +
                            "</layout>" +
                            "</appender>" +
                            "<appender name=\"RollingFileAppenderAudit\" type=\"RENRORIX.CustomRollingAppender\">" +
                            "<file type=\"log4net.Util.PatternString\" value=\"AUDITLOGFILENAMEHERE\" />" +
                            "<appendToFile value=\"true\" />" +
                            "<datePattern value=\"yyyyMMdd'.log'\" />" +
                            "<rollingStyle value=\"Composite\" />" +
                            "<maxSizeRollBackups value=\"MAXSIZEROLLBACKUPSHERE\" />" +
                            "<maximumFileSize value=\"MAXLOGFILESIZEHERE\" />" +
                            "<layout type=\"LAYOUTSTYLEAUDITHERE\">" +
                            "<conversionPattern value=\"%message\" />" +
                            "</layout>" +
                            "</appender>" +
                            "<appender name=\"RollingFileAppenderReportData\" type=\"RENRORIX.CustomRollingAppender\">" +
                            "<file type=\"log4net.Util.PatternString\" value=\"REPORTDATALOGFILENAMEHERE\" />" +
                            "<appendToFile value=\"true\" />" +
                            "<datePattern value=\"yyyyMMdd'.log'\" />" +
                            "<rollingStyle value=\"Composite\" />" +
                            "<maxSizeRollBackups value=\"MAXSIZEROLLBACKUPSHERE\" />" +
                            "<maximumFileSize value=\"MAXLOGFILESIZEHERE\" />" +
                            "<layout type=\"LAYOUTSTYLEREPORTDATAHERE\">" +
                            "<param name=\"ConversionPattern\" value=\"%date [1] %-5level ReportData [%property{NDC}] - %message%newline\" />" +
                            "</layout>" +
                            "</appender>" +
                            "<root>" +
                            "<level value=\"ROOTLOGGINGLEVELHERE\"/>" +
                            "<appender-ref ref=\"AsyncBufferingForwarder\" />" +
                            "<appender-ref ref=\"ConsoleAppender\"/>" +
                            "</root>" +
                            "<logger additivity=\"false\" name=\"ProofOfPlayLogger\">" +
                            "<level value=\"POPLOGGINGLEVELHERE\" />" +
                            "<appender-ref ref=\"RollingFileAppenderPOP\"/>" +
                            "</logger>" +
                            "<logger additivity=\"false\" name=\"AuditLogger\">" +
                            "<level value=\"AUDITLOGGINGLEVELHERE\" />" +
                            "<appender-ref ref=\"RollingFileAppenderAudit\"/>" +
                            "</logger>" +
                            "<logger additivity=\"false\" name=\"ReportDataLogger\">" +
                            "<level value=\"REPORTDATALOGGINGLEVELHERE\" />" +
                            "<appender-ref ref=\"RollingFileAppenderReportData\"/>" +
                            "</logger>" +
                            "</log4net>" +
                             "<startup useLegacyV2RuntimeActivationPolicy=\"true\">" +
                             "<supportedRuntime version=\"v4.0\" sku=\".NETFramework,Version=v4.0\"/>" +
                             "<supportedRuntime version=\"v2.0.50727\" >" +
                             "</supportedRuntime>" +
                             "</startup>" +
                            "</configuration>";
        }

        /// <summary>
        /// Creates a default <see cref="SystemConfig"/> object and saves it to the <paramref name="filename"/> if <paramref name="save"/> is true
        /// </summary>
        /// <param name="save">Saves to filename if true</param>
        /// <returns>Returns the created <see cref="SystemConfig"/> object or null if failed</returns>
        public static SystemConfig CreateDefaultSystemConfig(string filename, bool save = true)
        {
            SystemConfig sysConfigFile = null;

            try
            {
                // GetDirectoryName returns an empty or null directory part for a bare file name,
                // which sends the root to the directory part of GetPreferredAppDirectory's result
                // instead.
                var rootPath = Path.GetDirectoryName(filename);
                sysConfigFile = new SystemConfig();

                if (!string.IsNullOrEmpty(rootPath))
                {
                    sysConfigFile.RootDirectory = rootPath;
                }
                else
                {
                    sysConfigFile.RootDirectory = Path.GetDirectoryName(MiscUtilityFunctions.GetPreferredAppDirectory());
                }

                // The lookup's return value and out flag are discarded here; only the bind address
                // and MAC written through the by-ref fields are kept.
                MiscUtilityFunctions.FindNetworkAdapter(sysConfigFile.MulticastOnlyBind, ref sysConfigFile._NetworkBindAddress, ref sysConfigFile._NetworkMACAddress, out _);
                sysConfigFile.Displays = new DisplayConfig(1);
                // Same size and aspect as the default in ValidateDisplays; only the last argument
                // differs, true here and false there.
                sysConfigFile.Displays.SetDisplay(0, 1280, 720, 16, 9, 0, true);
                sysConfigFile.ConfigAccess.ConvertAccessData();
                // Creating the script list also creates the script folder and writes the list
                // file, so the folder exists before the start-up script check below.
                sysConfigFile.Scripts = CreateDefaultScriptList(sysConfigFile.FullScriptDirectory, sysConfigFile.ScriptListFile);

                sysConfigFile.Pins = GetDefaultPins();

                // The start-up scripts are only written when the regular one is missing. In that
                // case the intro becomes the active script, so a newly created config starts with
                // the intro until TurnOffIntroStartUpScript switches it back.
                if (!File.Exists(Path.Combine(sysConfigFile.FullScriptDirectory,
                    sysConfigFile.StartupScript)))
                {
                    CreateDefaultStartUpScripts(sysConfigFile.FullScriptDirectory, sysConfigFile.StartupScript, sysConfigFile.StartupScriptIntro);

                    if (sysConfigFile.StartupScriptIntro != sysConfigFile.StartupScript)
                    {
                        sysConfigFile.StartupScript = sysConfigFile.StartupScriptIntro;
                    }
                }

                if (save)
                {
                    // Writes to the static _SystemConfigFile, not to filename; every caller in
                    // this class passes that same path, so the two agree.
                    sysConfigFile.Save(_SystemConfigFile);
                }
            }
            catch (Exception ex)
            {
                // Any exception from path handling, folder creation or the network lookup yields
                // null; a failed save does not, because Save catches its own errors.
                sysConfigFile = null;

                SystemConfigLogMessages.Enqueue(
                    $"Unable to create a default SystemConfig. \nMessage: {ex.Message}");
            }

            return sysConfigFile;
        }

        /// <summary>
        /// Ends the whole process immediately through Environment.Exit with exit code 0.
        /// </summary>
        public static void WriteDefaultPINTableAndReset()
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Builds a one-entry list pointing at deploy1.xml with an empty deployment URL, creates
        /// the folder if needed, and tries to save the list there. The list is returned whether or
        /// not the save worked. Only the folder creation can throw to the caller, since it sits
        /// outside the try.
        /// </summary>
        private static ScriptList CreateDefaultScriptList(string folder, string filename)
        {
            var defaultScriptList = new ScriptList();
            var filenameToSave = Path.Combine(folder, filename);

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            defaultScriptList.Scripts = new ScriptList.RENRORIXScriptInfo[1];
            defaultScriptList.Scripts[0] = new ScriptList.RENRORIXScriptInfo
            {
                DeploymentUrl = string.Empty,
                Description = "Default Script - No script was preconfigured.",
                FileName = "deploy1.xml",
                FriendlyName = "Main Deployment"
            };

            try
            {
                defaultScriptList.Save(filenameToSave);
                SystemConfigLogMessages.Enqueue(
                    $"ERROR: No script list was initially found. A default one was created and was saved at: {filenameToSave}");
            }
            catch (Exception)
            {
                SystemConfigLogMessages.Enqueue(
                    $"ERROR: No script list was initially found. A default one was created, but could not be saved at: {filenameToSave}");
            }

            return defaultScriptList;
        }
        
        /// <summary>
        /// Copies the start-up scripts embedded in this assembly into folder, writing up to four
        /// files: the intro and the regular script, each in a normal and a vertical version. File
        /// names come from the two arguments without their extensions, so with the defaults it
        /// writes StartupScript_Intro.xml, StartupScript_Intro_Vertical.xml, StartupScript.xml and
        /// StartupScript_Vertical.xml. Existing files are overwritten. It returns false if any copy
        /// throws, and files already written stay in place.
        /// </summary>
        public static bool CreateDefaultStartUpScripts(string folder, string regularFileName, string introFileName)
        {
            var createSuccess = false;
            regularFileName = Path.GetFileNameWithoutExtension(regularFileName);
            introFileName = Path.GetFileNameWithoutExtension(introFileName);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            try
            {
                SystemConfigLogMessages.Enqueue(
                    $"ERROR: No start up script was found. Creating a default one at: {Path.Combine(folder, introFileName)}");

                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = assembly.GetManifestResourceNames();
                for (var i = 0; i < resourceName.Length; ++i)
                {
                    // The trailing dot in each search text tells the plain and vertical resources
                    // apart: a name containing StartUpScript_Intro_Vertical. does not contain
                    // StartUpScript_Intro., because an underscore, not a dot, follows Intro. The
                    // search is case-sensitive, and ?. skips the copy when the resource stream is
                    // null, leaving the just-created file empty.
                    if (resourceName[i].Contains("StartUpScript_Intro."))
                    {
                        using (Stream file = new FileStream(Path.Combine(folder, $"{introFileName}.xml"), FileMode.Create,
                            FileAccess.Write))
                        {
                            assembly.GetManifestResourceStream(resourceName[i])?.CopyTo(file);
                        }
                    }
                    else if (resourceName[i].Contains("StartUpScript_Intro_Vertical."))
                    {
                        using (Stream file = new FileStream(
                            Path.Combine(folder, $"{introFileName}{StartupScriptVerticalExtension}.xml"), FileMode.Create, FileAccess.Write))
                        {
                            assembly.GetManifestResourceStream(resourceName[i])?.CopyTo(file);
                        }
                    }
                    else if (resourceName[i].Contains("StartUpScript_Normal."))
                    {
                        using (Stream file = new FileStream(Path.Combine(folder, $"{regularFileName}.xml"), FileMode.Create,
                            FileAccess.Write))
                        {
                            assembly.GetManifestResourceStream(resourceName[i])?.CopyTo(file);
                        }
                    }
                    else if (resourceName[i].Contains("StartUpScript_Normal_Vertical."))
                    {
                        using (Stream file = new FileStream(
                            Path.Combine(folder, $"{regularFileName}{StartupScriptVerticalExtension}.xml"), FileMode.Create, FileAccess.Write))
                        {
                            assembly.GetManifestResourceStream(resourceName[i])?.CopyTo(file);
                        }
                    }
                }

                // Set even when no resource name matched, so true only means that no exception
                // occurred.
                createSuccess = true;
            }
            catch (Exception ex)
            {
                SystemConfigLogMessages.Enqueue(
                    $"ERROR: Failed to create initial start up script. Could not copy files properly at: {Path.Combine(folder, regularFileName)}, {ex.Message}");
                createSuccess = false;
            }

            return createSuccess;
        }
        
        /// <summary>
        /// Returns a new list on each call, holding a single fixed PinEntry with the id Service and
        /// category 2, so a caller can change it without affecting later defaults.
        /// </summary>
        public static List<PinEntry> GetDefaultPins()
        {
            var pins = new List<PinEntry>();
            pins.Add(new PinEntry("Service", "PIN_PLACEHOLDER", 2));
            return pins;
        }
        
        /// <summary>
        /// Switches from the intro to the regular start-up script and saves; when any other script
        /// is active, nothing changes and nothing is written.
        /// </summary>
        public void TurnOffIntroStartUpScript()
        {
            if (StartupScript == StartupScriptIntro)
            {
                StartupScript = DefaultStartUpScriptName;
                Save();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes to the static path set by the most recent load, so it only targets the right file
        /// after Load, LoadWithXmlReader or LoadOnly has run. Before that the path is empty, the
        /// FileStream constructor throws, and Save(string) catches and logs the error.
        /// </summary>
        public void Save()
        {
            Save(_SystemConfigFile);
        }

        /// <summary>
        /// Opens with FileMode.Create, which replaces an existing file. A failure to open is
        /// written to the console and to the DebugLog logger when one exists, and gives false;
        /// serialization errors are handled inside Save(Stream).
        /// </summary>
        public virtual bool Save(string filename)
        {
            bool success = false;
            try
            {
                using (var fs = new FileStream(filename, FileMode.Create))
                {
                    success = Save(fs);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MiscUtilityFunctions.GetLogger("DebugLog")?.Error(
                            $"Unable to save SystemConfig file: {filename}\nMessage: {ex.Message}");
            }

            return success;
        }

        /// <summary>
        /// Serializes this object as UTF-8 with four-space indentation. Closing the XmlTextWriter
        /// also closes fs, so the stream can't be used after this call, even by a caller that owns
        /// it.
        /// </summary>
        public bool Save(Stream fs)
        {
            try
            {
                // The same SerializerBuilder call with the same root name is used by LoadOnly, the
                // bytes setter and the hash, so all of them agree on the element layout.
                var s = SerializerBuilder.GetSerializer(typeof(SystemConfig), XmlMainName);
                var xml = new XmlTextWriter(fs, Encoding.UTF8);
                xml.Formatting = Formatting.Indented;
                xml.Indentation = 4;
                s.Serialize(xml, this);
                xml.Flush();
                xml.Close();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MiscUtilityFunctions.GetLogger("DebugLog")
                    ?.Error($"Unable to save SystemConfig file:\nMessage: {ex.Message}");
                return false;
            }
        }
        #endregion

        /// <summary>
        /// The getter reads the current file as text and re-encodes it with the encoding the reader
        /// detected, so a byte-order mark is dropped but the content is otherwise the file's. Any
        /// failure, including an empty path or a missing file, returns null.
        /// </summary>
        [XmlIgnore]
        public byte[] SystemConfigBytes
        {
            get
            {
                StreamReader sr = null;
                var configBody = string.Empty;
                byte[] result = null;
                try
                {
                    sr = new StreamReader(_SystemConfigFile);
                    configBody = sr.ReadToEnd();
                    result = sr.CurrentEncoding.GetBytes(configBody);
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    sr?.Close();
                }

                return result;
            }
            // Parses the bytes into a SystemConfig through GetClass and, only if that gives an
            // object, serializes that object over the file at the static path. The re-serialized
            // object is written, not the incoming bytes, so unknown elements are dropped and known
            // ones are re-formatted. This instance's fields are not changed, and failures are
            // logged to the DebugLog logger.
            set
            {
                try
                {
                    var sysConfig = MiscUtilityFunctions.GetClass<SystemConfig>(value);
                    if (sysConfig != null)
                    {
                        var s = SerializerBuilder.GetSerializer(typeof(SystemConfig), XmlMainName);
                        using (var ms = new MemoryStream(value))
                        {
                            var text = new StreamReader(ms);
                            using (var fs = new FileStream(_SystemConfigFile, FileMode.Create))
                            {
                                // The StreamReader has read nothing yet, so CurrentEncoding is
                                // still its default, UTF-8, whatever encoding the incoming bytes
                                // used.
                                var xml = new XmlTextWriter(fs, text.CurrentEncoding);
                                xml.Formatting = Formatting.Indented;
                                xml.Indentation = 4;
                                s.Serialize(xml, sysConfig);
                                xml.Flush();
                                xml.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MiscUtilityFunctions.GetLogger("DebugLog")
                        ?.Error("failed to deserialize configuration string", ex);
                }
            }
        }

        /// <summary>
        /// Serializes the in-memory config the same way Save does, removes every Volume element,
        /// and returns the MD5 of the remaining text as hex, so two configs that differ only in
        /// volume give the same hash. Because it hashes the object rather than the file, unsaved
        /// changes count. On failure it queues a message and returns an empty string.
        /// </summary>
        public string GetSystemConfigHash()
        {
            var fileHash = string.Empty;
            try
            {
                using (var mems = new MemoryStream())
                {
                    var s = SerializerBuilder.GetSerializer(typeof(SystemConfig), XmlMainName);
                    var xml = new XmlTextWriter(mems, Encoding.UTF8);
                    xml.Formatting = Formatting.Indented;
                    xml.Indentation = 4;
                    s.Serialize(xml, this);
                    xml.Flush();

                    // Rewinds the stream so the reader starts at the beginning of the XML just
                    // written.
                    mems.Position = 0;
                    var fileContents = RemoveVolumeFromHashEquation(mems);
                    // _EncodingType was set by RemoveVolumeFromHashEquation on the line above. The
                    // writer produced UTF-8 and the reader reports UTF-8, so the stripped text is
                    // encoded back to UTF-8 bytes before the MD5 helper hashes it.
                    fileHash = ZalvatroMD5.ToHexString(ZalvatroMD5.ComputeMD5(_EncodingType.GetBytes(fileContents)));
                }
            }
            catch (Exception ex)
            {
                SystemConfigLogMessages.Enqueue("Failed to get system config hash. " + ex);
            }

            return fileHash;
        }

        /// <summary>
        /// Shared only by GetSystemConfigHash and RemoveVolumeFromHashEquation; it holds the
        /// encoding found by the most recent hash computation.
        /// </summary>
        private Encoding _EncodingType;

        /// <summary>
        /// For example, a text holding &lt;Volume&gt;40&lt;/Volume&gt; loses that element entirely,
        /// tags included, and empty text is returned unchanged. Disposing the StreamReader also
        /// disposes the MemoryStream passed in; the caller does not use it afterward, and the
        /// second dispose from its using block is harmless.
        /// </summary>
        private string RemoveVolumeFromHashEquation(MemoryStream fsSystemConfig)
        {
            string fileContents;
            using (var sr = new StreamReader(fsSystemConfig))
            {
                _EncodingType = sr.CurrentEncoding;
                fileContents = sr.ReadToEnd();
            }

            if (!string.IsNullOrEmpty(fileContents))
            {
                return Regex.Replace(fileContents, RegexExpFilterString, string.Empty,
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            return fileContents;
        }

        /// <summary>
        /// Root element name passed to SerializerBuilder in every serialize and deserialize call,
        /// and returned as XmlName for the base reader.
        /// </summary>
        private const string XmlMainName = "SystemConfig";

        protected override string XmlName => XmlMainName;

        /// <summary>
        /// Builds a config from the constructor defaults and overwrites whatever the file supplies,
        /// walking the XML through the base reader and ReadMainElements. It always returns an
        /// object: a missing file gives the defaults, and a read error gives whatever had been read
        /// before the failure, with the exception written only to the console.
        /// </summary>
        public static SystemConfig ReadConfig(string rootPath, string filename)
        {
            SystemConfig config = new SystemConfig();

            try
            {
                if (File.Exists(filename))
                {
                    using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlTextReader xmlReader = new XmlTextReader(stream);
                        // A null resolver stops the reader from fetching external entities or DTDs
                        // referenced by the file.
                        xmlReader.XmlResolver = null;

                        // Pins start as an empty list that ReadPins appends to; a file with no
                        // Pins element leaves it empty for ValidatePins to fill.
                        config.Pins = new List<PinEntry>();
                        // Displays is created with a count of 0 instead of the constructor's
                        // 1280x1024 entry; a DisplayConfig element in the file resets it to null
                        // and ReadDisplays rebuilds it.
                        config.Displays = new DisplayConfig(0);

                        config.InternalReadConfig(xmlReader);

                        xmlReader.Close();
                        stream.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return config;
        }

        /// <summary>
        /// Called for each child of the root with the reader on that element. Each case stores the
        /// element's value in the matching member, under the same names as the XmlElement
        /// attributes, and nested sections hand their children to ReadChildElements with a
        /// callback. The integer fallbacks repeat the field initializers, for example 15 for
        /// StartupScriptPlayTime. Unrecognized elements are skipped rather than read into the wrong
        /// member.
        /// </summary>
        protected override void ReadMainElements(int depth, object ob)
        {
            switch (_XmlReader.Name)
            {
                case "MouseCursorEnabled":
                    MouseCursorEnabled = ReadChildBool();
                    break;

                case "StatusUploadInterval":
                    StatusUploadInterval = ReadChildInt(3600000);
                    break;

                case "ContentRoot":
                    ContentRootDirectory = ReadChildString();
                    break;

                case "ScriptsRoot":
                    ScriptRootDirectory = ReadChildString();
                    break;

                case "PluginConfigRoot":
                    PluginConfigDirectory = ReadChildString();
                    break;

                case "LogMaxSize":
                    LogMaxSize = ReadChildString();
                    break;

                case "LogMaxBackups":
                    LogMaxBackups = ReadChildString();
                    break;

                case "LogAgeLimitDays":
                    LogAgeLimitDays = ReadChildString();
                    break;

                case "LogDirectorySizeLimit":
                    LogDirectorySizeLimit = ReadChildString();
                    break;

                case "DeploymentId":
                    DeploymentId = ReadChildString();
                    break;

                case "NetworkBindAddress":
                    NetworkBindAddress = ReadChildString();
                    break;

                case "NetworkMACAddress":
                    NetworkMACAddress = ReadChildBytes();
                    break;

                case "MulticastOnlyBind":
                    MulticastOnlyBind = ReadChildBool();
                    break;

                case "BroadcastTTL":
                    BroadcastTTL = ReadChildInt(1);
                    break;

                case "MulticastTTL":
                    MulticastTTL = ReadChildInt(1);
                    break;

                case "EncryptionKey":
                    EncryptionKey = ReadChildString();
                    break;

                case "EncryptionAlgorithm":
                    EncryptionAlgorithm = ReadChildString();
                    break;

                case "UseEncryption":
                    UseEncryption = ReadChildBool();
                    break;

                case "SystemPassword":
                    SystemPassword = ReadChildString();
                    break;

                case "LoginRequired":
                    LoginRequired = ReadChildBool();
                    break;

                case "StartupScriptPlayTime":
                    StartupScriptPlayTime = ReadChildInt(15);
                    break;

                case "StartupScript":
                    StartupScript = ReadChildString();
                    break;

                case "ScriptList":
                    ScriptListFile = ReadChildString();
                    break;

                case "StartUpScriptEnabled":
                    StartUpScriptEnabled = ReadChildBool();
                    break;

                case "WatchdogEnabled":
                    WatchdogEnabled = ReadChildBool();
                    break;

                case "AutomaticSafeMode":
                    AutomaticSafeModeEnabled = ReadChildBool();
                    break;

                case "DeploymentStatusIconEnabled":
                    DeploymentStatusIconEnabled = ReadChildBool();
                    break;

                case "ScheduledRestartEnabled":
                    ScheduledRestartEnabled = ReadChildBool();
                    break;

                // Goes through the property setter, so the time is normalized on first read, just
                // as on the serializer path.
                case "ScheduledRestartTime":
                    ScheduledRestartTime = ReadChildString();
                    break;

                case "Volume":
                    Volume = ReadChildInt(0);
                    break;

                case "ControlAudio":
                    ControlAudio = ReadChildBool();
                    break;

                case "ConfigurationAccessInfo":
                    ReadChildElements(2, ReadConfigAccessInfo);
                    break;

                case "MinMaxInfo":
                    ReadChildElements(2, ReadMinMaxInfo);
                    break;

                case "DisplayConfig":
                    // Cleared so ReadDisplays starts a new array instead of adding to the one set
                    // up by ReadConfig.
                    Displays = null;
                    ReadChildElements(2, ReadDisplays);
                    break;

                case "LoggerConfig":
                    ReadChildElements(2, ReadLogggersConfig);
                    break;

                // Pin values are attributes of each Pins element, so they are read directly rather
                // than through ReadChildElements.
                case "Pins":
                    ReadPins();
                    break;

                case "CachedResources":
                    ReadChildElements(2, ReadCacheResources);
                    break;

                case "DeploymentDataList":
                    ReadChildElements(2, ReadDeployments);
                    break;

                case "ZalvatroServicesConnectionProperties":
                    ReadChildElements(2, ReadZalvatroServices);
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Copies each child of the access section into ConfigAccess as text, except IsDisabled,
        /// which is read as a boolean; LoadSysConfig runs ConvertAccessData on the result
        /// afterward.
        /// </summary>
        private void ReadConfigAccessInfo(int depth, object ob)
        {
            switch(_XmlReader.Name)
            {
                case "AccessBtnTop":
                    ConfigAccess.AccessBtnTop = ReadChildString();
                    break;

                case "AccessBtnLeft":
                    ConfigAccess.AccessBtnLeft = ReadChildString();
                    break;

                case "AccessBtnWidth":
                    ConfigAccess.AccessBtnWidth = ReadChildString();
                    break;

                case "AccessBtnHeight":
                    ConfigAccess.AccessBtnHeight = ReadChildString();
                    break;

                case "AccessButtonLocation":
                    ConfigAccess.AccessButtonLocation = ReadChildString();
                    break;

                case "PinPadTop":
                    ConfigAccess.PinPadTop = ReadChildString();
                    break;

                case "PinPadLeft":
                    ConfigAccess.PinPadLeft = ReadChildString();
                    break;

                case "PinPadWidth":
                    ConfigAccess.PinPadWidth = ReadChildString();
                    break;

                case "PinPadHeight":
                    ConfigAccess.PinPadHeight = ReadChildString();
                    break;

                case "IsDisabled":
                    ConfigAccess.IsDisabled = ReadChildBool();
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// All four values, including the two enable flags, are kept as strings; LoadSysConfig runs
        /// ConvertMinMaxData on them afterward.
        /// </summary>
        private void ReadMinMaxInfo(int depth, object ob)
        {
            switch(_XmlReader.Name)
            {
                case "MinEnabled":
                    MinMaxData.MinEnabled = ReadChildString();
                    break;

                case "MinValue":
                    MinMaxData.MinValue = ReadChildString();
                    break;

                case "MaxEnabled":
                    MinMaxData.MaxEnabled = ReadChildString();
                    break;

                case "MaxValue":
                    MinMaxData.MaxValue = ReadChildString();
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Each Display element is read into a new Display and appended, growing the array by one
        /// each time. With three Display elements, the first creates a one-slot config and fills
        /// index 0, the second resizes to two and fills index 1, and the third resizes to three and
        /// fills index 2.
        /// </summary>
        private void ReadDisplays(int depth, object ob)
        {
            switch (_XmlReader.Name)
            {
                case "Display":
                    Display display = new Display();

                    ReadChildElements(depth + 1, ReadSingleDisplay, display);

                    int index = 0;

                    // Relies on DisplayConfig(1) creating one slot for index 0 to fill.
                    if (Displays == null)
                        Displays = new DisplayConfig(1);
                    else if (Displays.Displays == null)
                        Displays.Displays = new Display[1];
                    else
                    {
                        // Array.Resize copies into a new array one slot longer and updates the
                        // field through ref, so the old length is the index of the new slot.
                        index = Displays.Displays.Length;
                        Array.Resize(ref Displays.Displays, index + 1);
                    }

                    Displays.Displays[index] = display;
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Numeric fields fall back to ushort.MaxValue (65535) and are cast to ushort with no range
        /// check, and C# casts are unchecked by default, so out-of-range values wrap: 70000 becomes
        /// 4464 and -1 becomes 65535. An argument that is not a Display makes it return without
        /// reading.
        /// </summary>
        private void ReadSingleDisplay(int depth, object optionalobject)
        {
            Display display = optionalobject as Display;
            if (display == null)
                return;

            switch (_XmlReader.Name)
            {
                case "DisplayIndex":
                    display.DisplayIndex = (ushort)ReadChildInt(ushort.MaxValue);
                    break;

                case "Width":
                    display.Width = (ushort)ReadChildInt(ushort.MaxValue);
                    break;

                case "Height":
                    display.Height = (ushort)ReadChildInt(ushort.MaxValue);
                    break;

                case "HorizontalAspect":
                    display.HorizontalAspect = (ushort)ReadChildInt(ushort.MaxValue);
                    break;

                case "VerticalAspect":
                    display.VerticalAspect = (ushort)ReadChildInt(ushort.MaxValue);
                    break;

                case "Rotation":
                    display.Rotation = (ushort)ReadChildInt(ushort.MaxValue);
                    break;

                case "InputDisabled":
                    display.InputDisabled = ReadChildBool();
                    break;

                case "FullScreen":
                    display.FullScreen = ReadChildBool();
                    break;

                case "ConstrainProportions":
                    display.ConstrainProportions = ReadChildBool();
                    break;

                case "LockRotation":
                    display.LockRotation = ReadChildBool();
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Fills the logger entries the constructor already created rather than making new ones;
        /// the element named Logger maps to the debug logger. If an entry is null, ReadSingleLog
        /// receives null and returns at once.
        /// </summary>
        private void ReadLogggersConfig(int depth, object optionalobject)
        {
            switch (_XmlReader.Name)
            {
                case "Logger":
                    ReadChildElements(depth + 1, ReadSingleLog, Loggers.LoggerDebug);
                    break;

                case "LoggerProofOfPlay":
                    ReadChildElements(depth + 1, ReadSingleLog, Loggers.LoggerProofOfPlay);
                    break;

                case "LoggerAudit":
                    ReadChildElements(depth + 1, ReadSingleLog, Loggers.LoggerAudit);
                    break;

                case "LoggerReportData":
                    ReadChildElements(depth + 1, ReadSingleLog, Loggers.LoggerReportData);
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Writes into the Logger passed in, so the values land directly in Loggers;
        /// LogUploadInterval falls back to 0.
        /// </summary>
        private void ReadSingleLog(int depth, object optionalobject)
        {
            Logger log = optionalobject as Logger;
            if (log == null)
                return;

            switch (_XmlReader.Name)
            {
                case "Layout":
                    log.Layout = ReadChildString();
                    break;

                case "Level":
                    log.Level = ReadChildString();
                    break;

                case "LogRoot":
                    log.LogRoot = ReadChildString();
                    break;

                case "LogType":
                    log.LogType = ReadChildString();
                    break;

                case "LogUploadInterval":
                    log.LogUploadInterval = ReadChildInt(0);
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// The count and time fields are read as integers with fallbacks of 5, 1, 5 and 30, while
        /// MaxConcurrentDownloads, UpdateExpiration, CleanupInterval and Linger stay as text;
        /// LoadSysConfig runs ConvertData on the section afterward.
        /// </summary>
        private void ReadCacheResources(int depth, object optionalobject)
        {
            switch (_XmlReader.Name)
            {
                case "MaxProbationCount":
                    CachedResourcesData.MaxProbationCount = ReadChildInt(5);
                    break;

                case "ProbationTime":
                    CachedResourcesData.ProbationTime = ReadChildInt(1);
                    break;

                case "JailTime":
                    CachedResourcesData.JailTime = ReadChildInt(5);
                    break;

                case "MaxConcurrentDownloads":
                    CachedResourcesData.MaxConcurrentDownloads = ReadChildString();
                    break;

                case "UpdateExpiration":
                    CachedResourcesData.UpdateExpiration = ReadChildString();
                    break;

                case "CleanupInterval":
                    CachedResourcesData.CleanupInterval = ReadChildString();
                    break;

                case "Linger":
                    CachedResourcesData.Linger = ReadChildString();
                    break;

                case "ClearCacheMapOnNextRun":
                    CachedResourcesData.ClearCacheMapOnNextRun = ReadChildBool();
                    break;

                case "HttpFailureTimeout":
                    CachedResourcesData.HttpFailureTimeout = ReadChildInt(30);
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Appends one DeploymentDataConfig per DeploymentData element, in file order and after its
        /// children are read. The list starts empty, so the first element in the file is the one
        /// ValidateDeployments activates if none is active.
        /// </summary>
        private void ReadDeployments(int depth, object optionalobject)
        {
            switch(_XmlReader.Name)
            {
                case "DeploymentData":
                    DeploymentDataConfig ddc = new DeploymentDataConfig();

                    ReadChildElements(depth + 1, ReadSingleDeployment, ddc);

                    CachedDeploymentData.Add(ddc);
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Reads scalar settings directly. DeploymentURL and DeploymentResources each get their own
        /// callback that writes into the matching sub-object of this entry, and each
        /// AdditionalParameters element becomes one parameter pair.
        /// </summary>
        private void ReadSingleDeployment(int depth, object optionalobject)
        {
            DeploymentDataConfig ddc = optionalobject as DeploymentDataConfig;
            if (ddc == null)
                return;

            switch (_XmlReader.Name)
            {
                case "UpdateInterval":
                    ddc.UpdateIntervalStr = ReadChildString();
                    break;

                case "RetrievalServer":
                    ddc.RetrievalServerStr = ReadChildString();
                    break;

                case "Active":
                    ddc.Active = ReadChildBool();
                    break;

                case "User":
                    ddc.User = ReadChildString();
                    break;

                case "Password":
                    ddc.Password = ReadChildString();
                    break;

                case "ExtendedProperties":
                    ddc.ExtendedProperties = ReadChildString();
                    break;

                case "DeploymentURL":
                    ReadChildElements(depth + 1, ReadDeploymentUrl, ddc);
                    break;

                case "DeploymentResources":
                    ReadChildElements(depth + 1, ReadDeploymentRes, ddc);
                    break;

                case "AdditionalParameters":
                    ReadAdditionalParams(depth + 1, ddc);
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Writes into the entry's DeploymentURL object; ReadDeploymentRes reads the same element
        /// names into a different object.
        /// </summary>
        private void ReadDeploymentUrl(int depth, object optionalobject)
        {
            DeploymentDataConfig ddc = optionalobject as DeploymentDataConfig;
            if (ddc == null)
                return;

            switch (_XmlReader.Name)
            {

                case "DeploymentName":
                    ddc.DeploymentURL.DeploymentName = ReadChildString();
                    break;

                case "UriScheme":
                    ddc.DeploymentURL.UriScheme = ReadChildString();
                    break;

                case "ServerAddress":
                    ddc.DeploymentURL.ServerAddress = ReadChildString();
                    break;

                case "DatabaseName":
                    ddc.DeploymentURL.DatabaseName = ReadChildString();
                    break;

                case "ServiceDirectory":
                    ddc.DeploymentURL.ServiceDirectory = ReadChildString();
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Mirrors ReadDeploymentUrl for the resources section, with ResourcePage in place of
        /// DeploymentName.
        /// </summary>
        private void ReadDeploymentRes(int depth, object optionalobject)
        {
            DeploymentDataConfig ddc = optionalobject as DeploymentDataConfig;
            if (ddc == null)
                return;

            switch (_XmlReader.Name)
            {
                case "ResourcePage":
                    ddc.DeploymentResources.ResourcePage = ReadChildString();
                    break;

                case "UriScheme":
                    ddc.DeploymentResources.UriScheme = ReadChildString();
                    break;

                case "ServerAddress":
                    ddc.DeploymentResources.ServerAddress = ReadChildString();
                    break;

                case "DatabaseName":
                    ddc.DeploymentResources.DatabaseName = ReadChildString();
                    break;

                case "ServiceDirectory":
                    ddc.DeploymentResources.ServiceDirectory = ReadChildString();
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Reads additional parameters but must pass through once before calling ReadDeploymentAddParams
        /// </summary>
        /// <param name="depth">The depth to skip to</param>
        /// <param name="deploymentDataConfig">The deployment config to place the additional parameters into</param>
        private void ReadAdditionalParams(int depth, DeploymentDataConfig deploymentDataConfig)
        {
            // The pair is added after all its children are read, even if none of them matched, so
            // an AdditionalParameters element with unknown content still adds an empty pair.
            ParameterPair additionalParams = new ParameterPair();
            ReadChildElements(depth, ReadDeploymentAddParams, additionalParams);
            deploymentDataConfig.AdditionalParameters.Add(additionalParams);
        }

        private void ReadDeploymentAddParams(int depth, object optionalobject)
        {
            ParameterPair additionalParams = optionalobject as ParameterPair;
            if (additionalParams == null)
                return;

            switch (_XmlReader.Name)
            {
                case "EncryptedValue":
                    additionalParams.EncryptedValue = ReadChildBool();
                    break;

                case "Key":
                    additionalParams.Key = ReadChildString();
                    break;

                case "Value":
                    additionalParams.Value = ReadChildString();
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Fills the services connection properties field; Port falls back to 22 when read through
        /// ReadChildInt.
        /// </summary>
        private void ReadZalvatroServices(int depth, object optionalobject)
        {
            switch (_XmlReader.Name)
            {
                case "Name":
                    ZalvatroServicesConnectionProperties.Name = ReadChildString();
                    break;

                case "Company":
                    ZalvatroServicesConnectionProperties.Company = ReadChildString();
                    break;

                case "Hostname":
                    ZalvatroServicesConnectionProperties.Hostname = ReadChildString();
                    break;

                case "Port":
                    ZalvatroServicesConnectionProperties.Port = ReadChildInt(22);
                    break;

                case "Username":
                    ZalvatroServicesConnectionProperties.Username = ReadChildString();
                    break;

                case "ExtendedProperties":
                    ZalvatroServicesConnectionProperties.ExtendedProperties = ReadChildString();
                    break;

                case "Protocol":
                    ZalvatroServicesConnectionProperties.Protocol = ReadChildString();
                    break;

                case "Path":
                    ZalvatroServicesConnectionProperties.Path = ReadChildString();
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Builds one PinEntry from the attributes of the current Pins element (ID, Number, and
        /// Category with a fallback of -1) and appends it; attributes with other names are ignored.
        /// An element with no attributes still adds an empty entry, which ValidatePins replaces if
        /// it is the only one.
        /// </summary>
        private void ReadPins()
        {
            PinEntry pin = new PinEntry();

            for (bool result = _XmlReader.MoveToFirstAttribute(); result; result = _XmlReader.MoveToNextAttribute())
            {
                switch (_XmlReader.Name)
                {
                    case "ID":
                        pin.PINID = ReadAttributeString();
                        continue;

                    case "Number":
                        pin.PINNumber = ReadAttributeString();
                        continue;

                    case "Category":
                        pin.PINCategory = ReadAttributeInt(-1);
                        continue;
                }
            }
            Pins.Add(pin);
        }
        
        /// <summary>
        /// Deserializes the file with XmlSerializer and sets the static path to filename itself, so
        /// filename must already be the full path; LoadSysConfig passes the combined one. A missing
        /// file gives null. A file that fails to deserialize is backed up and replaced by a saved
        /// default, which is returned. rootPath is used only in the log message.
        /// </summary>
        public static SystemConfig LoadOnly(string rootPath, string filename)
        {
            // Set before the backup and default creation below, since both act on this static
            // path.
            _SystemConfigFile = filename;

            SystemConfig sysConfig = null;
            try
            {
                if (sysConfig == null && File.Exists(_SystemConfigFile))
                {
                    try
                    {
                        using (var fs = new FileStream(_SystemConfigFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            sysConfig = (SystemConfig)SerializerBuilder.GetSerializer(typeof(SystemConfig), XmlMainName).Deserialize(fs);
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemConfigLogMessages.Enqueue(
                            $"The system config file ({filename} at location {rootPath}) may be corrupt. Message: {ex.Message}.");
                        BackUpSystemConfig();
                        sysConfig = CreateDefaultSystemConfig(_SystemConfigFile);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return sysConfig;
        }

        /// <summary>
        /// Static queue shared by all instances. The load, backup and default-creation steps report
        /// here, while Save and the SystemConfigBytes setter log to the DebugLog logger instead.
        /// </summary>
        [XmlIgnore]
        public static Queue<string> SystemConfigLogMessages = new Queue<string>();

        /// <summary>
        /// Each alias shares a value with a base member, Best with EXTERNAL as 0 and Public with
        /// INTERNAL as 1. A stored value therefore can't tell which name was meant, and
        /// Enum.ToString may print either name for it.
        /// </summary>
        public enum StoragePreferences
        {
            EXTERNAL,
            INTERNAL,
            // Best is the default (external when permitted); Public is what is stored when
            // storage permission is refused, which keeps the app on internal storage.
            Best = EXTERNAL,
            Public = INTERNAL
        }

        /// <summary>
        /// Config waiting to be turned into the log4net XML. ValidateLoggers sets it on each load,
        /// LoadSysConfig also sets it for a newly created file, and LoggerConfiguration clears it
        /// once it has been used.
        /// </summary>
        private static SystemConfig _LoggerSysConfig = null;
    }
}
