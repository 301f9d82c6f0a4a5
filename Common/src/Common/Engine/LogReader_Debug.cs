/*
 * Scans a day's log4j XML event log in two passes: a cheap pass that records each event's byte
 * offset and level, and a lazy pass that parses one entry's full XML on demand. GetNewFileDate
 * resolves a dated, numbered file, and OpenFile opens it into the shared _LogFileStream and
 * _LogStreamReader. Whether a file is open is tracked by _LengthOfStream being non-zero.
 * LoadSegment is called repeatedly, one event per call, until it returns true, and only then are
 * the per-level counters filled. LoadEntry later seeks back to an entry's StreamPosition through
 * the same stream fields and fills its remaining fields, while UnloadEntry and UnloadLog release
 * that data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;

namespace Common.Engine
{
    public class LogReader_Debug : IDisposable
    {
        /// <summary>
        /// Base name of every file this reader looks for; a yyyyMMdd date is appended, and rotated
        /// copies carry an integer extension.
        /// </summary>
        private const string _FileName = "PlayerLog";

        private string _FolderLocation = "";
        /// <summary>
        /// Filled one event per LoadSegment call; each entry's ID is its index here when it was
        /// added, and it holds only its level and offset until LoadEntry parses the rest.
        /// </summary>
        public List<LogEntry> Entries = new List<LogEntry>();
        /// <summary>
        /// The level counters are recomputed from Entries only when LoadSegment reaches the end of
        /// the file, and zeroed when the file is missing; between those points they keep their
        /// previous values.
        /// </summary>
        public int ErrorCount = 0;
        public int WarningCount = 0;
        public int DebugCount = 0;
        public int FatalCount = 0;
        public int InfoCount = 0;
        private FileStream _LogFileStream = null;
        private LogStreamReader _LogStreamReader = null;
        /// <summary>
        /// Length captured when the file is opened. Non-zero doubles as the "file is open" flag
        /// checked by OpenFile, CloseFile, LoadInitialPart and GetLoadPercent, so an empty file
        /// counts as not open.
        /// </summary>
        private long _LengthOfStream = 0;
        private log4net.ILog _Log = null;
        /// <summary>
        /// Set by OpenFile(DateTime, int); the parameterless OpenFile, LoadSegment and
        /// LoadLogStringFromFile all read it, so it has to be set before any of them is called.
        /// </summary>
        private string _FinalFileLocation = "";

        public LogReader_Debug(string folderLocation, log4net.ILog logger)
        {
            _Log = logger;
            _FolderLocation = folderLocation;
        }
        /// <summary>
        /// Builds the dated base name, lists the matching files in the folder, sorts them by
        /// numeric extension so .2 comes before .10, and returns the overFlowIndex-th full path;
        /// count receives the number of matches. A negative index or one not below count returns
        /// the bare dated name without the folder: with three matches, indexes 0 to 2 pick a path
        /// and 3 returns just the name.
        /// </summary>
        public string GetNewFileDate(DateTime date, int overFlowIndex, out int count)
        {
            string tempFinalFileLocation = _FileName;
            // Month and day are zero-padded, so month 3 and day 5 give "03" and "05" after the
            // year; the result is never empty, so the date is always appended below.
            string fileDate = string.Format("{0}{1}{2}", date.Year, date.Month.ToString("00"), date.Day.ToString("00"));
            if (!string.IsNullOrEmpty(fileDate))
            {
                tempFinalFileLocation = string.Format("{0}{1}", _FileName, fileDate);
            }
            var files = Directory.GetFiles(_FolderLocation, tempFinalFileLocation + ".*");
            count = files.Length;
            if (overFlowIndex >= 0 && count > overFlowIndex)
            {
                if (count > 0)
                {
                    // An extension that does not parse as an integer makes Convert.ToInt32 throw,
                    // and nothing here catches it.
                    tempFinalFileLocation = files.ToList().OrderBy((a) => { return Convert.ToInt32(Path.GetExtension(a).TrimStart(new char[] { '.' })); }).ToArray()[overFlowIndex];
                }
            }
            return tempFinalFileLocation;
        }
        public bool DoesFileExist(DateTime dateTime, int overFlow, out int count)
        {
            // count comes from the directory listing even when the index is out of range, so a
            // caller can learn how many rotated files exist for the day.
            return File.Exists(GetNewFileDate(dateTime, overFlow, out count));
        }
        /// <summary>
        /// Resolves, without opening anything or setting _FinalFileLocation, the matching file with
        /// the highest numeric extension. count is the number of matches minus one: three files
        /// give count 2 and the path with the largest extension; one file gives 0 and the bare base
        /// name; none gives -1.
        /// </summary>
        public string OpenFile(DateTime date, out int count)
        {
            string tempFinalFileLocation = _FileName;
            string fileDate = string.Format("{0}{1}{2}", date.Year, date.Month.ToString("00"), date.Day.ToString("00"));
            if (!string.IsNullOrEmpty(fileDate))
            {
                tempFinalFileLocation = string.Format("{0}{1}", _FileName, fileDate);
            }
            var files = Directory.GetFiles(_FolderLocation, tempFinalFileLocation + ".*");
            count = files.Length - 1;
            if (count > 0)
            {
                tempFinalFileLocation = files.ToList().OrderBy((a) => { return Convert.ToInt32(Path.GetExtension(a).TrimStart(new char[] { '.' })); }).ToArray()[count];
            }
            return tempFinalFileLocation;
        }
        public bool OpenFile(System.DateTime dateOfFile, int overFlowIndex)
        {
            int count = 0;
            // The path is stored first because the parameterless OpenFile reads only
            // _FinalFileLocation; the match count is discarded.
            _FinalFileLocation = GetNewFileDate(dateOfFile, overFlowIndex, out count);
            return OpenFile();
        }
        /// <summary>
        /// Opens _FinalFileLocation only when _LengthOfStream is 0. Otherwise it returns false and
        /// leaves the current stream and its position untouched. It returns true only for an
        /// existing, non-empty file.
        /// </summary>
        public bool OpenFile()
        {
            bool ret = false;
            if (_LengthOfStream == 0)
            {
                try
                {
                    if (File.Exists(_FinalFileLocation))
                    {
                        // FileShare.ReadWrite lets the file be opened while another process still
                        // has it open for writing.
                        _LogFileStream = new FileStream(_FinalFileLocation, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        _LogStreamReader = new LogStreamReader(_LogFileStream);
                        _LogFileStream.Position = 0;
                        // Recording the length marks the stream as open; an empty file leaves it
                        // at 0.
                        _LengthOfStream = _LogFileStream.Length;
                        if (_LengthOfStream > 0)
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else
                    {
                        // A missing file zeroes the counters but leaves Entries as they are.
                        ErrorCount = 0;
                        InfoCount = 0;
                        WarningCount = 0;
                        DebugCount = 0;
                        FatalCount = 0;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and reported as false instead of thrown.
                    _Log.Error(string.Format("DEBUG: Cannot open the log file {0}", _FinalFileLocation), ex);
                    ret = false;
                    if (_LogFileStream != null)
                    {
                        _LogFileStream.Close();
                    }
                    if (_LogStreamReader != null)
                    {
                        _LogStreamReader.Close();
                    }
                }
            }

            return ret;
        }
        public void CloseFile()
        {
            // Closes only when _LengthOfStream marks the file as open, then resets it so the next
            // OpenFile opens the file again.
            if (_LengthOfStream > 0)
            {
                if (_LogFileStream != null)
                {
                    _LogFileStream.Close();
                }
                if (_LogStreamReader != null)
                {
                    _LogStreamReader.Close();
                }
                _LengthOfStream = 0;
            }
        }
        /// <summary>
        /// Drives the scan one event at a time. It returns false while LoadInitialPart has just
        /// consumed a line. It returns true once the reader runs out of lines or no stream is open,
        /// and at that point recounts the five levels over all Entries. A missing file returns true
        /// with zeroed counters. It therefore has to be called repeatedly until it returns true.
        /// </summary>
        public bool LoadSegment()
        {
            if (File.Exists(_FinalFileLocation))
            {
                if (LoadInitialPart())
                {
                    // Levels are compared case-sensitively against these upper-case strings; an
                    // entry with any other level stays in Entries but is counted nowhere.
                    ErrorCount = Entries.Where((entry) => { return entry.Level == "ERROR"; }).Count();
                    InfoCount = Entries.Where((entry) => { return entry.Level == "INFO"; }).Count();
                    WarningCount = Entries.Where((entry) => { return entry.Level == "WARN"; }).Count();
                    DebugCount = Entries.Where((entry) => { return entry.Level == "DEBUG"; }).Count();
                    FatalCount = Entries.Where((entry) => { return entry.Level == "FATAL"; }).Count();
                    return true;
                }
            }
            else
            {
                ErrorCount = 0;
                InfoCount = 0;
                WarningCount = 0;
                DebugCount = 0;
                FatalCount = 0;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads one line. If it opens an event, lines are appended until one holds the closing tag
        /// or an empty or null line ends it, and the level and starting offset are added as a new
        /// entry. Returns true only when ReadLine gave null or no seekable stream is open. A line
        /// that does not start an event is consumed and returns false, so the next call moves on.
        /// </summary>
        private bool LoadInitialPart()
        {
            string tempString = "";
            if (_LengthOfStream > 0 && _LogStreamReader != null && _LogFileStream != null && _LogFileStream.CanSeek)
            {
                int count = 0;
                try
                {
                    bool moveNext = false;
                    LogEntry le = null;
                    int recordStart = 0;
                    int recordEnd = 0;
                    // The expression reduces to _LogStreamReader.BytesRead, taken before this line
                    // is read; it becomes the entry's StreamPosition, which LoadLogStringFromFile
                    // later assigns to _LogFileStream.Position.
                    Int64 currentFilePosition = _LogFileStream.Position - (_LogFileStream.Position - _LogStreamReader.BytesRead);
                    int currentLineLength = _LogStreamReader.LineLength;
                    int currentBytesRead = _LogStreamReader.BytesRead;
                    tempString = _LogStreamReader.ReadLine();
                    // Events span several lines, so only a line holding the opening tag starts a
                    // record.
                    if (!string.IsNullOrEmpty(tempString) && tempString.Contains("<log4j:event"))
                    {
                        while (!moveNext)
                        {
                            if (!tempString.Contains("</log4j:event>"))
                            {
                                string theString = _LogStreamReader.ReadLine();
                                if (!string.IsNullOrEmpty(theString))
                                {
                                    tempString = string.Format("{0}{1}", tempString, theString);
                                }
                                else
                                {
                                    // An empty line or end of stream also ends the record, so a
                                    // truncated final event is still added with whatever was read.
                                    moveNext = true;
                                }
                            }
                            else
                            {
                                moveNext = true;
                            }
                        }
                        le = new LogEntry();
                        le.ID = Entries.Count;
                        le.StreamPosition = currentFilePosition;
                        // Adding 7 skips level= and the opening quote. For ...level="WARN"...,
                        // recordStart lands on W, the next quote is 4 characters further on, and
                        // Level becomes WARN.
                        recordStart = tempString.IndexOf("level=") + 7;
                        recordEnd = tempString.Substring(recordStart).IndexOf("\"");
                        le.Level = tempString.Substring(recordStart, recordEnd);
                        Entries.Add(le);
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error(string.Format("ERROR: Cannot load the log file (Debug logger) at {0}", _FinalFileLocation), ex);
                    // The exception propagates after logging, so it reaches LoadSegment's caller.
                    throw ex;
                }

            }
            else
            {
                return true;
            }
            // tempString is null only when ReadLine reached the end of the stream, which is what
            // makes LoadSegment return true.
            if (tempString == null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Parses an entry's full event on demand, reading its text back from the file when
        /// LogString is empty. On success IsLoaded is set and the raw XML in LogString is replaced
        /// by FILE_READ_VAR. Any exception is logged and leaves IsLoaded false. Entries that are
        /// already loaded are left alone.
        /// </summary>
        public void LoadEntry(LogEntry logentry)
        {
            try
            {
                bool checkBit = true;
                if (!logentry.IsLoaded)
                {
                    if (string.IsNullOrEmpty(logentry.LogString))
                    {
                        LoadLogStringFromFile(logentry);
                        if (string.IsNullOrEmpty(logentry.LogString))
                        {
                            // If the text could not be read back, the entry simply stays unloaded
                            // and no error is raised.
                            checkBit = false;
                        }
                    }
                    if (checkBit)
                    {
                        var _baseTimeStamp = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);

                        // Wrapping in <root> gives the reader a single root element, and turning
                        // namespaces off lets the log4j: prefixes be read as plain names without a
                        // namespace declaration.
                        XmlTextReader xmlReader = new XmlTextReader(new StringReader(string.Format("<root>{0}</root>", logentry.LogString)));
                        xmlReader.Namespaces = false;
                        if (xmlReader.ReadToFollowing("log4j:event"))
                        {
                            // timestamp is milliseconds since the Unix epoch; a value of 1500 adds
                            // one and a half seconds to it before conversion to local time.
                            double timestamp = Convert.ToDouble(xmlReader.GetAttribute("timestamp"));
                            logentry.TimeStamp = _baseTimeStamp.AddMilliseconds(timestamp).ToLocalTime();
                            logentry.Thread = xmlReader.GetAttribute("thread");
                            // Every following node is visited; only elements with these names set
                            // fields, and a field whose element is absent keeps its current value.
                            while (xmlReader.Read())
                            {
                                string attribName = xmlReader.Name;
                                switch (attribName)
                                {
                                    case "log4j:message":
                                        logentry.Message = xmlReader.ReadString();
                                        break;
                                    case "log4j:data":
                                        // Custom properties arrive as log4j:data elements told
                                        // apart by their name attribute; names other than these
                                        // four are ignored.
                                        attribName = xmlReader.GetAttribute("name");
                                        switch (attribName)
                                        {
                                            case "log4jmachinename":
                                                logentry.MachineName = xmlReader.GetAttribute("value");
                                                break;
                                            case "log4net:HostName":
                                                logentry.HostName = xmlReader.GetAttribute("value");
                                                break;
                                            case "log4net:UserName":
                                                logentry.UserName = xmlReader.GetAttribute("value");
                                                break;
                                            case "log4japp":
                                                logentry.App = xmlReader.GetAttribute("value");
                                                break;
                                        }
                                        break;
                                    case "log4j:throwable":
                                        logentry.Throwable = xmlReader.ReadString();
                                        break;
                                    case "log4j:locationInfo":
                                        logentry.Class = xmlReader.GetAttribute("class");
                                        logentry.Method = xmlReader.GetAttribute("method");
                                        logentry.File = xmlReader.GetAttribute("file");
                                        logentry.Line = xmlReader.GetAttribute("line");
                                        break;
                                }
                            }
                        }
                        logentry.IsLoaded = true;
                        // UnloadEntry resets this to empty, which makes the next LoadEntry read
                        // the text from the file again.
                        logentry.LogString = FILE_READ_VAR;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error(ex);
                logentry.IsLoaded = false;
            }
        }
        /// <summary>
        /// Uses the shared stream. OpenFile opens it only if nothing is open. The position is then
        /// moved to the entry's offset and lines are joined until the closing tag or the end of
        /// stream. CloseFile in finally always closes the stream. That is also the stream
        /// LoadSegment reads, so loading an entry before the scan finishes makes the next
        /// LoadInitialPart find no open stream and return true. On failure LogString stays empty.
        /// </summary>
        private void LoadLogStringFromFile(LogEntry logentry)
        {
            try
            {
                OpenFile();
                _LogFileStream.Position = logentry.StreamPosition;
                string tempString;
                string strBuilder = _LogStreamReader.ReadLine();
                while (!strBuilder.Contains("</log4j:event>"))
                {
                    tempString = _LogStreamReader.ReadLine();
                    if (tempString == null)
                    {
                        break;
                    }
                    strBuilder = string.Format("{0}{1}", strBuilder, tempString);
                }
                logentry.LogString = strBuilder;
            }
            catch (Exception ex)
            {
                _Log.Error(ex);
            }
            finally
            {
                CloseFile();
            }
        }
        /// <summary>
        /// Clears the parsed fields and the raw text but keeps Level, ID, StreamPosition and
        /// TimeStamp, so the entry can still be listed and reloaded later.
        /// </summary>
        public void UnloadEntry(LogEntry logentry)
        {
            if (logentry.IsLoaded)
            {
                logentry.IsLoaded = false;
                logentry.App = string.Empty;
                logentry.Class = string.Empty;
                logentry.File = string.Empty;
                logentry.HostName = string.Empty;
                logentry.Line = string.Empty;
                logentry.LogString = string.Empty;
                logentry.MachineName = string.Empty;
                logentry.Message = string.Empty;
                logentry.Method = string.Empty;
                logentry.Thread = string.Empty;
                logentry.Throwable = string.Empty;
                logentry.UserName = string.Empty;
            }
        }
        /// <summary>
        /// Entries are cleared, but the level counters keep their last values.
        /// </summary>
        public void UnloadLog()
        {
            CloseFile();
            Entries.Clear();
        }
        /// <summary>
        /// Returns a fraction from 0 to 1, not a percentage: position 2500 in a 10000-byte file
        /// gives 0.25. It returns 0 when no non-empty file is open.
        /// </summary>
        public float GetLoadPercent()
        {
            if (_LengthOfStream != 0 && _LogFileStream != null && _LogFileStream.CanSeek)
            {
                return ((float)_LogFileStream.Position) / ((float)(_LengthOfStream));
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// One scanned event: the scan sets only Level, ID and StreamPosition, and the other fields
        /// are filled by LoadEntry.
        /// </summary>
        public class LogEntry
        {
            public string Level = string.Empty;
            public string Thread = string.Empty;
            public DateTime TimeStamp;
            public string Message = string.Empty;
            public string MachineName = string.Empty;
            public string UserName = string.Empty;
            public string HostName = string.Empty;
            public string App = string.Empty;
            public string Throwable = string.Empty;
            public string Class = string.Empty;
            public string Method = string.Empty;
            public string File = string.Empty;
            public string Line = string.Empty;
            public string LogString = string.Empty;
            public bool IsLoaded = false;
            public int ID = -1;
            public long StreamPosition = 0;
            /// <summary>
            /// Copies every field, including IsLoaded and StreamPosition, so the target can be
            /// reloaded from the same offset.
            /// </summary>
            public void CopyTo(LogEntry entry)
            {
                entry.Thread = this.Thread;
                entry.TimeStamp = this.TimeStamp;
                entry.Level = this.Level;
                entry.Message = this.Message;
                entry.MachineName = this.MachineName;
                entry.UserName = this.UserName;
                entry.HostName = this.HostName;
                entry.App = this.App;
                entry.Throwable = this.Throwable;
                entry.Class = this.Class;
                entry.Method = this.Method;
                entry.File = this.File;
                entry.Line = this.Line;
                entry.LogString = this.LogString;
                entry.IsLoaded = this.IsLoaded;
                entry.ID = this.ID;
                entry.StreamPosition = this.StreamPosition;
            }
        }
        /// <summary>
        /// Placed in LogString once an entry has been parsed, in place of its raw XML.
        /// </summary>
        public const string FILE_READ_VAR = "DONE";
        /// <summary>
        /// Closes and drops both stream objects; Entries and _LengthOfStream are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (_LogFileStream != null)
            {
                _LogFileStream.Close();
                _LogFileStream = null;
            }
            if (_LogStreamReader != null)
            {
                _LogStreamReader.Close();
                _LogStreamReader = null;
            }
        }
    }
}
