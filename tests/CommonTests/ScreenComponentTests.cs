using Microsoft.Xna.Framework;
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
    }
}
