// Stand-in for Java.IO.FileOutputStream: writing bytes to a file given as a Java.IO.File.
namespace Java.IO
{
    public partial class FileOutputStream
    {
        public FileOutputStream(File file) : this(file.Path)
        {
        }

        public void Write(byte[] buffer)
        {
            _Stream.Write(buffer, 0, buffer.Length);
        }

        public void Flush()
        {
            _Stream.Flush();
        }

        public void Close()
        {
            _Stream.Dispose();
        }
    }
}
