/*
 * Builds the game's plugin set from a saved plugin list, loads each plugin assembly, creates its
 * GameInterface object and then starts the plugins. Callers first use LoadPluginList, which
 * returns a new loader whose list entries carry the created interfaces. They then call LoadPlugins
 * on that loader with the shared PluginServices, which checks Android permissions and runs
 * Initialize followed by LoadContent. Changes made along the way, such as adopted or deduplicated
 * friendly names, removed nameless entries and plugins disabled for missing permissions, are
 * written back through SavePluginList. The load helpers report failure by setting the index to
 * 0xFFFF and returning null.
 */
namespace RENRORIX
{
    using global::Android.Content;
    using global::Android.Content.PM;
    using Microsoft.Xna.Framework;
    using RENRORIX.Contracts;
    using RENRORIX.Engine;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Common;
    using Common.Engine;

    using CommonShared;
    using log4net;

    public class PluginLoader
    {
        public string PluginDirectory
        {
            get
            {
                return _PluginDirectory;
            }
            set
            {
                {
                    _PluginDirectory = value;
                }
            }
        }
        /// <summary>
        /// Filled by LoadPluginList from the default name stored in the list file.
        /// </summary>
        public string DefaultPluginName = string.Empty;

        const ushort MAX_PLUGINS = 256;

        private string _PluginDirectory = string.Empty;
        private PluginList _PluginList;
        /// <summary>
        /// Set by LoadPlugins after its first run so that later calls do nothing.
        /// </summary>
        private bool _PluginsLoaded;
        /// <summary>
        /// Logger named DebugLog; each logging site in this class falls back to Console when it is
        /// null.
        /// </summary>
        private ILog _Log = MiscUtilityFunctions.GetLogger("DebugLog");

        public PluginLoader(string pluginDirectory)
        {
            this.PluginDirectory = pluginDirectory;
            this._PluginList = new PluginList();
        }

        public PluginLoader()
        {
            this._PluginList = new PluginList();
        }

        public List<PluginInfo> Plugins
        {
            get
            {
                // Returns the live list, not a copy, so callers that change it change the loader's
                // entries.
                if (this._PluginList != null && this._PluginList.Plugins != null)
                {
                    return this._PluginList.Plugins;
                }

                return null;
            }
        }

        public ushort PluginCount
        {
            get
            {
                if (this._PluginList == null || this._PluginList.Plugins == null)
                {
                    return 0;
                }

                return (ushort)this._PluginList.Plugins.Count;
            }
        }

        public IMCPGameInterface FindPlugin(string PluginName)
        {
            if (!string.IsNullOrEmpty(PluginName))
            {
                // Matching ignores case by uppercasing both sides and drops the extension:
                // "chess.dll" becomes "CHESS" and matches an entry whose DLLName is "Chess.dll".
                PluginName = PluginName.ToUpper();
                string path = Path.GetDirectoryName(PluginName);
                string filename = Path.GetFileNameWithoutExtension(PluginName);
                PluginName = Path.Combine(path, filename);
                if (this._PluginList != null && this._PluginList.Plugins != null)
                {
                    for (ushort i = 0; i < this.PluginCount; i++)
                    {
                        if (!string.IsNullOrEmpty(this._PluginList.Plugins[i].DLLName))
                        {
                            if (Path.GetFileNameWithoutExtension(this._PluginList.Plugins[i].DLLName.ToUpper()) == PluginName)
                            {
                                // Returns the interface of the first match, which is null if that
                                // entry was never loaded.
                                return this._PluginList.Plugins[i].GameInterface;
                            }
                        }
                        else
                        {
                            _Log.Warn(string.Format("Tried to load a plugin without a dll name."));
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Calls to this method are compiled only into DEBUG builds because of the Conditional
        /// attribute.
        /// </summary>
        [Conditional("DEBUG")]
        private void LoaderError(string s)
        {
            if (_Log == null)
            {
                Console.WriteLine(string.Format("Unable to load plugin DLL(s):\n{0}", s));
            }
            else
            {
                _Log.Debug(string.Format("Unable to load plugin DLL(s):\n{0}", s));
            }
        }

        public PluginLoader LoadPluginList(string filename)
        {
            // Results go into a new loader; this instance's own list is left unchanged, and the
            // new loader's PluginDirectory stays empty.
            PluginLoader loader = new PluginLoader();
            bool savePluginList = false;

            try
            {
                loader._PluginList = PluginList.ReadPluginList(filename);
                loader.DefaultPluginName = loader._PluginList.DefaultPluginName;

                // The result of CheckForMissingPlugins decides whether the list starts out marked
                // for saving; later steps can only set the flag, never clear it.
                savePluginList = PluginList.CheckForMissingPlugins(loader._PluginList);

                PluginList.ValidatePlugins(loader._PluginList);

                ushort i;

                string warning = string.Empty;

                for (i = 0; i < loader._PluginList.Plugins.Count; i++)
                {
                    bool loaded = false;

                    if (loader._PluginList.Plugins[i] != null && !string.IsNullOrEmpty(loader._PluginList.Plugins[i].DLLName))
                    {
                        string TempDLLName;

                        try
                        {
                            // If the name cannot be parsed as a path, the raw DLLName is compared
                            // instead.
                            TempDLLName = Path.GetFileNameWithoutExtension(loader._PluginList.Plugins[i].DLLName);
                        }
                        catch(Exception)
                        {
                            TempDLLName = loader._PluginList.Plugins[i].DLLName;
                        };

                        // SystemConfigAndroid is loaded even when its entry is disabled; other
                        // disabled entries are skipped and end the pass with Loaded false.
                        if (loader._PluginList.Plugins[i].Enabled || TempDLLName == "SystemConfigAndroid")
                        {
                            // A copy of the counter is passed by ref so LoadDllInstance can write
                            // the 0xFFFF failure marker without disturbing the loop.
                            ushort idx = i;
                            loader._PluginList.Plugins[i].GameInterface = loader.LoadDllInstance(loader._PluginList.Plugins[i].DLLName, ref idx);

                            if (!string.IsNullOrEmpty(loader._PluginList.Plugins[i].GameInterface?.FriendlyName))
                            {
                                // The name reported by the interface replaces a blank name or the
                                // placeholder "Plugin", and the list is marked for saving.
                                if (string.IsNullOrEmpty(loader._PluginList.Plugins[i].FriendlyName) || loader._PluginList.Plugins[i].FriendlyName == "Plugin")
                                {
                                    loader._PluginList.Plugins[i].FriendlyName = loader._PluginList.Plugins[i].GameInterface.FriendlyName;
                                    savePluginList = true;
                                }
                            }

                            //ensure friendly name is unique
                            for (int j = 0; j < i; j++)
                            {
                                // The earlier entry is the one renamed, by appending its own
                                // index: if entries 0 and 2 are both "Chess", pass 2 renames entry
                                // 0 to "Chess0". Only entries attempted in this pass run the
                                // check.
                                if (loader._PluginList.Plugins[j] != null && !string.IsNullOrEmpty(loader._PluginList.Plugins[j].FriendlyName) && loader._PluginList.Plugins[i].FriendlyName == loader._PluginList.Plugins[j].FriendlyName)
                                {
                                    loader._PluginList.Plugins[j].FriendlyName = string.Format("{0}{1}", loader._PluginList.Plugins[j].FriendlyName, j.ToString());
                                    savePluginList = true;
                                }
                            }

                            // The marker means a failed load, and the DLL name is collected into
                            // warning; an entry with no interface and no marker also stays
                            // unloaded.
                            if (idx == 0xFFFF)
                            {
                                warning += string.Format("{0}\n", loader._PluginList.Plugins[i].DLLName);
                            }
                            else if (loader._PluginList.Plugins[i].GameInterface != null)
                            {
                                loaded = true;
                            }
                        }
                    }

                    // Loaded always reflects this pass, so an entry recorded as loaded before but
                    // skipped or failed now is reset to false.
                    if (loaded != loader._PluginList.Plugins[i].Loaded)
                    {
                        loader._PluginList.Plugins[i].Loaded = loaded;
                    }
                }

                // Walking backwards lets RemoveAt drop null or nameless entries without shifting
                // the indices still to be visited.
                for (int j = loader._PluginList.Plugins.Count - 1; j >= 0; j--)
                {
                    if (loader._PluginList.Plugins[j] == null || string.IsNullOrEmpty(loader._PluginList.Plugins[j].DLLName))
                    {
                        loader._PluginList.Plugins.RemoveAt(j);
                        savePluginList = true;
                    }
                }

                if(savePluginList)
                {
                    // Saved back to the same file the list was read from.
                    loader._PluginList.SavePluginList(filename);
                }


                return loader;
            }
            catch (Exception e)
            {
                // Any exception discards the partly built loader and the method returns null, so
                // callers must check the result.
                if (_Log == null)
                {
                    Console.WriteLine(string.Format("exception thrown in LoadPluginList:\n list:{0}\nException{1}", filename, e));
                }
                else
                {
                    _Log.Error(string.Format("exception thrown in LoadPluginList:\n list:{0}\n", filename), e);
                }
            }

            return null;
        }

        public void LoadPlugins(PluginServices pluginServices)
        {
            // Runs at most once per loader, and only with a non-empty list and non-null services.
            if (!this._PluginsLoaded && this.Plugins != null && this.Plugins.Count > 0 && pluginServices != null)
            {
                bool savePluginList = false;

                for (ushort i = 0; i < this.PluginCount; i++)
                {
                    // Plugins whose interface's ToString contains SYSTEMCONFIG in any case are not
                    // started here; for a type that does not override ToString, that string is its
                    // full type name.
                    if (this.Plugins[i] == null || this.Plugins[i].GameInterface == null || (this.Plugins[i].GameInterface.ToString().ToUpper().Contains("SYSTEMCONFIG") == false))
                    {
                        bool havePermissions = true;

                        if (this.Plugins[i].GameInterface != null)
                        {
                            List<string> permissions = this.Plugins[i].GameInterface.RequiredPermissions;

                            if (permissions != null && permissions.Count > 0)
                            {
                                foreach (string permission in permissions)
                                {
                                    // A single denied permission is enough to block the plugin;
                                    // the check uses the application context of MonoGame's
                                    // Game.Activity.
                                    if (Game.Activity.ApplicationContext.CheckCallingOrSelfPermission(permission) == Permission.Denied)
                                    {
                                        havePermissions = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (havePermissions)
                        {
                            IMCPGameInterface gameInterface = this.Plugins[i]?.GameInterface;

                            if (gameInterface != null)
                            {
                                // Initialize receives the services before LoadContent runs, so
                                // plugins can use them while loading content.
                                gameInterface.Initialize(pluginServices);
                                gameInterface.LoadContent();
                            }
                        }
                        else
                        {
                            // Plugins returns the same list object as _PluginList.Plugins, so
                            // these writes already reach the stored entry; the loop below also
                            // clears every entry with the same DLLName and marks the list for
                            // saving.
                            this.Plugins[i].Loaded = false;
                            this.Plugins[i].GameInterface = null;
                            this.Plugins[i].Enabled = false;

                            if (_PluginList != null && _PluginList.Plugins != null && _PluginList.Plugins.Count > 0)
                            {
                                foreach (PluginInfo item in _PluginList.Plugins)
                                {
                                    if (item.DLLName == this.Plugins[i].DLLName)
                                    {
                                        savePluginList = true;
                                        item.Loaded = false;
                                        item.GameInterface = null;
                                        item.Enabled = false;
                                    }
                                }
                            }
                        }
                    }
                }

                if (savePluginList)
                {
                    // Saved to LastLoadLocation, where the list was last read, because no file
                    // name is passed in.
                    _PluginList.SavePluginList(_PluginList.LastLoadLocation);
                }

                // Set even when no plugin could be started.
                this._PluginsLoaded = true;
            }
        }

        /// <summary>
        /// This method loads a GameInterface from a DLL and places it in the Plugins list.
        /// </summary>
        /// <param name="filename">File name of the DLL to load the GameInterface from</param>
        /// <param name="idx">Out parameter, returns the plugin index to the plugin in Plugins once the DLL has been loaded</param>
        /// <returns>the GameInterface specified in the filename dll</returns>
        public IMCPGameInterface LoadPluginInstance(string filename, out ushort idx)
        {
            // The check is case-sensitive: "Chess" becomes "Chess.dll", while a name already
            // containing a lowercase ".dll" is kept as it is.
            if (!filename.Contains(".dll"))
            {
                filename = string.Format("{0}.dll", filename);
            }

            if (this._PluginList != null)
            {
                // An exact DLLName match returns the interface already held, without loading the
                // assembly again.
                for (ushort i = 0; i < this._PluginList.Plugins.Count(); i++)
                {
                    if (this._PluginList.Plugins[i].DLLName == filename)
                    {
                        idx = i;
                        return this._PluginList.Plugins[i].GameInterface;
                    }
                }

                try
                {
                    // Unlike LoadDllInstance, this loads from a file path under PluginDirectory.
                    Assembly assembly = Assembly.LoadFrom(Path.Combine(this._PluginDirectory, filename));

                    // The class must sit in a namespace named after the file: "Chess.dll" requires
                    // the type "Chess.GameInterface".
                    string name = Path.GetFileNameWithoutExtension(filename) + ".GameInterface";
                    Type type = assembly.GetType(name);

                    if (type == null)
                    {
                        if (_Log == null)
                        {
                            Console.WriteLine("Unable to load the GameInterface: {0} aborting LoadGameInstance here.\n", name);
                        }
                        else
                        {
                            _Log.Debug(string.Format("Unable to load the GameInterface: {0} aborting LoadGameInstance here.\n", name));
                        }

                        idx = 0xFFFF;

                        return null;
                    }

                    // Activator.CreateInstance needs a public parameterless constructor; if there
                    // is none it throws, and the catch below handles that.
                    object instance = Activator.CreateInstance(type);

                    IMCPGameInterface Temp = null;

                    // Only subclasses of RENRORIXGameInterface are accepted; each is added as a
                    // new entry at the end of the list, and its position comes back through idx.
                    if (instance.GetType().IsSubclassOf(typeof(RENRORIXGameInterface)))
                    {
                        PluginInfo plugin = new PluginInfo();
                        plugin.GameInterface = (RENRORIXGameInterface)instance;
                        plugin.Description = plugin.GameInterface.Description;
                        plugin.DLLName = filename;
                        this._PluginList.Plugins.Add(plugin);
                        idx = (ushort)this._PluginList.Plugins.IndexOf(plugin);
                        Temp = plugin.GameInterface;
                    }
                    else
                    {
                        if (_Log == null)
                        {
                            Console.WriteLine(string.Format("Couldn't find the RENRORIXGameInterface class in DLL {0}", filename));
                        }
                        else
                        {
                            _Log.Debug(string.Format("Couldn't find the RENRORIXGameInterface class in DLL {0}", filename));
                        }

                        idx = 0xFFFF;

                    }

                    return Temp;
                }
                catch (Exception e)
                {
                    if (_Log == null)
                    {
                        Console.WriteLine("Failed when attempting to load {0}", filename);
                        Console.WriteLine(e.Message);
                    }
                    else
                    {
                        _Log.Debug(string.Format("Failed when attempting to load {0}", filename), e);
                    }

                    idx = 0xFFFF;

                    return null; /* we failed to find an interface */
                }
            }
            else
            {
                // Without a list there is nowhere to record the plugin, so the failure marker is
                // returned.
                idx = 0xFFFF;

                return null;
            }
        }

        private IMCPGameInterface LoadDllInstance(string filename, ref ushort idx)
        {
            // A name with no extension gets ".dll", so "Chess" becomes "Chess.dll"; this filename,
            // not the entry's DLLName, decides which assembly is loaded.
            if (string.IsNullOrEmpty(Path.GetExtension(filename)))
            {
                filename = Path.ChangeExtension(filename, "dll");
            }

            // An out-of-range index returns null without setting the 0xFFFF marker, so
            // LoadPluginList just leaves that entry unloaded.
            if (idx >= this._PluginList.Plugins.Count)
            {
                return null;
            }

            if (this._PluginList.Plugins[idx] != null && this._PluginList.Plugins[idx].DLLName.Length > 0)
            {
                try
                {
                    if (filename != null)
                    {
                        // Loads by simple assembly name, so the runtime's normal assembly
                        // resolution finds it rather than a path under PluginDirectory.
                        Assembly assembly = Assembly.Load(Path.GetFileNameWithoutExtension(filename));

                        Type type = null;

                        string name = string.Empty;

                        // The first type in GetTypes order whose simple name is GameInterface is
                        // used, whatever its namespace.
                        Type[] types = assembly.GetTypes();

                        for (int i = 0; i < types.Length; i++)
                        {
                            if (types[i].Name == "GameInterface")
                            {
                                name = types[i].FullName;
                                type = types[i];
                                break;
                            }
                        }

                        if (type == null)
                        {
                            if (_Log == null)
                            {
                                Console.WriteLine(string.Format("Unable to load the GameInterface: {0} aborting LoadGameInstance here.", name));
                            }
                            else
                            {
                                _Log.Debug(string.Format("Unable to load the GameInterface: {0} aborting LoadGameInstance here.", name));
                            }

                            idx = 0xFFFF;

                            return null;
                        }

                        object instance = Activator.CreateInstance(type);

                        // Only subclasses of RENRORIXGameInterface are accepted. A type that merely
                        // implements the interface is rejected.
                        if (instance.GetType().IsSubclassOf(typeof(RENRORIXGameInterface)))
                        {
                            // The interface and its description are written into the existing
                            // entry at idx instead of adding a new one.
                            this._PluginList.Plugins[idx].GameInterface = (RENRORIXGameInterface)instance;
                            this._PluginList.Plugins[idx].Description = this._PluginList.Plugins[idx].GameInterface.Description;
                            return this._PluginList.Plugins[idx].GameInterface;
                        }
                        else
                        {
                            if (_Log == null)
                            {
                                Console.WriteLine(string.Format("Couldn't find the RENRORIXGameInterface class in DLL {0}", filename));
                            }
                            else
                            {
                                _Log.Debug(string.Format("Couldn't find the RENRORIXGameInterface class in DLL {0}", filename));
                            }

                            // Falls through to the final return null after setting the failure
                            // marker.
                            idx = 0xFFFF;

                        }
                    }
                }
                catch (Exception e)
                {
                    if (_Log == null)
                    {
                        Console.WriteLine("Failed when attempting to load {0}", filename);
                        Console.WriteLine(e.Message);
                    }
                    else
                    {
                        _Log.Debug(string.Format("Failed when attempting to load {0}", filename), e);
                    }

                    idx = 0xFFFF;

                    return null; /* we failed to find an interface */
                }
            }
            else
            {
                idx = 0xFFFF;

                return null;
            }

            return null;
        }

        public List<string> GetPluginRequiredPermissions()
        {
            // Null when there are no plugins; otherwise the permissions of all entries with an
            // interface, without duplicates and in first-seen order, which is an empty list when
            // none ask for any.
            List<string> required = null;

            if (Plugins != null && Plugins.Any())
            {
                required = new List<string>();

                foreach (PluginInfo plugin in Plugins)
                {
                    if (plugin.GameInterface?.RequiredPermissions != null)
                    {
                        foreach (string permission in plugin.GameInterface.RequiredPermissions)
                        {
                            if (!required.Contains(permission))
                            {
                                required.Add(permission);
                            }
                        }
                    }
                }
            }

            return required;
        }
    }
}
