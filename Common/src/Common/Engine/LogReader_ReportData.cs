/*
 * Reads one day's log file from a fixed folder into a list of lines. GetNewFileDate builds the
 * file name by appending the date as digits to a base name, looks in the folder for files with
 * that name and any extension, and picks one by index. DoesFileExist and LoadFile both resolve the
 * path through it. LoadFile replaces Entries with the file's lines and logs failures instead of
 * throwing them.
 */
using System.IO;
using log4net;
using RENRORIX.Contracts;
using System.Collections.Generic;
using System;

namespace Common.Engine
{
    public class LogReader_ReportData : IDisposable
    {
        private FileStream _LogFileStream;
        private LogStreamReader _LogStreamReader;
        private ILog _Log;

        public List<string> Entries { get; private set; }

        private string _FolderLocation = "";
        public LogReader_ReportData(string folderLocation, ILog logger)
        {
            _Log = logger;
            _FolderLocation = folderLocation;

            Entries = new List<string>();
        }

        /// <summary>
        /// Month and day are padded to two digits, so month 1 and day 3 become "01" and "03" after
        /// the four-digit year. The index picks among the matches in the order Directory.GetFiles
        /// returns them, with no sorting here. A negative index, or one at or past the match count,
        /// returns the combined name itself, with no folder and no extension. count always reports
        /// how many files matched.
        /// </summary>
        public string GetNewFileDate(string filename, DateTime date, int overFlowIndex, out int count)
        {
            string newFileName = filename;
            string logDateString = string.Format("{0}{1}{2}", date.Year, date.Month.ToString("00"), date.Day.ToString("00"));
            if (!string.IsNullOrEmpty(logDateString))
            {
                newFileName = string.Format("{0}{1}", filename, logDateString);
            }

            string[] fileNames = Directory.GetFiles(_FolderLocation, newFileName + ".*");

            count = fileNames.Length;

            if (overFlowIndex >= 0 && count > overFlowIndex && count > 0)
            {
                newFileName = fileNames[overFlowIndex];
            }

            return newFileName;
        }

        public bool DoesFileExist(string filename, DateTime dateTime, int overFlow, out int count)
        {
            return File.Exists(GetNewFileDate(filename, dateTime, overFlow, out count));
        }

        /// <summary>
        /// Entries is cleared first, so a missing file leaves it empty. The whole file is read into
        /// one string before any line is added, so a failed read also leaves it empty.
        /// </summary>
        public void LoadFile(string fileName, DateTime fileDate, int overFlowIndex)
        {
            Entries.Clear();

            string newFileName;
            int fileCount = 0;
            newFileName = GetNewFileDate(fileName, fileDate, overFlowIndex, out fileCount);

            string text = string.Empty;

            FileStream fileStream = null;
            StreamReader logStreamReader = null;
            try
            {
                if (!File.Exists(newFileName))
                {
                    return;
                }
                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing.
                fileStream = new FileStream(newFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                logStreamReader = new StreamReader(fileStream);
                string logText = string.Format("{0}", logStreamReader.ReadToEnd());
                logStreamReader.Close();
                fileStream.Close();

                StringReader logReader = new StringReader(logText);

                string lineText = string.Empty;

                // StringReader.ReadLine splits on \n, \r or \r\n, and a trailing newline does not
                // add an empty entry.
                while ((lineText = logReader.ReadLine()) != null)
                {
                    Entries.Add(lineText);
                }
                return;
            }
            catch (Exception ex)
            {
                // When no logger was supplied, the error goes to the console instead.
                if (_Log != null)
                {
                    _Log.Error(string.Format("Proof Of Play logger could not load the log file at: {0}", newFileName), ex);
                }
                else
                {
                    System.Console.WriteLine("ERROR: Cannot load the log file (Debug logger) at {0}.  Exception is: {1}", newFileName, ex);
                }
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                if (logStreamReader != null)
                {
                    logStreamReader.Close();
                }
            }
        }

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
