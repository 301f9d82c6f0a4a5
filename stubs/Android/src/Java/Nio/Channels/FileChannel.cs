// Stands in for Java.Nio.Channels.FileChannel: a channel over an open file that can copy from another.
using System.IO;

namespace Java.Nio.Channels
{
    public partial class FileChannel : Java.Lang.Object
    {
        private readonly FileStream _Stream;

        internal FileChannel(FileStream stream)
        {
            _Stream = stream;
        }

        public long Size()
        {
            return _Stream.Length;
        }

        /// <summary>
        /// Copies up to count bytes from the source's current position into this file at
        /// position, and returns how many bytes were copied.
        /// </summary>
        public long TransferFrom(FileChannel src, long position, long count)
        {
            byte[] buffer = new byte[81920];
            long transferred = 0;
            _Stream.Position = position;
            while (transferred < count)
            {
                int read = src._Stream.Read(buffer, 0, (int)System.Math.Min(buffer.Length, count - transferred));
                if (read <= 0)
                {
                    break;
                }
                _Stream.Write(buffer, 0, read);
                transferred += read;
            }
            _Stream.Flush();
            return transferred;
        }

        /// <summary>
        /// Closes the channel and the stream it came from.
        /// </summary>
        public void Close()
        {
            _Stream.Dispose();
        }
    }
}
