using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Common.Engine;
using log4net;
using Xunit;

namespace RENRORIX.Tests.RENRORIXTests
{
    /// <summary>
    /// A script played by the running player (README's start, on Xvfb): SystemConfig.xml names
    /// Statements.xml as the start-up script, and the screen shows what each statement did.
    /// </summary>
    public class ScriptPlayTests
    {
        [Fact]
        public void StatementsShowTheirEffectsOnTheScreen()
        {
            // A fresh root per run keeps runs apart. finally deletes it along with the frame
            // buffer and storage.
            string root = Path.Combine(Path.GetTempPath(), "player-script-" + Guid.NewGuid().ToString("N"));
            string frameBuffer = Path.Combine(root, "fb");
            string storage = Path.Combine(root, "storage");
            Directory.CreateDirectory(frameBuffer);
            Directory.CreateDirectory(storage);

            // -displayfd 1 writes the chosen display number to stdout. -fbdir makes Xvfb keep the
            // screen as an XWD file, Xvfb_screen0, in that folder.
            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1920x1080x24 -nolisten tcp -fbdir " + frameBuffer) { RedirectStandardOutput = true });
            Process player = null;
            try
            {
                string display = ":" + xvfb.StandardOutput.ReadLine().Trim();
                string screen = Path.Combine(frameBuffer, "Xvfb_screen0");

                player = StartWithScript(display, storage, "Statements.xml");
                // Each flag latches and needs the earlier ones, so the steps must appear on screen
                // in this order.
                bool redLeft = false, redRight = false, faded = false, picFaded = false, fadedIn = false, animated = false, green = false, greenGone = false, blue = false, again = false;
                // 900 tenths is about 90 s. The loop ends early once the script has restarted or
                // the player has exited.
                for (int tenth = 0; tenth < 900 && !again && !player.HasExited; tenth++)
                {
                    Thread.Sleep(100);
                    bool left = Is(screen, 300, 300, 0xFF, 0, 0), right = Is(screen, 900, 300, 0xFF, 0, 0);
                    bool greenNow = Is(screen, 300, 700, 0, 0xFF, 0);
                    // Red on the left again after the green image has gone means the script began
                    // a new round.
                    again = greenGone && left;
                    redLeft |= left;
                    redRight |= redLeft && right;
                    faded |= redRight && !right && !left;
                    // The image fades out with the red one and back in to full opacity without ALPHA.
                    bool pic = Is(screen, 1510, 210, 42, 127, 255);
                    picFaded |= faded && !pic;
                    fadedIn |= picFaded && pic;
                    // Three ANIMATEBY steps of 100 from left 200, then ANIMATETO top 700: 100x100 at (500, 700).
                    animated |= Is(screen, 502, 702, 0xFF, 0xFF, 0) && Is(screen, 597, 797, 0xFF, 0xFF, 0) && !Is(screen, 497, 750, 0xFF, 0xFF, 0)
                        && !Is(screen, 603, 750, 0xFF, 0xFF, 0) && !Is(screen, 550, 697, 0xFF, 0xFF, 0) && !Is(screen, 550, 803, 0xFF, 0xFF, 0);
                    green |= faded && greenNow;
                    greenGone |= green && !greenNow;
                    // Blue appears only if the block ran on past the bad statements before it.
                    blue |= green && Is(screen, 1300, 700, 0, 0, 0xFF);
                }

                Assert.True(redLeft, "CREATEITEM: the red image was not shown.");
                Assert.True(redRight, "TRANSITIONITEM SLIDE: the red image did not move.");
                Assert.True(faded, "CALL / FADE OUT: the red image did not fade.");
                Assert.True(fadedIn, "FADE IN without ALPHA: the blue image did not come back fully opaque.");
                Assert.True(animated, "ANIMATE: the yellow image did not end 100x100 at (500, 700).");
                Assert.True(green, "TRIGGEREVENT / EVENT: the event's block did not create the green image.");
                Assert.True(blue, "An unknown type, a missing file or an unparsable attribute stopped the block.");
                Assert.True(greenGone, "DESTROYITEM: the green image stayed.");
                Assert.True(again, "The script did not start again after its main block.");
                // (1300, 300) is where the missing image would be drawn.
                Assert.False(Is(screen, 1300, 300, 0xFF, 0xFF, 0xFF), "The missing image drew something.");
            }
            finally
            {
                if (player != null)
                    Stop(player);
                xvfb.Kill();
                xvfb.WaitForExit();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void LoggedImageWritesOneProofOfPlayRecordEachPlay()
        {
            string root = Path.Combine(Path.GetTempPath(), "player-plays-" + Guid.NewGuid().ToString("N"));
            string storage = Path.Combine(root, "storage");
            string app = Path.Combine(storage, "RENRORIXAndroid");
            Directory.CreateDirectory(storage);

            // No -fbdir here: this test reads the play logs, not the screen.
            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1920x1080x24 -nolisten tcp") { RedirectStandardOutput = true });
            Process player = null;
            try
            {
                string display = ":" + xvfb.StandardOutput.ReadLine().Trim();
                // Three plays of the logged image, one second each, read as the proof-of-play viewer reads them.
                player = StartWithScript(display, storage, "Plays.xml");
                var reader = new LogReader_ProofOfPlay(Path.Combine(app, "Logs"), LogManager.GetLogger(typeof(ScriptPlayTests)));
                // Polls once a second, for up to 60 s, until three end records exist.
                for (int second = 0; second < 60 && reader.Entries.Count(e => e.MessageType == (int)LogReader_ProofOfPlay.MessageTypes.PLAYLOGENDITEM) < 3; second++)
                {
                    Thread.Sleep(1000);
                    reader.LoadFile("Plays", DateTime.Now, 0);
                }
                var begins = reader.Entries.Where(e => e.MessageType == (int)LogReader_ProofOfPlay.MessageTypes.PLAYLOGITEM).Cast<LogReader_ProofOfPlay.PlayLogItem>().ToList();
                var ends = reader.Entries.Where(e => e.MessageType == (int)LogReader_ProofOfPlay.MessageTypes.PLAYLOGENDITEM).Cast<LogReader_ProofOfPlay.PlayLogItem>().ToList();
                Assert.Equal(new[] { "Poster", "Poster", "Poster" }, begins.Select(b => b.ContentName));
                // Each begin must be closed by an end with the same transaction id, in the same
                // order.
                Assert.Equal(begins.Select(b => b.TransactionGuid), ends.Select(e => e.TransactionGuid));
            }
            finally
            {
                if (player != null)
                    Stop(player);
                xvfb.Kill();
                xvfb.WaitForExit();
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// The first start writes the default configuration, which then names the test script,
        /// played for longer than a test runs; the first start's play logs are dropped.
        /// </summary>
        private static Process StartWithScript(string display, string storage, string script)
        {
            string app = Path.Combine(storage, "RENRORIXAndroid");
            Process player = Start(display, storage);
            // The intro script's appearance marks the first start as having written its defaults.
            // The extra 2 s lets it finish.
            for (int second = 0; second < 60 && !File.Exists(Path.Combine(app, "Scripts", "StartupScript_Intro.xml")); second++)
                Thread.Sleep(1000);
            Thread.Sleep(2000);
            Stop(player);
            string config = Path.Combine(app, "SystemConfig.xml");
            // [^<]* replaces only the element's text. The rest of the file is kept as written.
            string text = Regex.Replace(File.ReadAllText(config), "<StartupScript>[^<]*</StartupScript>", "<StartupScript>" + script + "</StartupScript>");
            File.WriteAllText(config, Regex.Replace(text, "<StartupScriptPlayTime>[^<]*</StartupScriptPlayTime>", "<StartupScriptPlayTime>600</StartupScriptPlayTime>"));
            // Scripts, Content and Logs are expected to exist from the first start. Copy and
            // GetFiles throw if they do not.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "RENRORIXTests", "Script", script), Path.Combine(app, "Scripts", script));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "RENRORIXTests", "Script", "blue.png"), Path.Combine(app, "Content", "blue.png"));
            // Dropping the first start's Plays logs leaves only this run's records for the reader
            // to count.
            foreach (string log in Directory.GetFiles(Path.Combine(app, "Logs"), "Plays*"))
                File.Delete(log);
            return Start(display, storage);
        }

        internal static Process Start(string display, string storage)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + PlayerStartTests.LauncherPath() + "\"") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = storage };
            start.Environment["DISPLAY"] = display;
            // EXTERNAL_STORAGE and HOME both point into the temp root, so the player writes only
            // there.
            start.Environment["EXTERNAL_STORAGE"] = storage;
            start.Environment["HOME"] = storage;
            Process player = Process.Start(start);
            // Both pipes are read with empty handlers to keep them drained. Otherwise a full pipe
            // could block the player.
            player.OutputDataReceived += (sender, e) => { };
            player.ErrorDataReceived += (sender, e) => { };
            player.BeginOutputReadLine();
            player.BeginErrorReadLine();
            return player;
        }

        internal static void Stop(Process player)
        {
            if (!player.HasExited)
            {
                // true kills the whole process tree, not just the dotnet host.
                player.Kill(true);
                player.WaitForExit();
            }
        }

        /// <summary>
        /// Whether one pixel of Xvfb's XWD screen file has the colour.
        /// </summary>
        internal static bool Is(string xwdFile, int x, int y, byte red, byte green, byte blue)
        {
            // Xvfb may not have written the file yet. That counts as "not this colour".
            if (!File.Exists(xwdFile))
                return false;
            // ReadWrite sharing is needed because Xvfb keeps writing the file while it is read.
            using (var stream = new FileStream(xwdFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var header = new byte[100];
                stream.ReadExactly(header);
                // Big-endian XWD header fields: header size, bytes per line and colour map
                // entries, each entry 12 bytes. For example, (300, 300) lies at headerSize +
                // colours * 12 + 300 * bytesPerLine + 1200.
                int headerSize = PlayerStartTests.BigEndian(header, 0), bytesPerLine = PlayerStartTests.BigEndian(header, 48), colours = PlayerStartTests.BigEndian(header, 76);
                stream.Position = headerSize + colours * 12 + (long)y * bytesPerLine + x * 4;
                var pixel = new byte[4];
                stream.ReadExactly(pixel);
                // Each pixel is four bytes stored blue, green, red, so byte 2 is compared with
                // red.
                return pixel[2] == red && pixel[1] == green && pixel[0] == blue;
            }
        }
    }
}
