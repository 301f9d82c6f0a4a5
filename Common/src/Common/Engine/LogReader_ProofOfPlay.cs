/*
 * Loads one day's proof-of-play records into Entries as typed messages in file order.
 * GetNewFileDate resolves the file from a caller-given base name, the date and an index. LoadFile
 * reads the whole file into memory, wraps it so it parses as one document, and walks it with a
 * forward-only XmlTextReader. Play records become PlayLogItem objects tagged with a MessageTypes
 * value, and application start and end markers become bare BaseLogMessage objects. Each load
 * replaces the previous Entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Common.Engine
{
    /// <summary>
    /// Reads a day's proof-of-play file of bare PlayLogItem, PlayLogItemEnd and RENRORIX elements with
    /// no enclosing root.
    /// </summary>
    public class LogReader_ProofOfPlay
    {
        /// <summary>
        /// Common base so markers and play records share one list; MessageType carries a
        /// MessageTypes value as an int.
        /// </summary>
        public class BaseLogMessage
        {
            public DateTime When;
            /// <summary>
            /// XmlIgnore keeps MessageType out of XmlSerializer output; LoadFile sets it by hand
            /// from the element name.
            /// </summary>
            [XmlIgnoreAttribute]
            public int MessageType;
        }
        public class LogMessage : BaseLogMessage
        {
            public long TransactionId;
            public Guid TransactionGuid;
        }
        /// <summary>
        /// The root name matches the element LoadFile looks for, though LoadFile fills the fields
        /// by hand rather than through XmlSerializer.
        /// </summary>
        [XmlRootAttribute("PlayLogItem")]
        public class PlayLogItem : LogMessage
        {
            public Guid ContentId;
            public string ContentName;
            public Guid TemplateId;
            public Guid RegionId;
            public string Action;
            public string SignStatus;
        }
        /// <summary>
        /// LoadFile never creates this type: end records are parsed into PlayLogItem with
        /// MessageType set to PLAYLOGENDITEM.
        /// </summary>
        [XmlRootAttribute("PlayLogItemEnd")]
        public class PlayLogItemEnd : LogMessage
        {
        }



        /// <summary>
        /// Holds PlayLogItem and BaseLogMessage objects; test MessageType, not the runtime type, to
        /// tell end records from start records.
        /// </summary>
        public List<BaseLogMessage> Entries;
        private string _FolderLocation = "";
        private log4net.ILog _Log;
        public LogReader_ProofOfPlay(string _folderLocation, log4net.ILog debugLog)
        {
            _Log = debugLog;
            _FolderLocation = _folderLocation;
            Entries = new List<BaseLogMessage>();
        }


        /// <summary>
        /// Looks for files named filename plus a yyyyMMdd date with any extension. It returns the
        /// overFlowIndex-th path in the order Directory.GetFiles lists them, without sorting, and
        /// count is the number of matches. A negative index, or one at or beyond count, returns the
        /// bare dated name without the folder.
        /// </summary>
        public string GetNewFileDate(string filename, DateTime date, int overFlowIndex, out int count)
        {
            string tempFinalFileLocation = filename;
            string fileDate = string.Format("{0}{1}{2}", date.Year, date.Month.ToString("00"), date.Day.ToString("00"));
            if (!string.IsNullOrEmpty(fileDate))
            {
                tempFinalFileLocation = string.Format("{0}{1}", filename, fileDate);
            }
            var files = Directory.GetFiles(_FolderLocation, tempFinalFileLocation + ".*");
            count = files.Length;
            if (overFlowIndex >= 0 && count > overFlowIndex)
            {
                if (count > 0)
                {
                    tempFinalFileLocation = files[overFlowIndex];
                }
            }
            return tempFinalFileLocation;
        }
        public bool DoesFileExist(string filename, DateTime dateTime, int overFlow, out int count)
        {
            return File.Exists(GetNewFileDate(filename, dateTime, overFlow, out count));
        }
        /// <summary>
        /// Clears Entries first, so a missing file leaves it empty and a failed parse leaves only
        /// what was read before the failure. Errors are logged, or written to the console when no
        /// logger was given, and are never thrown.
        /// </summary>
        public void LoadFile(string fileName, DateTime fileDate, int overFlowIndex)
        {
            Entries.Clear();
            string filename;
            int count = 0;

            filename = GetNewFileDate(fileName, fileDate, overFlowIndex, out count);
            FileStream fileStream = null;
            StreamReader streamReader = null;
            try
            {
                if (!File.Exists(filename))
                    return;
                fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                streamReader = new StreamReader(fileStream);
                // The whole file is read at once, and the wrapper supplies the single root element
                // XML needs; both handles are closed right away, before parsing starts.
                string lines = string.Format("<root>{0}</root>", streamReader.ReadToEnd());
                streamReader.Close();
                fileStream.Close();

                var stringreader = new StringReader(lines);
                System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(stringreader);
                // With namespaces off, an element name containing a colon is read as-is instead of
                // failing for a missing namespace declaration.
                xmlReader.Namespaces = false;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "PlayLogItem" || xmlReader.Name == "PlayLogItemEnd")
                        {
                            // Start and end records share one PlayLogItem shape; only MessageType
                            // and the closing name looked for differ.
                            PlayLogItem playLogItem = new PlayLogItem();
                            string playLogType = "";
                            if (xmlReader.Name == "PlayLogItem")
                            {
                                playLogItem.MessageType = (int)MessageTypes.PLAYLOGITEM;
                                playLogType = "PlayLogItem";
                            }
                            else
                            {
                                playLogItem.MessageType = (int)MessageTypes.PLAYLOGENDITEM;
                                playLogType = "PlayLogItemEnd";
                            }
                            // Reads the record's children until a node carrying the record's own
                            // name, its end tag, is reached; text and whitespace nodes have other
                            // names and fall through the switch.
                            while (xmlReader.Read())
                            {
                                if (xmlReader.Name == playLogType)
                                    break;

                                switch (xmlReader.Name)
                                {
                                    #region switch cases
                                    case "TransactionId":
                                        // On a parse failure each TryParse leaves its field at the
                                        // default (0, Guid.Empty, DateTime.MinValue), so a bad
                                        // value never stops the load.
                                        long.TryParse(xmlReader.ReadString(), out playLogItem.TransactionId);
                                        break;
                                    case "TransactionGuid":
                                        Guid.TryParse(xmlReader.ReadString(), out playLogItem.TransactionGuid);
                                        break;
                                    case "ContentId":
                                        Guid.TryParse(xmlReader.ReadString(), out playLogItem.ContentId);
                                        break;
                                    case "ContentName":
                                        playLogItem.ContentName = xmlReader.ReadString();
                                        break;
                                    case "When":
                                        DateTime.TryParse(xmlReader.ReadString(), out playLogItem.When);
                                        break;
                                    case "TemplateId":
                                        Guid.TryParse(xmlReader.ReadString(), out playLogItem.TemplateId);
                                        break;
                                    case "RegionId":
                                        Guid.TryParse(xmlReader.ReadString(), out playLogItem.RegionId);
                                        break;
                                    case "Action":
                                        playLogItem.Action = xmlReader.ReadString();
                                        break;
                                    case "SignStatus":
                                        playLogItem.SignStatus = xmlReader.ReadString();
                                        break;
                                        #endregion
                                }
                            }
                            Entries.Add(playLogItem);
                            // Skips the marker check below for play records.
                            continue;
                        }
                    }
                    // RENRORIX markers are matched by attribute position, not name: first is the event
                    // text, second the time.
                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "RENRORIX" && xmlReader.HasAttributes)
                    {
                        BaseLogMessage endOfLine = new BaseLogMessage();
                        // Any other first-attribute text leaves MessageType at the int default 0,
                        // which equals EVENT_APPSTART rather than UNKNOWN.
                        if (xmlReader.GetAttribute(0) == "Started")
                        {
                            endOfLine.MessageType = (int)MessageTypes.EVENT_APPSTART;
                        }
                        else if (xmlReader.GetAttribute(0) == "End Of Line")
                        {
                            endOfLine.MessageType = (int)MessageTypes.EVENT_APPEND;
                        }
                        if (xmlReader.AttributeCount > 1)
                        {
                            // When stays DateTime.MinValue if the second attribute is missing or
                            // does not parse.
                            DateTime.TryParse(xmlReader.GetAttribute(1), out endOfLine.When);
                        }
                        Entries.Add(endOfLine);
                    }
                }
            }
            catch (Exception ex)
            {
                if (this._Log != null)
                {
                    _Log.Error(string.Format("Proof Of Play logger could not load the log file at: {0}", filename), ex);
                }
                else
                {
                    Console.WriteLine("ERROR: Cannot load the log file (Debug logger) at {0}.  Exception is: {1}", filename, ex);
                }
            }
            finally
            {
                // On success both handles were already closed after ReadToEnd; closing them again
                // here covers an exception during the read.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }
        }

        /// <summary>
        /// UNKNOWN is -1 and the rest count up from 0, so EVENT_APPSTART is 0, EVENT_APPEND 1,
        /// PLAYLOGITEM 2 and PLAYLOGENDITEM 3; the values are stored as int in MessageType.
        /// </summary>
        public enum MessageTypes
        {
            UNKNOWN = -1,
            EVENT_APPSTART,
            EVENT_APPEND,
            PLAYLOGITEM,
            PLAYLOGENDITEM
        }
    }
}
