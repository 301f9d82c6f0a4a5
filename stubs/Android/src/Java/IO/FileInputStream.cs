<<<<<<< HEAD
// Stands in for Java's java.io.FileInputStream (Android): opens a file for reading; its channel owns
// the open file.
=======
// Stands in for Java.IO.FileInputStream: a file opened for reading.
>>>>>>> main
using System.IO;

namespace Java.IO
{
    public partial class FileInputStream
    {
<<<<<<< HEAD
        public FileInputStream(string name)
        {
            Channel = new Java.Nio.Channels.FileChannel(new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        public Java.Nio.Channels.FileChannel Channel { get; private set; }
=======
        private readonly FileStream _Stream;

        public FileInputStream(string name)
        {
            _Stream = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public Java.Nio.Channels.FileChannel Channel => new Java.Nio.Channels.FileChannel(_Stream);
>>>>>>> main
    }
}
