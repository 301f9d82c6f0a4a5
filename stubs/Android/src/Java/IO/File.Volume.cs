// Stands in for Java.IO.File: the size and free space of the volume holding the path.
using System.IO;

namespace Java.IO
{
    public partial class File
    {
        private bool OnDisk
        {
            get { return Directory.Exists(Path) || System.IO.File.Exists(Path); }
        }

        /// <summary>
        /// Bytes free on the volume holding the path; 0 when the path does not exist.
        /// </summary>
        public long FreeSpace
        {
            get { return OnDisk ? new DriveInfo(AbsolutePath).TotalFreeSpace : 0; }
        }

        /// <summary>
        /// Size in bytes of the volume holding the path; 0 when the path does not exist.
        /// </summary>
        public long TotalSpace
        {
            get { return OnDisk ? new DriveInfo(AbsolutePath).TotalSize : 0; }
        }
    }
}
