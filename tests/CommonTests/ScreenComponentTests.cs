/*
 * Drives three screen components on the shared graphics fixture: a WebComponent subclass loading
 * an HTML file, a CelAnimation subclass across pause and stop, and an IconButton with truncation
 * turned on. StartEngine builds a RENRORIXGameEngine with a fresh global service container and a
 * local one holding the event notifier. Tests that start an engine remove IMCPGameEngine from the
 * fixture's services in finally, because that container is shared across the Graphics collection.
 */
using System.IO;
using Android.Webkit;
using Common;
using Common.MenuCreation;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using RENRORIX.Tests.GameContent;
using Xunit;

namespace RENRORIX.Tests.CommonTests
{
    [Collection("Graphics")]
    public class ScreenComponentTests
    {
        private readonly GraphicsFixture _Graphics;

        public ScreenComponentTests(GraphicsFixture graphics)
        {
            _Graphics = graphics;
        }

        private RENRORIXGameEngine StartEngine()
        {
            // The new AndroidGameActivity is discarded, so the test depends only on what its
            // constructor does. It is created only while Game.Activity is still null.
            if (Game.Activity == null)
            {
                new AndroidGameActivity();
            }
            GlobalServicesHelper.InitServiceContainer(null);
            var local = new RENRORIXServiceContainer(null);
            local.AddService(typeof(IMCPSystemEventNotify), new RENRORIXSystemEventNotify());
            var engine = new RENRORIXGameEngine(new DataStore(null), null, _Graphics.Services, local, new RENRORIXServiceContainer(null), _Graphics.Window);
            // SetupEngine follows construction with the fixture's device and services. The tests
            // then read MainAppScreen and GlobalContentMgr from the engine.
            engine.SetupEngine(_Graphics.Device, _Graphics.Services, new CommonShared.Display(), 640, 360, null, typeof(ScreenComponentTests).Assembly);
            return engine;
        }

        private class Probe : WebComponent
        {
            public Probe(IGameScreen parentScreen, IMCPContentMgr contentManager) : base(parentScreen, contentManager, null)
            {
            }

            /// <summary>
            /// Exposes the protected _WebView so the test can read the URL and page content the
            /// component handed it.
            /// </summary>
            public WebView View => _WebView;
        }

        [Fact]
        public void AnHtmlFileReachesTheViewAsHtml()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<html><body><p>Soup &amp; bread</p></body></html>");
            Probe web = null;
            try
            {
                var engine = StartEngine();
                web = new Probe(engine.MainAppScreen, engine.GlobalContentMgr);

                Assert.Equal(0, web.SetFile(file));
                // The expected URL and content show that the file is read and passed on as an HTML
                // string, with its entity still encoded, rather than loaded by path.
                Assert.Equal("data:text/html", web.View.Url);
                Assert.Equal("<html><body><p>Soup &amp; bread</p></body></html>", web.View.PageContent);
            }
            finally
            {
                web?.Dispose();
                _Graphics.Services.RemoveService(typeof(IMCPGameEngine));
                File.Delete(file);
            }
        }

        private class Cels : CelAnimation
        {
            public Cels() : base(null, null, null)
            {
                // Setting the protected frame count directly lets the animation advance without
                // any cels, since all three base arguments are null.
                _TotalFrames = 4;
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void APausedOrStoppedAnimationKeepsItsFrameThroughUpdates(bool stop)
        {
            var cels = new Cels();
            cels.SetFrameRate(1);
            cels.Play();
            // One update runs between Play and the pause or stop, so the frame captured next is
            // the one the animation actually reached.
            cels.Update(new GameTime());
            if (stop)
                cels.Stop();
            else
                cels.Pause();
            uint frame = cels.FrameIndex;

            cels.Update(new GameTime());

            Assert.Equal(frame, cels.FrameIndex);
        }

        [Fact]
        public void ATruncatingButtonKeepsTextThatFitsAtItsFontHeight()
        {
            try
            {
                var engine = StartEngine();
                var button = new IconButton("b", engine.MainAppScreen, engine.GlobalContentMgr, null, Vector2.Zero, 300, 60);
                button.TruncateExcessiveText = true;
                button.SetUpButton(null, "Fresh bread today", Color.Black, Color.Black, 0.5f, new Vector4(5));

                // The text is checked after a position change, so whatever that change recomputes
                // must leave text that fits the 300-wide button untouched.
                button.Position = new Vector2(1, 1);

                Assert.Equal("Fresh bread today", button.Button_Text);
            }
            finally
            {
                _Graphics.Services.RemoveService(typeof(IMCPGameEngine));
            }
        }
    }
}
