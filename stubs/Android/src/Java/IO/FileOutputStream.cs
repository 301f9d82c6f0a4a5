<<<<<<< HEAD
// Stands in for Java's java.io.FileOutputStream (Android): creates or empties a file for writing; its
// channel owns the open file.
=======
// Stands in for Java.IO.FileOutputStream: a file created (or emptied) for writing.
>>>>>>> main
using System.IO;

namespace Java.IO
{
    public partial class FileOutputStream
    {
<<<<<<< HEAD
        public FileOutputStream(string name)
        {
            Channel = new Java.Nio.Channels.FileChannel(new FileStream(name, FileMode.Create, FileAccess.Write, FileShare.None));
        }

        public Java.Nio.Channels.FileChannel Channel { get; private set; }
=======
        private readonly FileStream _Stream;

        public FileOutputStream(string name)
        {
            _Stream = new FileStream(name, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        public Java.Nio.Channels.FileChannel Channel => new Java.Nio.Channels.FileChannel(_Stream);
>>>>>>> main
    }
}
