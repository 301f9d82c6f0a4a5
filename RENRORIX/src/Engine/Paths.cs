/*
 * Holds the paths settings read from an XML file and decides which system configuration directory
 * to use. Load uses XmlSerializer, while ReadConfig parses through XmlReadHelper or builds
 * defaults when the file is absent. Both run the same post-processing: drop duplicate alternatives
 * and any alternative equal to the preferred path, then pick CurrentConfigPath. The preferred path
 * is tried first, then each alternative in list order, creating directories as needed. If none can
 * be created, CurrentConfigPath falls back to the preferred path as resolved, without checking it.
 */
using CommonShared;
using ContractsAndroid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace RENRORIX.Engine
{
    [XmlRoot("Paths")]
    public class Paths : Contracts.BaseClasses.XmlReadHelper, IPaths
    {
        /// <summary>
        /// "Paths" serves both as the serializer root name in Save and as the element name for
        /// manual reading.
        /// </summary>
        protected override string XmlName
        {
            get { return XmlMainName; }
        }

        /// <summary>
        /// A relative path is combined with PathRoot. For example, PathRoot "/sdcard" with
        /// "renrorix/config" resolves to "/sdcard/renrorix/config". A rooted value, or an empty PathRoot, is
        /// returned unchanged.
        /// </summary>
        [XmlElement("SystemConfigPath")]
        public string PreferredSystemConfigPath
        {
            // Determine absolute root from absolute path or relative path built on top of a root directory
            get
            {
                if (Path.IsPathRooted(this._SystemConfigPath))
                {
                    // It was absolute to start with. Just return that
                    return this._SystemConfigPath;
                }
                else if (string.IsNullOrEmpty(this.PathRoot))
                {
                    // No path root and it wasn't absolute, so just return as is
                    return this._SystemConfigPath;
                }

                // It wasn't absolute, but there was a path root. Combine that to generate
                // the fully qualified path and return that
                return Path.Combine(this.PathRoot, this._SystemConfigPath);
            }
            // Null is stored as empty, so the getter never combines or returns null.
            set { this._SystemConfigPath = value ?? string.Empty; }  // Being set by data load
        }

        /// <summary>
        /// Never read from or written to XML. It is computed after loading by the post-processing
        /// in Load, ReadConfig and CreateDefaultPaths.
        /// </summary>
        [XmlIgnore]
        public string CurrentConfigPath
        {
            get { return this._CurrentConfigPath; }
        }

        /// <summary>
        /// Returns the live list, so callers adding to it change this instance directly.
        /// </summary>
        public List<string> AltConfigPaths {
            get { return _AltPathLocations; }
            set { _AltPathLocations = value; }
        }

        #region Static functions

        /// <summary>
        /// Determine the appropriate configuration value to use.  Passed in config file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetPreferredValidConfigPath(Paths path)
        {
            // Calling function should check if Paths file exists, and only call this if not alredy having a file
            string returnval = null;
            // A null argument skips everything and ends in the empty-string fallback.
            if (path != null)
            {
                // First see if we have a preferred value
                string prefpath = path.PreferredSystemConfigPath;
                if (!string.IsNullOrEmpty(prefpath))
                {
                    // The preferred path wins as soon as its directory exists or can be created,
                    // and the alternatives are not looked at.
                    if (TryCreateValidDirectory(prefpath))
                    {
                        returnval = prefpath;
                        // If first value is valid, then just return that and don't return the full list
                        Console.WriteLine(string.Format("Primary System Config path is found. Will load primary location: {0}", prefpath));
                    }
                }
                else if (prefpath == string.Empty)
                {
                    // An empty preferred path is taken as the final answer, so the alternatives
                    // are not tried in that case.
                    returnval = string.Empty;
                    Console.WriteLine("Primary System Config path is found. Will load primary location at the absolute root. Primary was empty");
                }

                // The prefpath either didn't exist or was not valid. Loop through the alternatives to see if any of them are the right path
                if (returnval == null)
                {
                    Console.WriteLine("Primary System Config path NOT found. Looking for alternatives...");
                    if (path.AltConfigPaths != null && path.AltConfigPaths.Any())
                    {
                        // The first alternative that exists or can be created wins. For example,
                        // with ["/data/a", "/data/b"] where only "/data/b" can be created,
                        // "/data/b" is returned.
                        foreach (string alt in path.AltConfigPaths)
                        {
                            if (TryCreateValidDirectory(alt))
                            {
                                returnval = alt;
                                Console.WriteLine(string.Format("Alternative System Config path found: {0}", alt));
                                break;
                            }
                            else
                            {
                                Console.WriteLine(string.Format("Alternative System Config path was NOT found: {0}", alt));
                            }
                        }
                    }
                }
            }

            if (returnval == null)
            {
                Console.WriteLine("No valid file paths were found on this system.");
                // The result is never null; callers then fall back to the preferred path.
                returnval = string.Empty;
            }

            return returnval;
        }

        /// <summary>
        /// Errors while creating the directory are ignored. Existence afterwards is the only test,
        /// so an existing directory counts as valid whatever its permissions.
        /// </summary>
        private static bool TryCreateValidDirectory(string path)
        {
            bool returnval = false;
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception)
            {
            }

            if (Directory.Exists(path))
            {
                returnval = true;
            }

            return returnval;
        }

        /// <summary>
        /// Returns null when the file is missing or deserialization fails; exceptions are written
        /// to the console.
        /// </summary>
        public static Paths Load(string filename)
        {
            // Read the contents of the Paths file
            Paths returnval = null;

            try
            {
                if (File.Exists(filename))
                {
                    using (FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
                    {
                        returnval = SerializerBuilder.GetSerializer(typeof(Paths), XmlMainName).Deserialize(fs) as Paths;
                    }
                }

                if (returnval != null)
                {
                    returnval.ClearOutDuplicates();
                    // If no directory could be chosen, the resolved preferred path is used even
                    // though it may not exist.
                    returnval._CurrentConfigPath = GetPreferredValidConfigPath(returnval);
                    if (string.IsNullOrEmpty(returnval.CurrentConfigPath))
                    {
                        returnval._CurrentConfigPath = returnval.PreferredSystemConfigPath;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return returnval;
        }

        /// <summary>
        /// When the file is missing, defaults are built for that same directory and filename, and
        /// CreateDefaultPaths also writes them to disk.
        /// </summary>
        public static Paths ReadConfig(string directory, string filename)
        {
            Paths returnval = null;

            string filepath = Path.Combine(directory, filename);
            try
            {
                if (File.Exists(filepath))
                {
                    using (FileStream stream = new FileStream(filepath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
                    {
                        // A null XmlResolver stops the reader from resolving external DTDs or
                        // entities.
                        XmlTextReader reader = new XmlTextReader(stream) { XmlResolver = null };

                        returnval = new Paths();
                        returnval.InternalReadConfig(reader);

                        reader.Close();
                        stream.Close();
                    }
                }
                else
                {
                    returnval = CreateDefaultPaths(directory, filename);
                }

                // Post process
                returnval.ClearOutDuplicates();
                returnval._CurrentConfigPath = GetPreferredValidConfigPath(returnval);
                if (string.IsNullOrEmpty(returnval.CurrentConfigPath))
                {
                    returnval._CurrentConfigPath = returnval.PreferredSystemConfigPath;
                }
            }
            catch (Exception ex)
            {
                // After an exception, whatever instance was built so far is returned, possibly
                // null or not post-processed.
                Console.WriteLine(ex.ToString());
            }

            return returnval;
        }

        #endregion

        #region XmlReadHelper functions

        /// <summary>
        /// Unknown elements are skipped, so extra XML content is ignored rather than failing the
        /// read.
        /// </summary>
        protected override void ReadMainElements(int depth, object ob)
        {
            switch (_XmlReader.Name)
            {
                case "SystemConfigPath":
                    this.PreferredSystemConfigPath = ReadChildString();
                    break;

                case "PathRoot":
                    this.PathRoot = ReadChildString();
                    break;

                case "AltConfigPaths":
                    ReadChildElements(2, ReadConfigPaths, null);
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        void ReadConfigPaths(int depth, object optionalobject)
        {
            string curnode = _XmlReader.Name;
            switch (curnode)
            {
                // Only care about string items
                case "string":
                    string value = ReadChildString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Empty entries are dropped, and values are appended to the existing list
                        // created by the field initializer.
                        this.AltConfigPaths.Add(value);
                    }
                    break;

                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        #endregion

        #region Save

        public bool Save(string filename)
        {
            bool return_val = false;

            try
            {
                // FileMode.Create truncates an existing file; any failure is logged and returns
                // false.
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    return_val = Save(fs);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return (return_val);
        }

        /// <summary>
        /// Writes UTF-8 XML indented by four spaces. Closing the XmlTextWriter also closes the
        /// stream passed in, so the caller's stream is unusable afterwards.
        /// </summary>
        public bool Save(Stream fs)
        {
            try
            {
                var formatxml = SerializerBuilder.GetSerializer(typeof(Paths), XmlName);
                var xmlWriter = new XmlTextWriter(fs, Encoding.UTF8)
                {
                    Formatting = Formatting.Indented,
                    Indentation = 4
                };

                formatxml.Serialize(xmlWriter, this);

                xmlWriter.Flush();
                xmlWriter.Close();

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return false;
        }

        #endregion

        #region Create Default Paths

        /// <summary>
        /// Creates a default Paths file. NEvers returns null
        /// </summary>
        /// <param name="defaultSystemLocation"></param>
        /// <param name="pathsFileName"></param>
        /// <returns></returns>
        public static Paths CreateDefaultPaths(string defaultSystemLocation, string pathsFileName)
        {
            // This is the fallback file
            Paths returnval = null;

            // Save parameters for internal use. We cannot recursively call this. Only internal calls go here once.
            _sPathsFolderLocation = defaultSystemLocation;
            // These statics record where the defaults were asked to live; they are read again
            // below to build the save location.
            _sPathsFileName = pathsFileName;

            try
            {
                // The location holding the Paths file becomes the preferred config path. With no
                // PathRoot and no alternatives, it resolves exactly as given.
                returnval = new Paths() { PreferredSystemConfigPath = defaultSystemLocation };
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Failed to create Paths file and directory for system config default values. {0}", ex.Message));
            }

            // Post-processing for default paths
            if (returnval != null)
            {
                returnval.ClearOutDuplicates();
                returnval._CurrentConfigPath = GetPreferredValidConfigPath(returnval);
                if (string.IsNullOrEmpty(returnval.CurrentConfigPath))
                {
                    returnval._CurrentConfigPath = returnval.PreferredSystemConfigPath;
                }
            }

            // Save it to the file system
            if (returnval != null)
            {
                // Save failures are only logged, and the instance is still returned.
                returnval.Save(Path.Combine(_sPathsFolderLocation, _sPathsFileName));
            }

            // If it's possible, always give a Paths file back. Should never fail
            return returnval;
        }

        #endregion

        #region Copy

        public IPaths GetCopy()
        {
            // The alternatives list is copied, so editing the copy's list does not change this
            // instance.
            return new Paths()
            {
                _AltPathLocations = new List<string>(this._AltPathLocations),
                _CurrentConfigPath = this.CurrentConfigPath,
                _SystemConfigPath = this._SystemConfigPath,
                PathRoot = this.PathRoot,
                PreferredSystemConfigPath = this.PreferredSystemConfigPath,
            };
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Distinct compares case-sensitively, but removing the preferred path ignores case. For
        /// example, ["/A", "/a", "/A"] becomes ["/A", "/a"], and with preferred "/a" both entries
        /// are removed. On an exception the failure is logged and the list may be left as it was.
        /// </summary>
        private void ClearOutDuplicates()
        {
            try
            {
                if (this._AltPathLocations != null && this._AltPathLocations.Count > 0)
                {
                    this._AltPathLocations = this._AltPathLocations.Distinct().ToList();
                    string preferredPath = this.PreferredSystemConfigPath;
                    this._AltPathLocations.RemoveAll(a => a.Equals(preferredPath, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to clear out duplicates in Paths.xml file.");
            }
        }

        #endregion

        #region Static Members

        /// <summary>
        /// Shared by every instance and set only by CreateDefaultPaths.
        /// </summary>
        private static string _sPathsFolderLocation, _sPathsFileName;

        #endregion

        #region Members

        protected static string XmlMainName = "Paths";

        private string _SystemConfigPath = string.Empty;
        /// <summary>
        /// Public field, so XmlSerializer reads and writes it as the "PathRoot" element alongside
        /// the manual reader.
        /// </summary>
        public string PathRoot = string.Empty;

        private string _CurrentConfigPath = string.Empty;
        private List<string> _AltPathLocations = new List<string>();

        #endregion
    }
}
