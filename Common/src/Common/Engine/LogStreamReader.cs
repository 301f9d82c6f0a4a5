using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Common.Engine
{
    /// <summary>
    /// Reads UTF-8 lines from a log file and counts the bytes it has handed out, so a line's byte
    /// offset can be kept and the file seeked back to it later. Reading starts where the stream is
    /// when the first line is asked for.
    /// </summary>
    public class LogStreamReader
    {
        private readonly Stream _Stream;
        private readonly byte[] _Buffer = new byte[4096];
        private int _BufferLength;
        private int _BufferPosition;

        /// <summary>
        /// Bytes handed out so far, line ends included: the offset of the next line from where
        /// reading started.
        /// </summary>
        public int BytesRead { get; private set; }

        /// <summary>
        /// Length in bytes of the last line read, its line end included.
        /// </summary>
        public int LineLength { get; private set; }

        public LogStreamReader(FileStream stream)
        {
            _Stream = stream;
        }

        /// <summary>
        /// The next line without its "\n" or "\r\n" end, or null at the end of the stream.
        /// </summary>
        public string ReadLine()
        {
            List<byte> line = new List<byte>();
            int consumed = 0;
            bool endOfLine = false;
            while (!endOfLine)
            {
                if (_BufferPosition >= _BufferLength)
                {
                    _BufferLength = _Stream.Read(_Buffer, 0, _Buffer.Length);
                    _BufferPosition = 0;
                    if (_BufferLength <= 0)
                    {
                        _BufferLength = 0;
                        break;
                    }
                }

                byte value = _Buffer[_BufferPosition++];
                consumed++;
                if (value == (byte)'\n')
                {
                    endOfLine = true;
                }
                else
                {
                    line.Add(value);
                }
            }

            if (consumed == 0)
            {
                LineLength = 0;
                return null;
            }

            LineLength = consumed;
            BytesRead += consumed;
            if (line.Count > 0 && line[line.Count - 1] == (byte)'\r')
            {
                line.RemoveAt(line.Count - 1);
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }

        public void Close()
        {
            _Stream.Close();
        }
    }
}
