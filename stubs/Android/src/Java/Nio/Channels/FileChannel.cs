// Stands in for Java's java.nio.channels.FileChannel (Android), over a .NET FileStream.
using System;
using System.IO;

namespace Java.Nio.Channels
{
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
                if (read <= 0)
                {
                    break;
                }
                _stream.Write(buffer, 0, read);
                total += read;
            }
            _stream.Flush();
            return total;
        }

        public void Close()
        {
            _stream.Dispose();
        }
    }
}
