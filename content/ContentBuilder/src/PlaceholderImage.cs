using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ContentBuilder
{
    /// <summary>
    /// Blank art: a PNG of one colour, either filling the image or as a disc inside it.
    /// </summary>
    public static class PlaceholderImage
    {
        /// <summary>
        /// Built once and shared by every chunk.
        /// </summary>
        private static readonly uint[] CrcTable = BuildCrcTable();

        public static byte[] Png(int width, int height, uint rgba, bool disc)
        {
            // rgba is 0xRRGGBBAA, so 0xFF0000FF is opaque red.
            byte[] colour = { (byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba };
            var pixels = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                // Each scanline must start with a filter-type byte.
                pixels.WriteByte(0); // no filter
                for (int x = 0; x < width; x++)
                {
                    // Pixel centres mapped to -0.5..0.5 in each axis, so on a non-square image the
                    // disc becomes an ellipse. In a 4x4 image the corner pixel gets 0.28125, above
                    // 0.25, and stays transparent.
                    double dx = (x + 0.5) / width - 0.5, dy = (y + 0.5) / height - 0.5;
                    bool inside = !disc || dx * dx + dy * dy <= 0.25;
                    // Outside the disc, pixels are fully transparent black.
                    pixels.Write(inside ? colour : new byte[4], 0, 4);
                }
            }

            var compressed = new MemoryStream();
            // leaveOpen keeps compressed usable; disposing the zlib stream writes its final block
            // before ToArray.
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                pixels.Position = 0;
                pixels.CopyTo(zlib);
            }

            // Bytes 10 to 12 (compression, filter, interlace) stay 0, the only values PNG defines
            // for the first two and meaning no interlace.
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;  // bits per channel
            header[9] = 6;  // RGBA

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var buffer = new byte[4];
            WriteBigEndian(buffer, 0, (uint)data.Length);
            png.Write(buffer, 0, 4);

            // The CRC covers type and data but not the length.
            byte[] typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            Array.Copy(data, 0, typeAndData, 4, data.Length);
            png.Write(typeAndData, 0, typeAndData.Length);

            // Standard CRC-32: starts from all ones and is inverted at the end.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeAndData)
            {
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            WriteBigEndian(buffer, 0, crc ^ 0xFFFFFFFF);
            png.Write(buffer, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    // 0xEDB88320 is the CRC-32 polynomial in bit-reversed form, matching the right
                    // shifts.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
