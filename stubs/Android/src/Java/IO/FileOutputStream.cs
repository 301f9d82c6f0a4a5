// Stands in for Java's java.io.FileOutputStream (Android): creates or empties a file for writing; its
// channel owns the open file.
using System.IO;

namespace Java.IO
{
    public partial class FileOutputStream
    {
        public FileOutputStream(string name)
        {
            Channel = new Java.Nio.Channels.FileChannel(new FileStream(name, FileMode.Create, FileAccess.Write, FileShare.None));
        }

        public Java.Nio.Channels.FileChannel Channel { get; private set; }
    }
}
