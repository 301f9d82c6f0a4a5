// Part of the Android stand-in: a text file on this machine that feeds a device (location provider, beacon scanner).
// Each call returns the complete lines added since the last call; a file that got shorter is read again from the
// start. Empty lines and lines starting with '#' are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Android.Locations
{
    internal sealed class FeedFile
    {
        private readonly string _Variable;
        private readonly string _DefaultName;
        private string _Path;
        private long _Offset;

        /// <param name="variable">environment variable that names the file</param>
        /// <param name="defaultName">file name in the user's application data folder when the variable is unset</param>
        public FeedFile(string variable, string defaultName)
        {
            _Variable = variable;
            _DefaultName = defaultName;
        }

        public string Path
        {
            get
            {
                string path = System.Environment.GetEnvironmentVariable(_Variable);
                return string.IsNullOrEmpty(path)
                    ? System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), _DefaultName)
                    : path;
            }
        }

        public List<string> ReadNewLines()
        {
            var lines = new List<string>();
            string path = Path;
            if (path != _Path)
            {
                _Path = path;
                _Offset = 0;
            }

            byte[] data;
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    if (stream.Length < _Offset)
                    {
                        _Offset = 0;
                    }
                    stream.Seek(_Offset, SeekOrigin.Begin);
                    data = new byte[stream.Length - _Offset];
                    int read = 0;
                    while (read < data.Length)
                    {
                        int n = stream.Read(data, read, data.Length - read);
                        if (n <= 0)
                            break;
                        read += n;
                    }
                    Array.Resize(ref data, read);
                }
            }
            catch (IOException)
            {
                return lines;
            }
            catch (UnauthorizedAccessException)
            {
                return lines;
            }

            // only whole lines are taken; the rest is read again once its line is complete
            int end = Array.LastIndexOf(data, (byte)'\n');
            if (end < 0)
            {
                return lines;
            }
            _Offset += end + 1;
            foreach (string line in Encoding.UTF8.GetString(data, 0, end).Split('\n'))
            {
                string text = line.Trim();
                if (text.Length > 0 && !text.StartsWith("#", StringComparison.Ordinal))
                {
                    lines.Add(text);
                }
            }
            return lines;
        }
    }
}
