using System.IO;
using Android.Webkit;
using Common;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using RENRORIX.Tests.GameContent;
using Xunit;

namespace RENRORIX.Tests.CommonTests
{
    [Collection("Graphics")]
    public class WebComponentTests
    {
        private readonly GraphicsFixture _Graphics;

        public WebComponentTests(GraphicsFixture graphics)
        {
            _Graphics = graphics;
        }

        private class Probe : WebComponent
        {
            public Probe(IGameScreen parentScreen, IMCPContentMgr contentManager) : base(parentScreen, contentManager, null)
            {
            }

            public WebView View => _WebView;
        }

        [Fact]
        public void AnHtmlFileReachesTheViewAsHtml()
        {
            if (Game.Activity == null)
            {
                new AndroidGameActivity();
            }
            GlobalServicesHelper.InitServiceContainer(null);
            var local = new RENRORIXServiceContainer(null);
            local.AddService(typeof(IMCPSystemEventNotify), new RENRORIXSystemEventNotify());
            var engine = new RENRORIXGameEngine(new DataStore(null), null, _Graphics.Services, local, new RENRORIXServiceContainer(null), _Graphics.Window);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<html><body><p>Soup &amp; bread</p></body></html>");
            Probe web = null;
            try
            {
                engine.SetupEngine(_Graphics.Device, _Graphics.Services, new CommonShared.Display(), 640, 360, null, typeof(WebComponentTests).Assembly);
                web = new Probe(engine.MainAppScreen, engine.GlobalContentMgr);

                Assert.Equal(0, web.SetFile(file));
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
    }
}
