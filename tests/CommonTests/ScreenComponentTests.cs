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

        private class Cels : CelAnimation
        {
            public Cels() : base(null, null, null)
            {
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
            if (Game.Activity == null)
            {
                new AndroidGameActivity();
            }
            GlobalServicesHelper.InitServiceContainer(null);
            var local = new RENRORIXServiceContainer(null);
            local.AddService(typeof(IMCPSystemEventNotify), new RENRORIXSystemEventNotify());
            var engine = new RENRORIXGameEngine(new DataStore(null), null, _Graphics.Services, local, new RENRORIXServiceContainer(null), _Graphics.Window);
            try
            {
                engine.SetupEngine(_Graphics.Device, _Graphics.Services, new CommonShared.Display(), 640, 360, null, typeof(ScreenComponentTests).Assembly);
                var button = new IconButton("b", engine.MainAppScreen, engine.GlobalContentMgr, null, Vector2.Zero, 300, 60);
                button.TruncateExcessiveText = true;
                button.SetUpButton(null, "Fresh bread today", Color.Black, Color.Black, 0.5f, new Vector4(5));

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
