/*
 * Keeps the list of plugins and the name of the active one as an XML file, and creates, repairs,
 * validates and saves that file. LoadPluginList deserializes with XmlSerializer, adds any missing
 * built-in plugin, and checks that each plugin's assembly exists beside the executing assembly.
 * ReadPluginList instead parses with the XmlReadHelper reader through ReadMainElements and
 * ReadPlugin, and checks no files. Both strip the extension from each DLLName and recreate a
 * default for a missing file; a corrupt file is first renamed to .bac. AddPlugin and
 * ValidateAssembly share the FileExists and ShowInMenu flags of PluginInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CommonShared;
using log4net;
using RENRORIX.Contracts;
using RENRORIX.Contracts.BaseClasses;

namespace Common.Engine
{
    [XmlRoot("PluginList")]
    public class PluginList : XmlReadHelper
    {
        /// <summary>
        /// Overrides the base class's XmlName with _XmlMainName, the same name the XmlRoot
        /// attribute gives.
        /// </summary>
        protected override string XmlName { get { return _XmlMainName; } }

        /// <summary>
        /// Saved as the ActiveGame element; the hand-written reader fills it in ReadMainElements.
        /// </summary>
        [XmlElement("ActiveGame")]
        public string DefaultPluginName = string.Empty;

        /// <summary>
        /// XmlElement on a list writes each entry as a repeated Plugin element directly under the
        /// root, with no wrapper element, which is also the shape ReadMainElements reads.
        /// </summary>
        [XmlElement("Plugin")]
        public List<PluginInfo> Plugins = new List<PluginInfo>();

        /// <summary>
        /// Logger for the instance save methods; they fall back to the console when it is null.
        /// </summary>
        private readonly ILog _Log = MiscUtilityFunctions.GetLogger("DebugLog");

        protected static string _XmlMainName = "PluginList";

        [XmlIgnore]
        public ushort PluginCount
        {
            get
            {
                // Reports zero for a null Plugins list. The count is cast to ushort, so it wraps
                // above 65535 entries.
                return (ushort)(Plugins == null ? 0 : Plugins.Count);
            }
        }

        /// <summary>
        /// Set only when a list is read back from the file; the list returned directly by
        /// CreateDefaultPluginList after a failed load leaves it null.
        /// </summary>
        [XmlIgnore]
        public string LastLoadLocation { get; private set; }

        /// <summary>
        /// Parameterless constructor, required by XmlSerializer and used by ReadConfigOnly.
        /// </summary>
        public PluginList()
        {
        }

        public static PluginList LoadPluginList(string pluginListFilePath)
        {
            if (!File.Exists(pluginListFilePath))
            {
                CreateDefaultPluginList(pluginListFilePath);
            }

            try
            {
                PluginList deserializedPluginList;
                using (var fs = new FileStream(pluginListFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    deserializedPluginList = (PluginList)
                        SerializerBuilder.GetSerializer(typeof (PluginList), "PluginList").Deserialize(fs);
                }

                if (deserializedPluginList?.Plugins != null)
                {
                    // older configurations don't have these plugins in the list, so if they don't exist, I create and add it .
                    CheckForMissingPlugins(deserializedPluginList);

                    foreach (PluginInfo pluginInfo in deserializedPluginList.Plugins)
                    {
                        if (!string.IsNullOrEmpty(pluginInfo.DLLName))
                        {
                            string dir = Path.GetDirectoryName(pluginInfo.DLLName);
                            string name = Path.GetFileNameWithoutExtension(pluginInfo.DLLName);
                            // Strips the extension and keeps any folder: plugins/Foo.dll becomes
                            // plugins/Foo, and Foo.dll becomes Foo, because GetDirectoryName gives
                            // an empty string for a bare name and Combine then returns the name
                            // alone.
                            pluginInfo.DLLName = dir != null ? Path.Combine(dir, name) : name;
                            // Sets FileExists from the stripped name; ValidateAssembly adds .dll
                            // back before looking for the file.
                            ValidateAssembly(pluginInfo);
                        }
                    }
                }
                if (deserializedPluginList != null)
                {
                    deserializedPluginList.LastLoadLocation = pluginListFilePath;
                }
                return deserializedPluginList;
            }
            catch (Exception ex)
            {
                ILog log = MiscUtilityFunctions.GetLogger("DebugLog");
                if (log == null)
                {
                    Console.WriteLine($"exception thrown in LoadPluginList: {pluginListFilePath} Exception{ex.Message}");
                }
                else
                {
                    log.Error($"exception thrown in LoadPluginList: {pluginListFilePath}", ex);
                }
                BackupCorruptFile(pluginListFilePath, log);
                return CreateDefaultPluginList(pluginListFilePath);
            }
        }

        /// <summary>
        /// True for any name other than the seven built-in plugins that CheckForMissingPlugins
        /// adds. The match is exact and case-sensitive, so it expects the extension-free names the
        /// loaders leave in DLLName.
        /// </summary>
        public static bool IsCustomPlugin(string plugin)
        {
            var isCustom = true;

            switch (plugin)
            {
                case "SystemConfigAndroid":
                case "SignMonitorAndroid":
                case "AlvoNoAndroid":
                case "DisplayPhilipsAndroid":
                case "PushNotificationPluginAndroid":
                case "LocationServicesAndroid":
                case "GPSServices":
                    isCustom = false;
                    break;
            }

            return isCustom;
        }

        /// <summary>
        /// Appends each built-in plugin that no entry names yet, and returns true when at least one
        /// was added. The first three are added enabled by default; the other four are added
        /// disabled with a friendly name. Each new entry goes through AddPlugin, so a missing
        /// assembly hides it from the menu. An exception stops the remaining checks but keeps what
        /// was already added, and it is only logged at debug level.
        /// </summary>
        public static bool CheckForMissingPlugins(PluginList loadedPluginList)
        {
            // The count is taken before any additions, for the return value: 5 entries with two
            // built-ins missing end at 7, so the method returns true.
            ushort pluginCount = loadedPluginList.PluginCount;
            try
            {
                if (!loadedPluginList.Plugins.Any(a => a.DLLName.Equals("SystemConfigAndroid")))
                {
                    var sysConfigInfo = new PluginInfo() { DLLName = "SystemConfigAndroid" };
                    AddPlugin(loadedPluginList, sysConfigInfo);
                }
                if (!loadedPluginList.Plugins.Any(a => a.DLLName.Equals("SignMonitorAndroid")))
                {
                    var signMonitorInfo = new PluginInfo() { DLLName = "SignMonitorAndroid" };
                    AddPlugin(loadedPluginList, signMonitorInfo);
                }
                if (!loadedPluginList.Plugins.Any(a => a.DLLName.Equals("AlvoNoAndroid")))
                {
                    var AlvoNoInfo = new PluginInfo() { DLLName = "AlvoNoAndroid" };
                    AddPlugin(loadedPluginList, AlvoNoInfo);
                }
                if (!loadedPluginList.Plugins.Any(a => a.DLLName.Equals("DisplayPhilipsAndroid")))
                {
                    var displayPhilipsPlugin = new PluginInfo() { DLLName = "DisplayPhilipsAndroid", Enabled = false, FriendlyName = "Philips LED Control" };
                    AddPlugin(loadedPluginList, displayPhilipsPlugin);
                }
                if (!loadedPluginList.Plugins.Any(a => a.DLLName.Equals("PushNotificationPluginAndroid")))
                {
                    var pushNotificationPlugin = new PluginInfo() { DLLName = "PushNotificationPluginAndroid", Enabled = false, FriendlyName = "GCM Push Notifications" };
                    AddPlugin(loadedPluginList, pushNotificationPlugin);
                }
                if (!loadedPluginList.Plugins.Any(a => a.DLLName.Equals("LocationServicesAndroid")))
                {
                    var locationServicesPlugin = new PluginInfo() { DLLName = "LocationServicesAndroid", Enabled = false, FriendlyName = "Location Services (beaconing)" };
                    AddPlugin(loadedPluginList, locationServicesPlugin);
                }
                if (!loadedPluginList.Plugins.Any(a => a.DLLName.Equals("GPSServices")))
                {
                    var gpsServicesPlugin = new PluginInfo() { DLLName = "GPSServices", Enabled = false, FriendlyName ="GPS Service (GPS Location, compass)"};
                    AddPlugin(loadedPluginList, gpsServicesPlugin);
                }
            }
            catch(Exception exc)
            {
                var log = MiscUtilityFunctions.GetLogger("DebugLog");
                log?.Debug("CheckForMissingPlugins() Could not add missing plugin.", exc);
            }
            return pluginCount < loadedPluginList.PluginCount;
        }

        /// <summary>
        /// Renames the unreadable list to the same name with a .bac extension; the callers then
        /// write a fresh default at the original path. File.Move throws when a .bac file already
        /// exists, and that failure is only logged.
        /// </summary>
        private static void BackupCorruptFile(string pluginListFilePath, ILog log)
        {
            try
            {
                var destFilePath= Path.ChangeExtension(pluginListFilePath, ".bac");
                if (pluginListFilePath != null)
                {
                    File.Move(pluginListFilePath, destFilePath);
                }
            }
            catch (Exception exc)
            {
                log?.Error("Failed to backup corrupt PluginList file.", exc);
            }
        }

        /// <summary>
        /// Builds the default list and writes it to filename. The first embedded resource whose
        /// name contains PluginList is copied to the file and deserialized back, so the shipped
        /// file defines the defaults; errors on that path are not caught here. Without such a
        /// resource, four built-in entries are made in code and serialized, and write errors are
        /// only logged. The other three built-ins are added by CheckForMissingPlugins when
        /// LoadPluginList runs.
        /// </summary>
        public static PluginList CreateDefaultPluginList(string filename)
        {
            PluginList defaultPluginList = new PluginList();
            
            Assembly execAssembly = MiscUtilityFunctions.GetAssembly();
            var assemblyResources = execAssembly.GetManifestResourceNames();
            bool sourcedResource = false;
            foreach (string assemblyResource in assemblyResources)
            {
                // the default save file i keep inside the .dll 
                if (assemblyResource.Contains("PluginList"))
                {
                    sourcedResource = true;
                    string filePath = Path.GetDirectoryName(filename);
                    // Creates the target folder first, because FileMode.Create does not create
                    // missing directories.
                    if (!string.IsNullOrEmpty(filePath) && !Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    using (Stream recreatedFile = new FileStream(filename, FileMode.Create, FileAccess.Write))
                    {
                        execAssembly.GetManifestResourceStream(assemblyResource)?.CopyTo(recreatedFile);
                    }
                    using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // I use defaultPluginList here so that I don't have to re-define all the elements.
                        defaultPluginList = (PluginList)SerializerBuilder.GetSerializer(typeof(PluginList), "PluginList").Deserialize(fs);
                    }
                    break;
                }
            }

            if (( !string.IsNullOrEmpty(filename) && !File.Exists(filename)) || !sourcedResource)
            {
                string filePath = Path.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(filePath) && !Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                // if the above didn't work, I create it from scratch.
                PluginInfo systemConfigInfo = new PluginInfo();
                PluginInfo signMonitorInfo = new PluginInfo();
                PluginInfo AlvoNoInfo= new PluginInfo();
                PluginInfo displayPhilipsPlugin = new PluginInfo();

                systemConfigInfo.DLLName = "SystemConfigAndroid";
                signMonitorInfo.DLLName= "SignMonitorAndroid";
                AlvoNoInfo.DLLName = "AlvoNoAndroid";
                displayPhilipsPlugin.DLLName = "DisplayPhilipsAndroid";
                displayPhilipsPlugin.Enabled= false;
                displayPhilipsPlugin.FriendlyName = "Philips LED Control";

                // AddPlugin validates each entry, so a built-in whose assembly is missing is
                // written with ShowInMenu false.
                AddPlugin(defaultPluginList, systemConfigInfo);
                AddPlugin(defaultPluginList, signMonitorInfo);
                AddPlugin(defaultPluginList, AlvoNoInfo);
                AddPlugin(defaultPluginList, displayPhilipsPlugin);

                //open filestream and write file.
                try
                {
                    // A null filename skips the write, and the in-memory default is still
                    // returned.
                    if (filename != null)
                    {
                        using (FileStream fs = File.Create(filename))
                        {
                            SerializerBuilder.GetSerializer(typeof(PluginList), "PluginList").Serialize(fs, defaultPluginList);
                        }
                    }
                }
                catch (Exception exc)
                {
                    var log = MiscUtilityFunctions.GetLogger("DebugLog");
                    log?.Debug("Could not create default pluginlist", exc);
                }
            }

            return defaultPluginList;
        }

        /// <summary>
        /// Adds an entry only when it has a DLLName, validating it first. A missing file only
        /// clears ShowInMenu; Enabled is left as it was.
        /// </summary>
        private static void AddPlugin(PluginList pluginList, PluginInfo pi)
        {
            if (!string.IsNullOrEmpty(pi?.DLLName))
            {
                ValidateAssembly(pi);
                if (!pi.FileExists)
                {
                    //disable plugins even if they are marked enamled in the XML file
                    pi.ShowInMenu = false;
                }
                pluginList.Plugins.Add(pi);
            }
        }

        /// <summary>
        /// Refreshes FileExists for every entry without touching ShowInMenu; after ReadPluginList,
        /// FileExists stays false until this runs.
        /// </summary>
        public static void ValidatePlugins(PluginList pluginList)
        {
           foreach(PluginInfo plugin in pluginList.Plugins)
            {
                ValidateAssembly(plugin);
            }
        }

        /// <summary>
        /// Sets FileExists when the plugin's assembly is found in the folder of the executing
        /// assembly. A name with no extension gets .dll, so SystemConfigAndroid is looked up as
        /// SystemConfigAndroid.dll; a name that has an extension is used as given. FileExists is
        /// cleared before the lookup, so any exception, which is only logged, leaves it false.
        /// </summary>
        private static void ValidateAssembly(PluginInfo plugin)
        {
            string fileName = plugin.DLLName;
            if (string.IsNullOrEmpty(Path.GetExtension(plugin.DLLName)))
            {
                // Failing to provide an extension for plugin's causes a crash on iOS Emu
                fileName = Path.ChangeExtension(fileName, "dll");
            }
            try
            {
                plugin.FileExists = false;
                string filepath = Path.GetDirectoryName(MiscUtilityFunctions.GetPreferredAppDirectory());// GetDirectoryName returns null if parameter is not a path.

                // now that we are split into portals we can't use the RENRORIXBase app directory
                filepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


                string fullPath = fileName;
                if (filepath == null)
                {
                    filepath = string.Empty;
                }
                if (fileName != null)
                {
                    fullPath = Path.Combine(filepath, fileName);
                }
                if (File.Exists(fullPath))
                {
                    plugin.FileExists = true;
                }
            }
            catch (Exception exc)
            {
                ILog log = MiscUtilityFunctions.GetLogger("DebugLog");
                if (log == null)
                {
                    Console.WriteLine($"exception thrown in ValidateAssembly. file: {plugin.DLLName} Exception{exc.Message}");
                }
                else
                {
                    log.Error($"exception thrown in ValidateAssembly. file:{plugin.DLLName}", exc);
                }
            }
        }

        /// <summary>
        /// Writes the list to filename, replacing any existing file; it returns false and logs when
        /// the file cannot be opened.
        /// </summary>
        public bool SavePluginList(string filename)
        {
            try
            {
                using (var filestream = new FileStream(filename, FileMode.Create))
                {
                    return SavePluginList(filestream);
                }
            }
            catch (Exception exc)
            {
                if (_Log == null)
                {
                    Console.WriteLine($"exception thrown in SavePluginList. list:{filename} Exception{exc.Message}");
                }
                else
                {
                  _Log.Error($"exception thrown in SavePluginList. list:{filename}", exc);
                }
                
            }
            return false;
        }

        /// <summary>
        /// Serializes the list as UTF-8 XML indented by four spaces and returns true on success.
        /// Closing the XmlTextWriter also closes the stream passed in, so that stream cannot be
        /// used after this call.
        /// </summary>
        public bool SavePluginList(Stream fs)
        {
            try
            {
                XmlSerializer ser = SerializerBuilder.GetSerializer(typeof(PluginList), "PluginList");
                XmlTextWriter xsw = new XmlTextWriter(fs, Encoding.UTF8)
                {
                    Formatting = Formatting.Indented,
                    Indentation = 4
                };

                ser.Serialize(xsw, this);
                xsw.Flush();
                xsw.Close();
                return true;
            }
            catch (Exception exc)
            {
                if (_Log == null)
                {
                    Console.WriteLine($"exception thrown in SavePluginList. Exception{exc.Message}");
                }
                else
                {
                    _Log.Error("exception thrown in SavePluginList", exc);
                }
                
            }
            return false;
        }

        /// <summary>
        /// Reads the list through the hand-written parser, without adding missing built-ins or
        /// checking files. A missing file yields the default. A file that cannot be parsed, which
        /// ReadConfigOnly reports as null, is renamed to .bac and replaced by the default.
        /// </summary>
        public static PluginList ReadPluginList(string pluginListFilePath)
        {
            if (!File.Exists(pluginListFilePath))
                return CreateDefaultPluginList(pluginListFilePath);

            try
            {
                // this function doesn't call ValidateAssemblies because that code isn't 
                // platform independent.
                PluginList loadedConfig = ReadConfigOnly(pluginListFilePath);
                if (loadedConfig?.Plugins != null)
                {
                    foreach (PluginInfo pluginInfo in loadedConfig.Plugins)
                    {
                        if (!string.IsNullOrEmpty(pluginInfo.DLLName))
                        {
                            string dir = Path.GetDirectoryName(pluginInfo.DLLName);
                            string name = Path.GetFileNameWithoutExtension(pluginInfo.DLLName);
                            pluginInfo.DLLName = Path.Combine(dir, name);
                        }
                    }
                }
                if (loadedConfig != null)
                {
                    loadedConfig.LastLoadLocation = pluginListFilePath;
                    return loadedConfig;
                }
                BackupCorruptFile(pluginListFilePath, MiscUtilityFunctions.GetLogger("DebugLog"));
                return CreateDefaultPluginList(pluginListFilePath);
            }
            catch (Exception ex)
            {
                ILog log = MiscUtilityFunctions.GetLogger("DebugLog");
                if (log == null)
                {
                    Console.WriteLine($"exception thrown in LoadPluginList:\n list:{pluginListFilePath}\nException{ex}");
                }
                else
                {
                    log.Error($"exception thrown in LoadPluginList:\n list:{pluginListFilePath}\n", 
                        ex);
                }
                BackupCorruptFile(pluginListFilePath, log);
                return CreateDefaultPluginList(pluginListFilePath);
            }
        }

        /// <summary>
        /// Parses filename with the base class's reader and returns the filled list. A missing file
        /// gives an empty list, not null; any exception gives null, which ReadPluginList treats as
        /// a corrupt file.
        /// </summary>
        private static PluginList ReadConfigOnly(string filename)
        {
            var list = new PluginList();
            try
            {
                if (File.Exists(filename))
                {
                    using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlTextReader xtr = new XmlTextReader(fs);
                        // With no resolver, the reader does not fetch external resources such as
                        // DTDs or entities named in the file.
                        xtr.XmlResolver = null;
                        list.InternalReadConfig(xtr);
                        xtr.Close();
                        fs.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                list = null;
                Console.WriteLine(ex);
            }
            return list;
        }

        /// <summary>
        /// Handles the element the base reader is on. ActiveGame sets DefaultPluginName, each
        /// Plugin element becomes a new PluginInfo appended to Plugins, and anything else is
        /// skipped together with its contents.
        /// </summary>
        protected override void ReadMainElements(int depth, object ob)
        {
            string name = _XmlReader.Name;
            switch (name)
            {
                case "ActiveGame":
                    DefaultPluginName = ReadChildString();
                    break;
                case "Plugin":
                    // this is about 20 lines of code that i wrote just to replace 1 line of code, some kind of
                    // obfuscated function pointer call. This makes it possible for me to use 1 static XmlReader (in the base class)
                    // and reuse it in multiple classes, which can't use static functions.
                    var newPlugin = new PluginInfo();
                    // ReadPlugin is handed to the base class's ReadChildElements along with
                    // newPlugin, which ReadPlugin receives as optionalobject to fill.
                    ReadChildElements(
                        depth + 1,
                        new ProcessXmlReadFunc(this.ReadPlugin),
                        newPlugin);
                    Plugins.Add(newPlugin);
                    break;
                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Fills a PluginInfo from one child element and ignores any other object type. Only
        /// DLLName, FriendlyName and Enabled are read, so ShowInMenu keeps its default of true on
        /// this path, unlike XmlSerializer, which also reads ShowInMenu.
        /// </summary>
        private void ReadPlugin(int depth, object optionalobject)
        {
            var pi = optionalobject as PluginInfo;
            if (pi == null)
                return;
            string name = _XmlReader.Name;

            switch (name)
            {
                case "DLLName":
                    pi.DLLName = ReadChildString();
                    break;
                case "FriendlyName":
                    pi.FriendlyName = ReadChildString();
                    break;
                case "Enabled":
                    pi.Enabled = ReadChildBool();
                    break;
                default:
                    _XmlReader.Skip();
                    break;
            }
        }
    }
}
