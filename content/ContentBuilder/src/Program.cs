using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ContentBuilder
{
    /// <summary>
    /// Writes the content that MonoGame's content builder cannot make here, as named by the
    /// directives in Content.mgcb: placeholder PNGs for the textures it then builds, silent sounds
    /// and the effect, both written straight to its output folder as .xnb files.
    /// Usage: ContentBuilder path/to/Content.mgcb
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: ContentBuilder path/to/Content.mgcb");
                return 1;
            }

            string contentDir = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            string[] lines = File.ReadAllLines(args[0]);
            string outputDir = Path.Combine(contentDir, lines.Where(l => l.StartsWith("/outputDir:")).Select(l => l.Substring(11)).DefaultIfEmpty("bin").Last());
            Directory.CreateDirectory(outputDir);

            string placeholder = null;
            foreach (string line in lines.Select(l => l.Trim()))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (line.StartsWith("#placeholder "))
                {
                    placeholder = line;
                }
                else if (line.StartsWith("/build:") && placeholder != null)
                {
                    // The source half of "/build:source;link" is the PNG to write.
                    string source = line.Substring(7).Split(';')[0];
                    string[] spec = placeholder.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    string[] size = spec[1].Split('x');
                    uint rgba = uint.Parse(spec[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    WriteIfChanged(Path.Combine(contentDir, source),
                        PlaceholderImage.Png(int.Parse(size[0]), int.Parse(size[1]), rgba, spec.Length > 3 && spec[3] == "disc"));
                    placeholder = null;
                }
                else if (line.StartsWith("#sound "))
                {
                    WriteIfChanged(Path.Combine(outputDir, words[1] + ".xnb"),
                        Xnb.Wrap("Microsoft.Xna.Framework.Content.SoundEffectReader", SilentSound.Payload(int.Parse(words[2]))));
                }
                else if (line.StartsWith("#effect "))
                {
                    byte[] mgfx = ZalvaTroEffects.Build(Path.Combine(contentDir, "Effects"), words[1]).ToArray();
                    WriteIfChanged(Path.Combine(outputDir, words[1] + ".xnb"),
                        Xnb.Wrap("Microsoft.Xna.Framework.Content.EffectReader", BitConverter.GetBytes(mgfx.Length).Concat(mgfx).ToArray()));
                }
            }

            return 0;
        }

        /// <summary>
        /// Leaves an identical file untouched, so the assemblies that embed it are not rebuilt.
        /// </summary>
        private static void WriteIfChanged(string path, byte[] data)
        {
            if (File.Exists(path) && File.ReadAllBytes(path).AsSpan().SequenceEqual(data))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            Console.WriteLine("ContentBuilder: wrote " + path);
        }
    }
}
