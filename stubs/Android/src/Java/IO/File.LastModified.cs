// Stands in for Java.IO.File: the file's modification time.
using System;

namespace Java.IO
{
    public partial class File
    {
        /// <summary>
        /// Sets the file's modification time, given in milliseconds since 1970-01-01 UTC; false
        /// when the file does not exist or cannot be changed.
        /// </summary>
        public bool SetLastModified(long time)
        {
            if (!System.IO.File.Exists(Path))
            {
                return false;
            }
            try
            {
                System.IO.File.SetLastWriteTimeUtc(Path, DateTimeOffset.FromUnixTimeMilliseconds(time).UtcDateTime);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
