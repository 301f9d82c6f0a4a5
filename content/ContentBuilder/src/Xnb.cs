using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// The .xnb container MonoGame's ContentManager reads: an uncompressed DesktopGL file holding
    /// one object, read by one type reader.
    /// </summary>
    public static class Xnb
    {
        public static byte[] Wrap(string typeReader, byte[] payload)
        {
            var body = new MemoryStream();
            var writer = new BinaryWriter(body);
            writer.Write7BitEncodedInt(1);      // type readers
            writer.Write(typeReader);
            writer.Write(0);                    // type reader version
            writer.Write7BitEncodedInt(0);      // shared resources
            writer.Write7BitEncodedInt(1);      // the object uses type reader 1
            writer.Write(payload);
            writer.Flush();

            var file = new MemoryStream();
            var header = new BinaryWriter(file);
            header.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d' });
            header.Write((byte)5);              // XNB format version
            header.Write((byte)0);              // flags: Reach profile, not compressed
            header.Write((int)(10 + body.Length));
            header.Write(body.ToArray());
            header.Flush();
            return file.ToArray();
        }
    }
}
