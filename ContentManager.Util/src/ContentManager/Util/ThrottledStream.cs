using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ContentManager.Util
{
    /// <summary>
    /// Wraps a stream and holds reads and writes to at most MaximumBytesPerSecond; zero or less
    /// means no limit.
    /// </summary>
    public class ThrottledStream : Stream
    {
        private readonly Stream _baseStream;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private long _maximumBytesPerSecond;
        private long _bytesSinceStart;

        public ThrottledStream(Stream baseStream)
        {
            if (baseStream == null) { throw new ArgumentNullException("baseStream"); }
            _baseStream = baseStream;
            // This must stay positive. With zero, Write never advances and Read returns 0, which
            // callers take as end of stream.
            ChunkBufferSize = 8192;
        }

        /// <summary>
        /// The most bytes moved in one second; changing it starts a new measuring period.
        /// </summary>
        public long MaximumBytesPerSecond
        {
            get { return _maximumBytesPerSecond; }
            set
            {
                _maximumBytesPerSecond = value;
                // Zeroing the counter and the clock together means bytes moved at the old rate
                // cause no sleep under the new one.
                Restart();
            }
        }

        /// <summary>
        /// The largest piece moved between two throttling checks; readers size their buffers from it.
        /// </summary>
        public int ChunkBufferSize { get; set; }

        public override bool CanRead { get { return _baseStream.CanRead; } }
        public override bool CanSeek { get { return _baseStream.CanSeek; } }
        public override bool CanWrite { get { return _baseStream.CanWrite; } }
        public override long Length { get { return _baseStream.Length; } }

        public override long Position
        {
            get { return _baseStream.Position; }
            set { _baseStream.Position = value; }
        }

        public override void Flush()
        {
            _baseStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            Throttle();
            // At most ChunkBufferSize bytes come back per call, so callers must loop until they
            // have what they need.
            int read = _baseStream.Read(buffer, offset, Math.Min(count, ChunkBufferSize));
            // Counted after the read, and the check happens before the next one. The rate is
            // therefore an average since the start, and a single chunk can briefly exceed it.
            Interlocked.Add(ref _bytesSinceStart, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writing in chunks lets the throttle run between pieces of a large buffer.
            while (count > 0)
            {
                Throttle();
                int chunk = Math.Min(count, ChunkBufferSize);
                _baseStream.Write(buffer, offset, chunk);
                Interlocked.Add(ref _bytesSinceStart, chunk);
                offset += chunk;
                count -= chunk;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _baseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _baseStream.SetLength(value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing this wrapper also disposes the wrapped stream.
                _baseStream.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sleeps until the bytes moved so far fit the allowed rate.
        /// </summary>
        private void Throttle()
        {
            // Read once, so a concurrent change of the limit cannot reach the division as zero.
            long limit = _maximumBytesPerSecond;
            if (limit <= 0)
            {
                return;
            }
            // Example: 1,000,000 bytes at 500,000 per second are due at 2000 ms; with 1500 ms
            // elapsed, the wait is 500 ms.
            long dueMilliseconds = Interlocked.Read(ref _bytesSinceStart) * 1000 / limit;
            long waitMilliseconds = dueMilliseconds - _clock.ElapsedMilliseconds;
            if (waitMilliseconds > 0)
            {
                Thread.Sleep((int)Math.Min(waitMilliseconds, Int32.MaxValue));
            }
        }

        private void Restart()
        {
            Interlocked.Exchange(ref _bytesSinceStart, 0);
            _clock.Restart();
        }
    }
}
