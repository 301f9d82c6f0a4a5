// Stands in for Java.IO.FileInputStream: a file opened for reading.
using System.IO;

namespace Java.IO
{
    public partial class FileInputStream
    {
        private readonly FileStream _Stream;

        public FileInputStream(string name)
        {
            _Stream = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public Java.Nio.Channels.FileChannel Channel => new Java.Nio.Channels.FileChannel(_Stream);
    }
}
