/*
 * Loads, creates and saves the AlvoNo settings: progressive support, min/max support and a stale
 * timeout. Load and ReadConfig both combine a root path and file name into one static path that
 * every instance shares. They then either read that file or write a default one there. Save with
 * no argument and CreateDefaultConfigFile reuse that path, so one of the loaders must run first.
 * Errors are logged and come back as null or false.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using RENRORIX.Contracts.BaseClasses;
using CommonShared;

namespace AlvoNo
{
    [XmlRootAttribute("AlvoNoConfig")]
    public class AlvoNoConfig : XmlReadHelper
	{
		#region Serialization Data

		///Support for Progressives
		[XmlElement("ProgressiveEnabled")]
		public bool ProgressiveEnabled = false;

        [XmlElement("MinMaxEnabled")]
        public bool MinMaxEnabled = false;

        [XmlElement("StaleTimeout")]
        public UInt32 StaleTimeout = 10000;

        /// <summary>
        /// Returns the shared static path, so every instance reports the file most recently chosen
        /// by Load or ReadConfig.
        /// </summary>
        private string AlvoNoConfigPath { get { return _sAlvoNoConfigFile; } }

		#endregion

		#region Constructor

		public AlvoNoConfig(bool progressiveEnable, bool minMaxEnable)
		{
			ProgressiveEnabled = progressiveEnable;
            MinMaxEnabled = minMaxEnable;
		}

		public AlvoNoConfig()
		{

		}

		#endregion

		#region Class Methods

		/// <summary>
		/// Stays empty until Load or ReadConfig sets it.
		/// </summary>
		static string _sAlvoNoConfigFile = String.Empty;
		protected static string XmlMainName = "AlvoNoConfig";

		public static AlvoNoConfig Load(string rootPath, string filename)
        {
            try
            {
                // A null root is treated as empty, so Path.Combine yields just the file name,
                // resolved against the current directory.
                if (rootPath == null)
                    rootPath = String.Empty;

                _sAlvoNoConfigFile = Path.Combine(rootPath, filename);

				if (File.Exists(_sAlvoNoConfigFile))
				{
					AlvoNoConfig retVal = null;
					using (FileStream fs = new FileStream(_sAlvoNoConfigFile, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						retVal = (AlvoNoConfig)SerializerBuilder.GetSerializer(typeof(AlvoNoConfig), "AlvoNoConfig").Deserialize(fs);
					}

					return retVal;
				}
				else
				{
					return CreateDefaultConfigFile();
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Unable to load AlvoNo config file", ex);
			}


            // Reached only after a logged exception, so callers must handle null.
            return null;
        }

        public static AlvoNoConfig CreateDefaultConfigFile()
        {
			AlvoNoConfig retVal = null;

            try
            {
                retVal = new AlvoNoConfig(true, false);
                // A failed write is logged inside Save and does not stop the default object from
                // being returned. retVal becomes null only when something here throws.
                retVal.Save(retVal.AlvoNoConfigPath);
            }
            catch (Exception ex)
            {
				retVal = null;
                Logging.Logger.Error("Exception trying to Create Default AlvoNo", ex);
            }

			return retVal;
        }

        public void Save()
        {
            Save(_sAlvoNoConfigFile);
        }

        public bool Save(string filename)
        {
            bool retVal = false;

            try
            {
                // FileMode.Create makes a new file or truncates an existing one, so each save
                // rewrites the whole file.
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    
                    retVal = Save(fs);
                }
            }
            catch (Exception ex)
            {
				Logging.Logger.Error("Exception trying to Save AlvoNoConfig", ex);
            }

            return retVal;
        }

        public bool Save(Stream fs)
        {
            bool retVal = false;

            try
            {
                XmlSerializer s = new XmlSerializer(typeof(AlvoNoConfig));

                // The writer is flushed but never closed, so the passed stream stays open and
                // remains the caller's to dispose.
                XmlTextWriter xtw = new XmlTextWriter(fs, Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;
                xtw.Indentation = 4;

                s.Serialize(xtw, this);
                xtw.Flush();

				FileStream fileStream = fs as FileStream;
				if(fileStream != null)
				{
					// Flush(true) also asks the operating system to commit its buffers to disk.
					fileStream.Flush(true);
				}

                retVal = true;

            }
            catch (Exception ex)
            {
				Logging.Logger.Error("Exception trying to Save AlvoNoConfig", ex);
            }

            return retVal;
        }


        public static AlvoNoConfig ReadConfig(string rootPath, string filename)
        {
            try
            {
                if (rootPath == null)
                    rootPath = String.Empty;

                _sAlvoNoConfigFile = Path.Combine(rootPath, filename);

				if (File.Exists(_sAlvoNoConfigFile))
				{
					// Starts from field initializers, so elements missing from the file leave both
					// flags false and StaleTimeout at 10000.
					AlvoNoConfig inst = new AlvoNoConfig();
					using (FileStream fs = new FileStream(_sAlvoNoConfigFile, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						XmlTextReader xtr = new XmlTextReader(fs);
						// A null resolver keeps the reader from fetching external resources, such
						// as DTDs, that the file names.
						xtr.XmlResolver = null;
						inst.InternalReadConfig(xtr);
						xtr.Close();
					}

					return inst;
				}
				else
				{
					return CreateDefaultConfigFile();
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Unable to load AlvoNo config file", ex);
			}


            

            return null;
        }
        #endregion

        #region XmlReadHelper
        protected override string XmlName
        {
            get
            {
                return XmlMainName;
            }
        }

        protected override void ReadMainElements(int depth, object optional)
        {
            // Dispatches on the element the reader is positioned on; unknown elements are skipped
            // whole, so extra entries in the file are ignored.
            switch (_XmlReader.Name)
            {
                case "ProgressiveEnabled":
					ProgressiveEnabled = ReadChildBool();
                    break;
                case "MinMaxEnabled":
                    MinMaxEnabled = ReadChildBool();
                    break;
				case "StaleTimeout":
                    // The int is cast unchecked to UInt32, so a negative value wraps, e.g. -1
                    // becomes 4294967295.
                    StaleTimeout = (UInt32)ReadChildInt(100000);
                    break;
                default:
                    _XmlReader.Skip();
                    break;
            }
        }

        #endregion
    }
}
