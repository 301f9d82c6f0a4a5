/*
 * Loads, rebuilds and saves a sign monitor's MonitorConfiguration as XML, and keeps the file's raw
 * text for callers that need it. LoadConfiguration deserializes the whole object with
 * XmlSerializer. ReadConfig instead walks the elements through the XmlReadHelper base, which calls
 * back into ReadMainElements and ReadMonConnPresets. Both loaders record the file path in a static
 * field that Save() and the default-file rebuild reuse, so a load must come first. When the file
 * is missing or reading throws, both fall back to writing a fresh default configuration to that
 * same path.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Common.Engine;
using ContentManager.Util;
using Common.MonitorShared;
using RENRORIX.Contracts.BaseClasses;
using CommonShared;

namespace SignMonitor
{
    public class SignMonitorConfig : XmlReadHelper, ISignMonitorConfig
    {
        /// <summary>
        /// Static, so every instance shares the path set by the most recent LoadConfiguration or
        /// ReadConfig call, and the static CreateDefaultConfigFile can reach it.
        /// </summary>
        static string _SignMonitorConfigFile = String.Empty;

        /// <summary>
        /// Root element name given to SerializerBuilder for both reading and writing, and returned
        /// by XmlName, so every path agrees on the same root.
        /// </summary>
        protected static string XmlMainName = "SignMonitor";

        private MonitorConfiguration _Configuration;

        /// <summary>
        /// Set after a successful load so ConfigurationXMLString rereads the file text once, on its
        /// next get.
        /// </summary>
        private bool _LoadXmlFromFile;

        private log4net.ILog _Log;

        private bool _IsDefaultConfiguration;

        public MonitorConfiguration Configuration
        {
            get { return _Configuration; }
            protected set { _Configuration = value; }
        }

        private string _ConfigurationXmlString = String.Empty;
        /// <summary>
        /// Lazy: the first get after a successful load reads the file's text and clears the flag.
        /// Later gets return that cached text, even if the file changes, until another load sets
        /// the flag again.
        /// </summary>
        public string ConfigurationXMLString
        {
            get 
            {
                if (_LoadXmlFromFile)
                {
                    LoadXMLString();
                    _LoadXmlFromFile = false;
                }
                return _ConfigurationXmlString; 
            }
            protected set { _ConfigurationXmlString = value; }
        }

        public bool IsDefaultConfiguration
        {
            get { return _IsDefaultConfiguration; }
            protected set { _IsDefaultConfiguration = value; }
        }

        public SignMonitorConfig()
        {
            _Configuration = new MonitorConfiguration();
        }

        public SignMonitorConfig(log4net.ILog _debugLogger)
        {
            _Log = _debugLogger;
            _Configuration = new MonitorConfiguration();
        }

        /// <summary>
        /// Replaces Configuration with the deserialized object. A null rootPath becomes empty, so
        /// Path.Combine("", "sign.xml") yields "sign.xml". Path.Combine runs before the try, so a
        /// bad fileName throws to the caller instead of falling back.
        /// </summary>
        public bool LoadConfiguration(string rootPath, string fileName)
        {
            bool returnResult = false;

            if (rootPath == null)
                rootPath = String.Empty;

            string path = Path.Combine(rootPath, fileName);
            _SignMonitorConfigFile = path;

            try
            {

                if (File.Exists(path))
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlSerializer ser = SerializerBuilder.GetSerializer(typeof(MonitorConfiguration), XmlMainName);
                        // The "as" cast leaves Configuration null if the deserialized object is
                        // not a MonitorConfiguration, hence the null check below.
                        Configuration = ser.Deserialize(fs) as MonitorConfiguration;
                    }

                    _LoadXmlFromFile = true;
                    returnResult = true;

             
                    // A file whose ServerAddress still equals the built-in default is reported as
                    // a default configuration, even though it was read from disk.
                    if (Configuration != null && Configuration.ServerAddress == MonitorConfiguration.DefaultServerAddress)
                    {
                        IsDefaultConfiguration = true;
                    }
                }
                else
                {
                    // When no file exists, a default is written to the path just recorded.
                    returnResult = ReCreateDefaultConfiguration();
                }
            }
            catch (Exception ex)
            {
                if(_Log != null)
                {
                    _Log.Error("Could not load Sign Monitor Configuration file", ex);
                }
                // Any read or deserialize error also ends in a rebuilt default file, which
                // overwrites whatever was at the path.
                returnResult = ReCreateDefaultConfiguration();
            }

                                    
            return returnResult;
        }

        /// <summary>
        /// Marks the configuration as default, writes a fresh one through CreateDefaultConfigFile,
        /// then loads the new file's text at once, so ConfigurationXMLString matches the file
        /// without waiting for the lazy flag.
        /// </summary>
        private bool ReCreateDefaultConfiguration()
        {
            bool returnResult = false;

            IsDefaultConfiguration = true;

            Configuration = CreateDefaultConfigFile();

            if (Configuration != null)
            {
                if (_Log != null)
                {
                    _Log.Info(String.Format("Created default Sign Monitor Config file at {0}", _SignMonitorConfigFile));
                    returnResult = true;
                }
            }

            LoadXMLString();

            return returnResult;
        }

        /// <summary>
        /// Falls back to an empty string if the file cannot be read, so ConfigurationXMLString
        /// returns "" rather than throwing.
        /// </summary>
        private void LoadXMLString()
        {
            try
            {
                ConfigurationXMLString = System.IO.File.ReadAllText(_SignMonitorConfigFile);
            }
            catch (Exception ex)
            {
                if (Logging.Logger != null)
                {
                    Logging.Logger.Error(ex);
                }

                ConfigurationXMLString = string.Empty;
            }
        }

        /// <summary>
        /// The static configuration file creator - No event for success - Exception if fails
        /// </summary>
        /// <returns></returns>
        public static MonitorConfiguration CreateDefaultConfigFile()
        {
            // Builds a separate instance whose Configuration is a new MonitorConfiguration, and
            // saves it to the shared static path from the last load.
            SignMonitorConfig config = null;

            try
            {
                config = new SignMonitorConfig();   // takes care of setting default config settings
                // Save(string) catches and logs its own errors and returns false, but this
                // instance has no _Log, so a failed write is not logged here.
                config.Save(_SignMonitorConfigFile);
            }
            catch (Exception ex)
            {
                if (Logging.Logger != null)
                {
                    Logging.Logger.Error(String.Format("Exception trying to Create Default Sign Monitor Config filename: {0}",
                                            _SignMonitorConfigFile), ex);
                }

                config = null;
            }

            return config.Configuration;
        }

        /// <summary>
        /// Save the configuration to the file
        /// </summary>
        public void Save()
        {
            // Writes to the path recorded by the last load. A load must run first, or the path is
            // still empty.
            Save(_SignMonitorConfigFile);
        }

        /// <summary>
        /// Save the configuration to the specified filename
        /// </summary>
        /// <param name="filename">the filename to save to</param>
        /// <returns></returns>
        public bool Save(string filename)
        {
            bool returnResult = false;

            try
            {
                XmlSerializer ser = SerializerBuilder.GetSerializer(typeof(MonitorConfiguration), XmlMainName);
                
                // Serializes the current _Configuration with the same root name the loaders
                // expect, so the saved file can be read back by either loader.
                XmlSerializerUtil.ToFile<MonitorConfiguration>(_Configuration, filename, ser, null, null);
				returnResult = true;
            }
            catch (Exception ex)
            {
                if(_Log != null)
                {
                    _Log.Error(String.Format("Exception trying to Save Sign Monitor Config File: {0}\nMessage: {1}", 
                                                filename, ex.Message));
                }
				returnResult = false;
			}

            return returnResult;
        }

        /// <summary>
        /// Root element name that the XmlReadHelper base uses when reading.
        /// </summary>
        protected override string XmlName
        {
            get { return XmlMainName; }
        }

        /// <summary>
        /// start reading the XML file using the extended xmlReader class
        /// </summary>
        /// <param name="rootPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool ReadConfig(string rootPath, string fileName)
        {
            // Unlike LoadConfiguration, this fills the existing _Configuration field by field.
            // Settings whose elements are absent from the file keep their earlier values.
            bool returnResult = false;

            if (rootPath == null)
                rootPath = String.Empty;

            string path = Path.Combine(rootPath, fileName);
            _SignMonitorConfigFile = path;

            try 
            {

                if (File.Exists(path))
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {                        
                        // Presets are only ever appended while reading, so the list is emptied
                        // first; otherwise a second read would duplicate every preset.
                        Configuration.ConnectionPresets.Clear();
                        // read the root node
                        // read into the subset of the items operating on this Node/Element
                        XmlTextReader txtReader = new XmlTextReader(fs);
                        // With no resolver, the reader does not fetch external DTDs or entities
                        // that the file refers to.
                        txtReader.XmlResolver = null;

                        base.InternalReadConfig(txtReader);
                        txtReader.Close();
                    }

                    _LoadXmlFromFile = true;
                    returnResult = true;

                    if (Configuration != null && Configuration.ServerAddress == MonitorConfiguration.DefaultServerAddress)
                    {
                        IsDefaultConfiguration = true;
                    }
                }
                else
                {
                    returnResult = ReCreateDefaultConfiguration();
                }
            }
            catch(Exception ex)
            {
                if (_Log != null)
                {
                    _Log.Error("Could not load Sign Monitor Configuration file", ex);
                }
                returnResult = ReCreateDefaultConfiguration();
            }

            return returnResult;
        }

        protected override void ReadMainElements(int depth, object optional)
        {
            // Dispatches on the element the reader is on. Each case reads that element's child
            // content into the matching field, and any other element is skipped so reading can
            // continue past it.
            String name = _XmlReader.Name;

            switch (name)
            {
                //<MonitoringEnabled>false</MonitoringEnabled>
                case "MonitoringEnabled":
                    {
                        _Configuration.MonitoringEnabled = ReadChildBool();
                        break;
                    }

                //<ServerAddress>monitor01.defaultserver.example</ServerAddress>
                case "ServerAddress":
                    {
                        _Configuration.ServerAddress = ReadChildString();
                        break;
                    }

                //<ServerPort>51645</ServerPort>
                case "ServerPort":
                    {
                        _Configuration.ServerPort = ReadChildString();
                        break;
                    }

                //<ClientSourcePort>0</ClientSourcePort>
                case "ClientSourcePort":
                    {
                        _Configuration.ClientSourcePort = ReadChildString();
                        break;
                    }

                //<LastLogUploadTime>19970101000000</LastLogUploadTime>
                case "LastLogUploadTime":
                    {
                        // Timestamps are passed through as text, for example "19970101000000", and
                        // are parsed by MonitorConfiguration's own setter.
                        _Configuration.SetLLogUploadTime(ReadChildString());
                        break;
                    }

                //<LastStatusUploadTime>19970101000000</LastStatusUploadTime>
                case "LastStatusUploadTime":
                    {
                        _Configuration.SetLastStatusTime(ReadChildString());
                        break;
                    }

                // Each MonitorConnectionPresets element yields one new preset. Its children are
                // read one level deeper through ReadMonConnPresets and then appended, so three
                // such elements give three presets in file order.
                case "MonitorConnectionPresets":
                    {
                        MonitorConnectionPreset preset = new MonitorConnectionPreset();
                        ReadChildElements((depth + 1), new ProcessXmlReadFunc(ReadMonConnPresets),
                                            preset);
                        Configuration.ConnectionPresets.Add(preset);
                        break;
                    }

                default:
                    {
                        _XmlReader.Skip();
                        break;
                    }
            }
        }

        /// <summary>
        /// Callback for the children of one preset element. The preset arrives through the optional
        /// argument, and anything else is ignored.
        /// </summary>
        private void ReadMonConnPresets(int depth, object optionalobject)
        {
            MonitorConnectionPreset preset = optionalobject as MonitorConnectionPreset;

            if (preset == null)
                return;

            String name = _XmlReader.Name;

            switch (name)
            {
                case "FriendlyName":
                    {
                        preset.FriendlyName = ReadChildString();
                        break;
                    }

                case "ServerAddress":
                    {
                        preset.ServerAddress = ReadChildString();
                        break;
                    }

                case "ServerPort":
                    {
                        preset.ServerPort = ReadChildString();
                        break;
                    }

                default:
                    {
                        _XmlReader.Skip();
                        break;
                    }
            }
        } 

        /// <summary>
        /// Writes the configuration to a caller's stream as UTF-8, indented by four spaces. Closing
        /// the XmlTextWriter also closes the given stream, so the caller cannot write to it
        /// afterwards.
        /// </summary>
        public bool Save(System.IO.Stream fs)
        {
            try
            {
                XmlSerializer ser = SerializerBuilder.GetSerializer(typeof(MonitorConfiguration), XmlMainName);

                XmlTextWriter txtWriter = new XmlTextWriter(fs, Encoding.UTF8);
                txtWriter.Formatting = Formatting.Indented;
                txtWriter.Indentation = 4;

                ser.Serialize(txtWriter, _Configuration);

                txtWriter.Flush();
                txtWriter.Close();
                return true;
            }
            catch (Exception ex)
            {
                // With no logger, the error message goes to the console; either way the method
                // returns false rather than throwing.
                if (_Log == null)
                {
                    System.Console.WriteLine(String.Format("exception thrown in Save SignMonitorConfig:\n Exception{0}", ex.Message));
                }
                else
                {
                    _Log.Error(String.Format("exception thrown in Save SignMonitorConfig:\n", 0), ex);
                }
                return false;
            }
        }
    }
}
