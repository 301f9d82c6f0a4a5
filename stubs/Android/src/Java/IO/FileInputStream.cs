// Stands in for Java's java.io.FileInputStream (Android): opens a file for reading; its channel owns
// the open file.
using System.IO;

namespace Java.IO
{
    public partial class FileInputStream
    {
        public FileInputStream(string name)
        {
            Channel = new Java.Nio.Channels.FileChannel(new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        public Java.Nio.Channels.FileChannel Channel { get; private set; }
    }
}
