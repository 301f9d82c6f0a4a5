// Stand-in for LibAPNG's APNG and Frame classes: reads a PNG or animated PNG file and gives the default image and
// every animation frame as a PNG stream of its own.
using System;
using System.Collections.Generic;
using System.IO;

namespace LibAPNG
{
    public class Frame
    {
        private static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private readonly List<Chunk> _OtherChunks;
        private readonly List<byte[]> _ImageData = new List<byte[]>();

        internal Frame(IHDRChunk header, fcTLChunk control, List<Chunk> otherChunks)
        {
            IHDRChunk = header;
            fcTLChunk = control;
            _OtherChunks = otherChunks;
        }

        public IHDRChunk IHDRChunk { get; private set; }

        /// <summary>Null for a default image that is not part of the animation.</summary>
        public fcTLChunk fcTLChunk { get; private set; }

        internal void AddImageData(byte[] data)
        {
            _ImageData.Add(data);
        }

        internal bool HasImageData
        {
            get { return _ImageData.Count > 0; }
        }

        /// <summary>The frame as a complete PNG: header sized to the frame, the file's palette and other
        /// chunks, the frame's data as IDAT.</summary>
        public MemoryStream GetStream()
        {
            var stream = new MemoryStream();
            stream.Write(Signature, 0, Signature.Length);
            if (fcTLChunk != null)
                IHDRChunk.WithSize(fcTLChunk.Width, fcTLChunk.Height).WriteTo(stream);
            else
                IHDRChunk.WriteTo(stream);
            foreach (Chunk chunk in _OtherChunks)
                chunk.WriteTo(stream);
            foreach (byte[] data in _ImageData)
                new Chunk("IDAT", data).WriteTo(stream);
            new Chunk("IEND", new byte[0]).WriteTo(stream);
            stream.Position = 0;
            return stream;
        }

        internal static bool HasSignature(byte[] bytes)
        {
            for (int i = 0; i < Signature.Length; i++)
                if (bytes[i] != Signature[i])
                    return false;
            return true;
        }
    }

    public class APNG : IDisposable
    {
        private readonly List<Frame> _Frames = new List<Frame>();

        public APNG(string fileName, bool skipCrcCheck)
            : this(File.ReadAllBytes(fileName), skipCrcCheck)
        {
        }

        public APNG(byte[] fileBytes, bool skipCrcCheck)
        {
            using (var stream = new MemoryStream(fileBytes))
                Read(stream, skipCrcCheck);
        }

        public IHDRChunk IHDRChunk { get; private set; }

        /// <summary>Null for a plain PNG.</summary>
        public acTLChunk acTLChunk { get; private set; }

        public bool IsSimplePNG
        {
            get { return acTLChunk == null; }
        }

        /// <summary>The image a plain PNG viewer shows (the IDAT data).</summary>
        public Frame DefaultImage { get; private set; }

        /// <summary>The animation frames in file order (the default image among them when it has a frame control).</summary>
        public Frame[] Frames
        {
            get { return _Frames.ToArray(); }
        }

        private void Read(Stream stream, bool skipCrcCheck)
        {
            if (!Frame.HasSignature(Chunk.ReadExactly(stream, 8)))
                throw new InvalidDataException("File signature is not PNG");

            var otherChunks = new List<Chunk>();
            fcTLChunk pendingControl = null;
            Frame current = null;
            bool seenImageData = false;
            while (stream.Position < stream.Length)
            {
                Chunk chunk = Chunk.Read(stream, skipCrcCheck);
                switch (chunk.ChunkType)
                {
                    case "IHDR":
                        IHDRChunk = new IHDRChunk(chunk);
                        break;
                    case "acTL":
                        acTLChunk = new acTLChunk(chunk);
                        break;
                    case "fcTL":
                        pendingControl = new fcTLChunk(chunk);
                        current = null;
                        // A frame control before the first IDAT makes the default image the first frame.
                        if (seenImageData)
                        {
                            current = new Frame(IHDRChunk, pendingControl, otherChunks);
                            _Frames.Add(current);
                            pendingControl = null;
                        }
                        break;
                    case "IDAT":
                        if (DefaultImage == null)
                        {
                            DefaultImage = new Frame(IHDRChunk, pendingControl, otherChunks);
                            if (pendingControl != null)
                                _Frames.Add(DefaultImage);
                            pendingControl = null;
                        }
                        DefaultImage.AddImageData(chunk.ChunkData);
                        seenImageData = true;
                        break;
                    case "fdAT":
                        if (current != null)
                        {
                            // The first 4 bytes are the sequence number; the rest is IDAT data.
                            byte[] data = new byte[chunk.ChunkData.Length - 4];
                            Buffer.BlockCopy(chunk.ChunkData, 4, data, 0, data.Length);
                            current.AddImageData(data);
                        }
                        break;
                    case "IEND":
                        stream.Position = stream.Length;
                        break;
                    default:
                        // Palette, transparency, gamma and the like apply to every frame.
                        if (!seenImageData)
                            otherChunks.Add(chunk);
                        break;
                }
            }
            if (IHDRChunk == null || DefaultImage == null)
                throw new InvalidDataException("PNG has no header or no image data");
            _Frames.RemoveAll(f => !f.HasImageData);
        }

        public void Dispose()
        {
            _Frames.Clear();
        }
    }
}
