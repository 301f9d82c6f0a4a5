using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace RENRORIX.Tests.RENRORIXAndroidTests
{
    /// <summary>
    /// The player as README starts it, killed before it stops cleanly, then started again.
    /// </summary>
    public class CrashCounterTests
    {
        [Fact]
        public void StartsThatCrashedParkTheDefaultScript()
        {
            // Each run gets its own root folder, so counters and configuration from earlier runs
            // cannot leak in.
            string root = Path.Combine(Path.GetTempPath(), "player-crash-" + Guid.NewGuid().ToString("N"));
            string frameBuffer = Path.Combine(root, "fb");
            string storage = Path.Combine(root, "storage");
            Directory.CreateDirectory(frameBuffer);
            Directory.CreateDirectory(storage);
            // The launcher keeps Exit_Code in this preferences file and reads AutomaticSafeMode
            // from the configuration file, both under the given storage.
            string prefs = Path.Combine(storage, "shared_prefs", "Launcher_preferences.xml");
            string config = Path.Combine(storage, "RENRORIXAndroid", "SystemConfig.xml");

            // -displayfd 1 makes Xvfb print its display number on standard output once it is
            // ready. -fbdir keeps the screen in a file, which is where the pixels are read from.
            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1920x1080x24 -nolisten tcp -fbdir " + frameBuffer) { RedirectStandardOutput = true });
            try
            {
                // Blocks until Xvfb has written the display number, so the player never starts
                // before the display exists.
                string display = ":" + xvfb.StandardOutput.ReadLine().Trim();

                // Each start counts down the exit code at once; a kill leaves it there.
                for (int start = 1; start <= 4; start++)
                {
                    Process crashing = Start(display, storage);
                    // At start n, Exit_Code must read -n. The failure message includes the
                    // preferences and whether the player has already exited.
                    Assert.True(WaitFor(() => File.Exists(prefs) && File.ReadAllText(prefs).Contains("\"Exit_Code\">-" + start + "<")), "Exit_Code was not counted down at start " + start + ": " + (File.Exists(prefs) ? File.ReadAllText(prefs) : "no preferences") + ", exited: " + crashing.HasExited);
                    Assert.True(WaitFor(() => File.Exists(config)));
                    Stop(crashing);
                    // The configuration only exists once the player has written it, and it is
                    // edited only after the kill so the player cannot overwrite it.
                    File.WriteAllText(config, File.ReadAllText(config).Replace("<AutomaticSafeMode>false<", "<AutomaticSafeMode>true<"));
                }

                // Exit_Code -4 is below -3: the safe-mode pop-up covers the middle of the screen.
                Process player = Start(display, storage);
                try
                {
                    // x 960 is the middle of the 1920-wide screen.
                    Assert.True(WaitFor(() => IsPixel(Path.Combine(frameBuffer, "Xvfb_screen0"), 960, 720, 177, 186, 189)), "The safe-mode pop-up was not shown.");
                }
                finally
                {
                    Stop(player);
                }
            }
            finally
            {
                xvfb.Kill();
                xvfb.WaitForExit();
                Directory.Delete(root, true);
            }
        }

        private static Process Start(string display, string storage)
        {
            // The environment variables and working directory point the player's storage and
            // configuration into the temporary folder.
            var start = new ProcessStartInfo("dotnet", "\"" + LauncherPath() + "\"") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = storage };
            start.Environment["DISPLAY"] = display;
            start.Environment["EXTERNAL_STORAGE"] = storage;
            start.Environment["HOME"] = storage;
            start.Environment["XDG_CONFIG_HOME"] = storage;
            Process player = Process.Start(start);
            // Output is read asynchronously and thrown away, so a full pipe cannot block the
            // player.
            player.OutputDataReceived += (sender, e) => { };
            player.ErrorDataReceived += (sender, e) => { };
            player.BeginOutputReadLine();
            player.BeginErrorReadLine();
            return player;
        }

        private static void Stop(Process player)
        {
            if (!player.HasExited)
            {
                // Kill(true) also ends any child processes the player started.
                player.Kill(true);
                player.WaitForExit();
            }
        }

        /// <summary>
        /// Polls once a second for up to 300 seconds. An IOException, for example from a file that
        /// is still being written, counts as not yet.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int second = 0; second < 300; second++)
            {
                try
                {
                    if (condition())
                        return true;
                }
                catch (IOException)
                {
                }
                Thread.Sleep(1000);
            }
            return false;
        }

        /// <summary>
        /// Reads one pixel of Xvfb's XWD screen file (32 bits a pixel, least significant byte first).
        /// </summary>
        private static bool IsPixel(string xwdFile, int x, int y, byte red, byte green, byte blue)
        {
            using (var stream = new FileStream(xwdFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var header = new byte[100];
                stream.ReadExactly(header);
                int headerSize = BigEndian(header, 0), bytesPerLine = BigEndian(header, 48), colours = BigEndian(header, 76);
                // Skips the header, then 12 bytes for each colour entry, then y whole lines, then
                // x pixels of 4 bytes. For example, with y 720 and 7680 bytes a line, the pixel
                // lies 5529600 + 3840 bytes past the colour entries.
                stream.Position = headerSize + colours * 12 + (long)y * bytesPerLine + x * 4;
                var pixel = new byte[4];
                stream.ReadExactly(pixel);
                // In least-significant-byte-first order, byte 0 is blue and byte 2 is red.
                return pixel[2] == red && pixel[1] == green && pixel[0] == blue;
            }
        }

        private static int BigEndian(byte[] bytes, int offset)
        {
            // XWD header fields are 32-bit big-endian integers.
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }

        private static string LauncherPath()
        {
            // The base directory ends in the configuration and framework folders. The launcher is
            // looked up under the same two names, three levels above the configuration folder.
            // TrimEnd keeps the final slash from making the framework name empty.
            var framework = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var configuration = framework.Parent;
            string repository = configuration.Parent.Parent.Parent.FullName;
            return Path.Combine(repository, "stubs", "Launcher", "bin", configuration.Name, framework.Name, "Launcher.dll");
        }
    }
}
