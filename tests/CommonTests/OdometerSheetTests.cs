using System.Reflection;
using System.Resources;
using RENRORIX.Engine;
using RENRORIX.Tests.GameContent;
using Xunit;

namespace RENRORIX.Tests.CommonTests
{
    /// <summary>
    /// The odometer asks the app's embedded content for its default digit sheet as a texture with
    /// its image size, the way the engine's global content manager reads it.
    /// </summary>
    [Collection("Graphics")]
    public class OdometerSheetTests
    {
        private readonly GraphicsFixture _Graphics;

        public OdometerSheetTests(GraphicsFixture graphics)
        {
            _Graphics = graphics;
        }

        [Fact]
        public void TheDefaultDigitSheetLoadsFromTheAppsResourcesWithItsSize()
        {
            Assembly app = typeof(RENRORIXApp.MainAppActivity).Assembly;
            var content = new RENRORIXResourceContentManager(_Graphics.Services, app, new ResourceManager("RENRORIXAndroid.Resources", app));

            Common.Engine.Texture2DEnhanced sheet = content.Load<Common.Engine.Texture2DEnhanced>(RENRORIX.Component.Odometer.OdometerFont.DefaultFont);

            Assert.Equal(sheet.Texture2D.Width, sheet.TrueImageWidth);
            Assert.Equal(sheet.Texture2D.Height, sheet.TrueImageHeight);
            Assert.True(sheet.TrueImageWidth > 0);
        }
    }
}
