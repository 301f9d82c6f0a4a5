// Stands in for Java.IO.File: a path in the file system.
using System.IO;

namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>
        /// Bytes free to this user on the volume holding the path; 0 when the path does not exist.
        /// </summary>
        public long UsableSpace
        {
            get
            {
                if (!Directory.Exists(Path) && !System.IO.File.Exists(Path))
                {
                    return 0;
                }
                return new DriveInfo(AbsolutePath).AvailableFreeSpace;
            }
        }
    }
}
