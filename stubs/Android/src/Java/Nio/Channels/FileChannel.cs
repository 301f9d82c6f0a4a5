<<<<<<< HEAD
// Stands in for Java's java.nio.channels.FileChannel (Android), over a .NET FileStream.
using System;
=======
// Stands in for Java.Nio.Channels.FileChannel: a channel over an open file that can copy from another.
>>>>>>> main
using System.IO;

namespace Java.Nio.Channels
{
<<<<<<< HEAD
    public partial class FileChannel
    {
        private readonly FileStream _stream;

        public FileChannel(FileStream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Current size of the file in bytes.
        /// </summary>
        public long Size()
        {
            return _stream.Length;
        }

        /// <summary>
        /// Copies up to count bytes from the source channel's current position into this file,
        /// starting at position; returns the number of bytes copied, which is less than count when
        /// the source ends first.
        /// </summary>
        public long TransferFrom(FileChannel src, long position, long count)
        {
            _stream.Position = position;
            byte[] buffer = new byte[81920];
            long total = 0;
            while (total < count)
            {
                int read = src._stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count - total));
=======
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
>>>>>>> main
                if (read <= 0)
                {
                    break;
                }
<<<<<<< HEAD
                _stream.Write(buffer, 0, read);
                total += read;
            }
            _stream.Flush();
            return total;
        }

        public void Close()
        {
            _stream.Dispose();
=======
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
>>>>>>> main
        }
    }
}
