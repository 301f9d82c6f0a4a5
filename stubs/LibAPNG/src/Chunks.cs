// Stand-in for LibAPNG's chunk classes: a PNG chunk read from a file and the APNG control chunks it can hold.
using System;
using System.IO;
using System.Text;

namespace LibAPNG
{
    public enum DisposeOps : byte
    {
        NONE = 0,
        BACKGROUND = 1,
        PREVIOUS = 2,
        APNGDisposeOpNone = NONE,
    }

    public enum BlendOps : byte
    {
        SOURCE = 0,
        OVER = 1,
        APNGBlendOpSource = SOURCE,
    }

    /// <summary>One chunk: length, type, data and CRC as stored.</summary>
    public class Chunk
    {
        public Chunk(string type, byte[] data)
        {
            ChunkType = type;
            ChunkData = data;
            Crc = Crc32.Compute(Encoding.ASCII.GetBytes(type), data);
        }

        internal Chunk(Chunk other)
        {
            ChunkType = other.ChunkType;
            ChunkData = other.ChunkData;
            Crc = other.Crc;
        }

        public string ChunkType { get; private set; }
        public byte[] ChunkData { get; private set; }
        public uint Crc { get; private set; }

        /// <summary>Reads the chunk at the stream's position; a CRC mismatch throws unless skipped.</summary>
        internal static Chunk Read(Stream stream, bool skipCrcCheck)
        {
            uint length = ReadUInt32(stream);
            byte[] typeBytes = ReadExactly(stream, 4);
            byte[] data = ReadExactly(stream, checked((int)length));
            uint crc = ReadUInt32(stream);
            var chunk = new Chunk(Encoding.ASCII.GetString(typeBytes), data);
            if (!skipCrcCheck && chunk.Crc != crc)
                throw new InvalidDataException("CRC error in chunk " + chunk.ChunkType);
            return chunk;
        }

        internal void WriteTo(Stream stream)
        {
            WriteUInt32(stream, (uint)ChunkData.Length);
            stream.Write(Encoding.ASCII.GetBytes(ChunkType), 0, 4);
            stream.Write(ChunkData, 0, ChunkData.Length);
            WriteUInt32(stream, Crc32.Compute(Encoding.ASCII.GetBytes(ChunkType), ChunkData));
        }

        internal static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException("Unexpected end of PNG data");
                read += n;
            }
            return buffer;
        }

        internal static uint ReadUInt32(Stream stream)
        {
            return ToUInt32(ReadExactly(stream, 4), 0);
        }

        internal static uint ToUInt32(byte[] data, int offset)
        {
            return (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
        }

        internal static ushort ToUInt16(byte[] data, int offset)
        {
            return (ushort)(data[offset] << 8 | data[offset + 1]);
        }

        internal static void PutUInt32(byte[] data, int offset, uint value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        internal static void WriteUInt32(Stream stream, uint value)
        {
            byte[] bytes = new byte[4];
            PutUInt32(bytes, 0, value);
            stream.Write(bytes, 0, 4);
        }
    }

    /// <summary>Image header: size, bit depth, colour type and the rest as stored.</summary>
    public class IHDRChunk : Chunk
    {
        internal IHDRChunk(Chunk chunk) : base(chunk)
        {
        }

        public int Width { get { return (int)ToUInt32(ChunkData, 0); } }
        public int Height { get { return (int)ToUInt32(ChunkData, 4); } }

        /// <summary>A copy of this header with another image size (for a frame's own PNG).</summary>
        internal Chunk WithSize(uint width, uint height)
        {
            byte[] data = (byte[])ChunkData.Clone();
            PutUInt32(data, 0, width);
            PutUInt32(data, 4, height);
            return new Chunk("IHDR", data);
        }
    }

    /// <summary>Animation control: number of frames and plays (0 = endless).</summary>
    public class acTLChunk : Chunk
    {
        internal acTLChunk(Chunk chunk) : base(chunk)
        {
        }

        public uint NumFrames { get { return ToUInt32(ChunkData, 0); } }
        public uint NumPlays { get { return ToUInt32(ChunkData, 4); } }
    }

    /// <summary>Frame control: region, delay and how the frame is blended and disposed.</summary>
    public class fcTLChunk : Chunk
    {
        internal fcTLChunk(Chunk chunk) : base(chunk)
        {
        }

        public uint SequenceNumber { get { return ToUInt32(ChunkData, 0); } }
        public uint Width { get { return ToUInt32(ChunkData, 4); } }
        public uint Height { get { return ToUInt32(ChunkData, 8); } }
        public uint XOffset { get { return ToUInt32(ChunkData, 12); } }
        public uint YOffset { get { return ToUInt32(ChunkData, 16); } }
        public ushort DelayNum { get { return ToUInt16(ChunkData, 20); } }

        /// <summary>A stored 0 means hundredths of a second.</summary>
        public ushort DelayDen
        {
            get
            {
                ushort den = ToUInt16(ChunkData, 22);
                return den == 0 ? (ushort)100 : den;
            }
        }

        public DisposeOps DisposeOp { get { return (DisposeOps)ChunkData[24]; } }
        public BlendOps BlendOp { get { return (BlendOps)ChunkData[25]; } }
    }

    internal static class Crc32
    {
        private static readonly uint[] Table = MakeTable();

        private static uint[] MakeTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        public static uint Compute(byte[] type, byte[] data)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in type)
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data)
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
