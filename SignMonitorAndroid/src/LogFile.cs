/*
 * Holds a file name and a numeric extension index; the filename constructor takes the index from a
 * numeric extension such as ".3", which gives 3.
 */
using System;
using System.IO;

namespace SignMonitor
{
    public class LogFile : RENRORIX.Contracts.ILogFile
    {
        private int _extensionIndex = 0;
        private string _fileName = string.Empty;

        public LogFile()
        {
        }

        public LogFile(string filename)
        {
            _fileName = filename;
            FileInfo fi = new FileInfo(_fileName);
            // FileInfo.Length throws when the file is missing, so the file must exist; an empty
            // file or a non-numeric extension such as ".log" leaves the index at 0.
            if ((fi.Length > 0) && (!string.IsNullOrEmpty(fi.Extension)))
            {

                var tempString = fi.Extension.Replace(".", "");
                int tempInt = 0;
                if (int.TryParse(tempString, out tempInt))
                    _extensionIndex = tempInt;
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public int ExtensionIndex
        {
            get { return _extensionIndex; }
            set { _extensionIndex = value; }
        }
    }
}
