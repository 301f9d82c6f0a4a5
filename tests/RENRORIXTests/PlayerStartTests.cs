using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace RENRORIX.Tests.RENRORIXTests
{
    /// <summary>
    /// The player as README starts it: the launcher on an Xvfb display, with a fresh writable folder.
    /// Xvfb keeps its screen in a file (-fbdir), which is read as the screenshot.
    /// </summary>
    public class PlayerStartTests
    {
        // The banner image the default start-up script creates first (BACKGROUNDCOLOR FF6B3A12),
        // across the screen from y 390 to 690.
        private const byte BannerRed = 0x12, BannerGreen = 0x3A, BannerBlue = 0x6B;

        [Fact]
        public void StartShowsTheStartUpScriptsFirstItem()
        {
            string root = Path.Combine(Path.GetTempPath(), "player-start-" + Guid.NewGuid().ToString("N"));
            string frameBuffer = Path.Combine(root, "fb");
            string storage = Path.Combine(root, "storage");
            Directory.CreateDirectory(frameBuffer);
            Directory.CreateDirectory(storage);

            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1920x1080x24 -nolisten tcp -fbdir " + frameBuffer) { RedirectStandardOutput = true });
            Process player = null;
            try
            {
                string display = ":" + xvfb.StandardOutput.ReadLine().Trim();

                // The writable folder is the storage and the working folder (the preferences file).
                var start = new ProcessStartInfo("dotnet", "\"" + LauncherPath() + "\"") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = storage };
                start.Environment["DISPLAY"] = display;
                start.Environment["EXTERNAL_STORAGE"] = storage;
                start.Environment["HOME"] = storage;
                player = Process.Start(start);
                player.OutputDataReceived += (sender, e) => { };
                player.ErrorDataReceived += (sender, e) => { };
                player.BeginOutputReadLine();
                player.BeginErrorReadLine();

                bool shown = false;
                for (int second = 0; second < 120 && !shown && !player.HasExited; second++)
                {
                    Thread.Sleep(1000);
                    shown = IsBannerPixel(Path.Combine(frameBuffer, "Xvfb_screen0"), 10, 400);
                }

                Assert.True(shown, "The start-up script's banner was not on the screen.");
                Assert.True(File.Exists(Path.Combine(storage, "RENRORIXAndroid", "Scripts", "StartupScript_Intro.xml")));
            }
            finally
            {
                if (player != null && !player.HasExited)
                {
                    player.Kill(true);
                    player.WaitForExit();
                }
                xvfb.Kill();
                xvfb.WaitForExit();
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Reads one pixel of Xvfb's XWD screen file (32 bits a pixel, least significant byte first).
        /// </summary>
        private static bool IsBannerPixel(string xwdFile, int x, int y)
        {
            using (var stream = new FileStream(xwdFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var header = new byte[100];
                stream.ReadExactly(header);
                int headerSize = BigEndian(header, 0), bytesPerLine = BigEndian(header, 48), colours = BigEndian(header, 76);
                stream.Position = headerSize + colours * 12 + (long)y * bytesPerLine + x * 4;
                var pixel = new byte[4];
                stream.ReadExactly(pixel);
                return pixel[2] == BannerRed && pixel[1] == BannerGreen && pixel[0] == BannerBlue;
            }
        }

        internal static int BigEndian(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }

        /// <summary>
        /// The launcher built beside the tests, in the same configuration.
        /// </summary>
        internal static string LauncherPath()
        {
            var framework = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var configuration = framework.Parent;
            string repository = configuration.Parent.Parent.Parent.FullName;
            return Path.Combine(repository, "stubs", "Launcher", "bin", configuration.Name, framework.Name, "Launcher.dll");
        }
    }
}
