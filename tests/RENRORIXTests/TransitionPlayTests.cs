using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RENRORIX.Tests.RENRORIXTests
{
    /// <summary>
    /// Transitions.xml played by the running player on Xvfb: a panel slides with its child, an
    /// image wipes off, an item animates with an easing name no curve has, and an item destroyed
    /// with WAITNEXTTRANSITION leaves with the next transition.
    /// </summary>
    public class TransitionPlayTests
    {
        [Fact]
        public void TransitionsMoveWipeAndTakeTheLeavingItemAlong()
        {
            string root = Path.Combine(Path.GetTempPath(), "player-transitions-" + Guid.NewGuid().ToString("N"));
            string frameBuffer = Path.Combine(root, "fb");
            string storage = Path.Combine(root, "storage");
            string app = Path.Combine(storage, "RENRORIXAndroid");
            Directory.CreateDirectory(frameBuffer);
            Directory.CreateDirectory(storage);

            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1920x1080x24 -nolisten tcp -fbdir " + frameBuffer) { RedirectStandardOutput = true });
            Process player = null;
            try
            {
                string display = ":" + xvfb.StandardOutput.ReadLine().Trim();
                string screen = Path.Combine(frameBuffer, "Xvfb_screen0");

                // The first start only writes the default configuration. It is stopped once the
                // intro script exists.
                player = ScriptPlayTests.Start(display, storage);
                for (int second = 0; second < 60 && !File.Exists(Path.Combine(app, "Scripts", "StartupScript_Intro.xml")); second++)
                    Thread.Sleep(1000);
                Thread.Sleep(2000);
                ScriptPlayTests.Stop(player);
                string config = Path.Combine(app, "SystemConfig.xml");
                string text = Regex.Replace(File.ReadAllText(config), "<StartupScript>[^<]*</StartupScript>", "<StartupScript>Transitions.xml</StartupScript>");
                File.WriteAllText(config, Regex.Replace(text, "<StartupScriptPlayTime>[^<]*</StartupScriptPlayTime>", "<StartupScriptPlayTime>600</StartupScriptPlayTime>"));
                string data = Path.Combine(AppContext.BaseDirectory, "RENRORIXTests", "Script");
                File.Copy(Path.Combine(data, "Transitions.xml"), Path.Combine(app, "Scripts", "Transitions.xml"));
                // CreateDirectory does nothing if Content already exists, and it keeps the copy
                // from failing if it does not.
                Directory.CreateDirectory(Path.Combine(app, "Content"));
                File.Copy(Path.Combine(data, "blue.png"), Path.Combine(app, "Content", "blue.png"));

                player = ScriptPlayTests.Start(display, storage);
                bool before = false, moved = false, wiped = false, eased = false, left = false;
                int sinceMoved = 0;
                // Stops as soon as all four effects have been seen.
                for (int tenth = 0; tenth < 900 && !(moved && wiped && eased && left) && !player.HasExited; tenth++)
                {
                    Thread.Sleep(100);
                    bool child = ScriptPlayTests.Is(screen, 120, 120, 42, 127, 255), image = ScriptPlayTests.Is(screen, 1220, 120, 42, 127, 255);
                    bool red = ScriptPlayTests.Is(screen, 1300, 700, 0xFF, 0, 0), yellow = ScriptPlayTests.Is(screen, 800, 200, 0xFF, 0xFF, 0);
                    // The start state requires the child, the image, red and yellow all shown at
                    // their first positions.
                    before |= child && image && red && yellow;
                    // The child must leave (120, 120) and show 500 px lower, at (120, 620).
                    moved |= before && !child && ScriptPlayTests.Is(screen, 120, 620, 42, 127, 255);
                    // A wiped image leaves black behind, not just another colour.
                    wiped |= before && !image && ScriptPlayTests.Is(screen, 1220, 120, 0, 0, 0);
                    // The red item must reach (1700, 700) even though its easing name matches no
                    // curve.
                    eased |= before && !red && ScriptPlayTests.Is(screen, 1700, 700, 0xFF, 0, 0);
                    // The leaving item slides along with the panel, then is gone.
                    sinceMoved += moved ? 1 : 0;
                    // After about 1.5 s past the move, yellow must be gone both where it started
                    // and 500 px lower, where the slide would carry it.
                    left |= sinceMoved > 15 && !yellow && !ScriptPlayTests.Is(screen, 800, 700, 0xFF, 0xFF, 0);
                }

                Assert.True(before, "The panel, its child and the images were not shown.");
                Assert.True(moved, "SLIDE of the panel did not move its child.");
                Assert.True(wiped, "WIPE OFF did not take the image off.");
                Assert.True(eased, "ANIMATE with an unknown easing name did not move the item.");
                Assert.True(left, "DESTROYITEM WAITNEXTTRANSITION left the item on the screen.");
            }
            finally
            {
                if (player != null)
                    ScriptPlayTests.Stop(player);
                xvfb.Kill();
                xvfb.WaitForExit();
                Directory.Delete(root, true);
            }
        }
    }
}
