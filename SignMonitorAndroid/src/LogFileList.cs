using System.Text;
using System;
using System.Xml;
using System.IO;
using CommonShared;
using System.Xml.Serialization;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;


namespace SignMonitor
{
    /// <summary>
    /// The serializer skips Files. The entries are written and read through SerializableList as
    /// repeated LogFile elements.
    /// </summary>
    [XmlRootAttribute]
    public class LogFileList
    {
        private IList<LogFile> _Files = new List<LogFile>();
        private ILog _Log = MiscUtilityFunctions.GetLogger("DebugLog");

        public LogFileList() { }

        [XmlIgnore]
        public IList<LogFile> Files
        {
            get { return _Files; }
            set { _Files = value; }
        }

        [XmlElement("LogFile")]
        public LogFile[] SerializableList
        {
            get { return _Files.ToArray(); }
            set
            {
                // A null array keeps the existing list rather than clearing it.
                if (value != null)
                    _Files = new List<LogFile>(value);
            }
        }

        /// <summary>
        /// Creates a LogFileList from an existing file; will create a default list in the case the file doesn't exist.
        /// </summary>
        /// <param name="logfileListPath"></param>
        /// <returns></returns>
        public static LogFileList LoadLogFileList(string logfileListPath)
        {
            LogFileList returnVal = null;
            try
            {
                // OpenOrCreate creates a missing file empty. That file then takes the zero-length
                // branch, where it is deleted and rewritten as a default list.
                using (FileStream fs = new FileStream(logfileListPath, FileMode.OpenOrCreate,
                                                      FileAccess.Read, FileShare.Read))
                {
                    if (fs.Length > 0)
                    {
                        XmlSerializer x = SerializerBuilder.GetSerializer(typeof(LogFileList), "LogFileList");
                        returnVal = x.Deserialize(fs) as LogFileList;
                    }
                    else {
                        File.Delete(logfileListPath);
                        returnVal = CreateDefaultLogFileList(logfileListPath);
                    }
                }

            }
            catch (Exception ex)
            {
                ILog logger = MiscUtilityFunctions.GetLogger("DebugLog");
                if (logger == null)
                    Console.WriteLine(String.Format("exception thrown in LoadLogFileList:\n list:{0}\nException{1}", logfileListPath, ex));
                else
                    logger.Error(String.Format("exception thrown in LoadLogFileList:\n list:{0}\n",
                    logfileListPath), ex);
                // Any failure, including unreadable XML, yields an empty list instead of an
                // exception.
                returnVal = CreateDefaultLogFileList(logfileListPath);
            }
            return returnVal;
        }

        /// <summary>
        /// Create an empty LogList which will be written to the default path during Saving.
        /// </summary>
        /// <param name="filename">Filename of file which should be created</param>
        /// <returns></returns>
        public static LogFileList CreateDefaultLogFileList(string filename)
        {
            LogFileList logfileList = new LogFileList();

            // A missing directory is created first. If writing the file fails, the error is logged
            // and the empty list is still returned.
            if (!string.IsNullOrEmpty(filename))
            {
                if (!File.Exists(filename))
                {
                    string directory = Path.GetDirectoryName(filename);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    try
                    {
                        using (var fs = File.Create(filename))
                        {

                            XmlSerializer x = SerializerBuilder.GetSerializer(typeof(LogFileList), "LogFileList");
                            x.Serialize(fs, logfileList);
                        }

                    }
                    catch (Exception e)
                    {
                        var debugLogger = MiscUtilityFunctions.GetLogger("DebugLog");
                        if (debugLogger != null)
                            debugLogger.Debug(String.Format("Could not create default logFileList. {0}",
                                e.Message));
                    }
                }
            }

            return logfileList;
        }

        /// <summary>
        /// Save the current FilesUploaded logFileList to the designated path. 
        /// </summary>
        /// <param name="logFilesUploaded">Full path to the target file</param>
        /// <returns>True if saved; false if fails to save.</returns>

        public bool SaveLogFileList(string logFilesUploaded)
        {
            bool rVal = false;
            try
            {
                //set up path to work with
                string parentPath = Path.GetDirectoryName(logFilesUploaded);
                string workingFileName = "workingCopyLogFilesUploaded.xml";
                string workingFilePath = Path.Combine(parentPath, workingFileName);
                string backupFileName = "backupLogFilesUploaded.xml";
                string backupFilePath = Path.Combine(parentPath, backupFileName);

                //write a working copy of the LogFilesUploaded xml file...
                using (MemoryStream stringWriter = new MemoryStream())
                {

                    XmlSerializer x = SerializerBuilder.GetSerializer(typeof(LogFileList), "LogFileList");
                    XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter, Encoding.UTF8) { Formatting = Formatting.Indented, Indentation = 4 };
                    x.Serialize(xmlWriter, this);

                    using (FileStream fs = new FileStream(workingFilePath, FileMode.Create, FileAccess.Write))
                    {
                        stringWriter.WriteTo(fs);
                        stringWriter.Flush();
                        // Flush(true) forces the bytes to storage before the next file is written.
                        fs.Flush(true);
                        fs.Close();
                    }

                    stringWriter.Position = 0; //reset
                    //create a backup version for corruption unforeseen 
                    using (FileStream fs = new FileStream(backupFilePath, FileMode.Create, FileAccess.Write))
                    {
                        stringWriter.WriteTo(fs);
                        stringWriter.Flush();
                        fs.Flush(true);
                        fs.Close();
                    }
                    stringWriter.Flush();
                    stringWriter.Close();
                }

                bool validFile = false;
                //test that the working copy is good and if it is, copy it to be the main copy
                if (File.Exists(workingFilePath))
                {
                    using (FileStream fs = File.Open(workingFilePath, FileMode.Open, FileAccess.Read))
                    {
                        // Validity is judged only by a non-zero length. The content is not parsed.
                        if (fs.Length > 0)
                            validFile = true; //temporarily a list is either created out of nothing or over a previous version. valid until possibly proven otherwise.
                        else
                            validFile = false;

                        fs.Flush(true);
                        fs.Close();
                    }
                }

                if (!validFile)
                {
                    // Returns false without touching the target.
                    return rVal; //we're done; no good copy to copy...
                }
                else
                { //if it is good, lets replace the current one with it...
                    if (!(File.Exists(logFilesUploaded)))
                    {
                        File.Create(logFilesUploaded).Dispose();
                        File.Copy(workingFilePath, logFilesUploaded, true);
                        rVal = true;
                    }
                    else
                    {
                        try
                        {
                            File.Copy(workingFilePath, logFilesUploaded, true);
                            rVal = true;
                        }
                        catch (Exception ex)
                        {
                            _Log?.Error($"Failed to copy the working copy of FilesUploadedRecord) to (original)", ex);
                            rVal = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log?.Error($"Unable to save LogFilesUploadedRecord: {logFilesUploaded}", ex);
                rVal = false;
            }
            return rVal;
        }

    }

}
