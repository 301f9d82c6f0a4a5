using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// What MonoGame's SoundEffectReader reads: a WAVEFORMATEX header, the PCM data, the loop and
    /// the duration. Here 16-bit mono silence at 11025 Hz.
    /// </summary>
    public static class SilentSound
    {
        private const int SampleRate = 11025;

        public static byte[] Payload(int milliseconds)
        {
            int samples = SampleRate * milliseconds / 1000;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);

            writer.Write(18);                   // WAVEFORMATEX size
            writer.Write((short)1);             // PCM
            writer.Write((short)1);             // channels
            writer.Write(SampleRate);
            writer.Write(SampleRate * 2);       // bytes per second
            writer.Write((short)2);             // block align
            writer.Write((short)16);            // bits per sample
            writer.Write((short)0);             // no extra format bytes

            writer.Write(samples * 2);
            writer.Write(new byte[samples * 2]);
            writer.Write(0);                    // loop start
            writer.Write(samples);              // loop length
            writer.Write(milliseconds);
            writer.Flush();
            return stream.ToArray();
        }
    }
}
