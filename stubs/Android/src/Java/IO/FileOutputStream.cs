// Stands in for Java.IO.FileOutputStream: a file created (or emptied) for writing.
using System.IO;

namespace Java.IO
{
    public partial class FileOutputStream
    {
        private readonly FileStream _Stream;

        public FileOutputStream(string name)
        {
            _Stream = new FileStream(name, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        public Java.Nio.Channels.FileChannel Channel => new Java.Nio.Channels.FileChannel(_Stream);
    }
}
