using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace RENRORIX.Tests.GameContent
{
    /// <summary>
    /// Every class in the "Graphics" collection shares one GraphicsFixture and so one OpenGL
    /// device; they must never run at the same time.
    /// </summary>
    [CollectionDefinition("Graphics", DisableParallelization = true)]
    public class GraphicsCollection : ICollectionFixture<GraphicsFixture>
    {
    }

    /// <summary>
    /// A MonoGame DesktopGL game with its OpenGL device, on the display in DISPLAY or on an Xvfb
    /// server started for the tests; sounds go to OpenAL's null output when no other is chosen.
    /// </summary>
    public class GraphicsFixture : IDisposable
    {
        private class DeviceGame : Game
        {
            public DeviceGame()
            {
                // The manager is not kept, because constructing it registers it with the game, and
                // that is what gives the game its device.
                new GraphicsDeviceManager(this);
            }
        }

        private readonly Process _Xvfb;
        private readonly DeviceGame _Game;

        public GraphicsDevice Device => _Game.GraphicsDevice;
        public GameServiceContainer Services => _Game.Services;
        public GameWindow Window => _Game.Window;

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        public GraphicsFixture()
        {
            // SDL and OpenAL read the process environment itself, not .NET's copy of it.
            setenv("ALSOFT_DRIVERS", "null", 0);
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                // -displayfd 1 has Xvfb pick a free display number and write it to stdout.
                // ReadLine blocks until the server is ready.
                _Xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1280x720x24 -nolisten tcp") { RedirectStandardOutput = true });
                // overwrite is 1 because DISPLAY may exist but be empty. ALSOFT_DRIVERS above uses
                // 0, so an output already chosen is kept.
                setenv("DISPLAY", ":" + _Xvfb.StandardOutput.ReadLine().Trim(), 1);
            }
            // The game is created only after DISPLAY is set, because SDL reads it when the window
            // opens.
            _Game = new DeviceGame();
            // One frame initializes the game, so GraphicsDevice is non-null when the tests read
            // Device.
            _Game.RunOneFrame();
        }

        public void Dispose()
        {
            // The game goes first, so its window closes while the X server it is connected to
            // still runs.
            _Game.Dispose();
            if (_Xvfb != null)
            {
                _Xvfb.Kill();
                _Xvfb.WaitForExit();
            }
        }
    }

    [Collection("Graphics")]
    public class GameContentTests
    {
        private const int Size = 64;
        private readonly GraphicsFixture _Graphics;
        private readonly string _ContentDir;
        private readonly Microsoft.Xna.Framework.Content.ContentManager _Content;

        public GameContentTests(GraphicsFixture graphics)
        {
            _Graphics = graphics;
            string dir = AppContext.BaseDirectory;
            // Walks up from the output folder to the folder holding RENRORIX.slnx. At the
            // filesystem root dir becomes null and Path.Combine throws, so the loop cannot spin
            // forever.
            while (!File.Exists(Path.Combine(dir, "RENRORIX.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            _ContentDir = Path.Combine(dir, "content");
            // Assets load from the built output, so Content.mgcb must be built for DesktopGL
            // before these tests run.
            _Content = new Microsoft.Xna.Framework.Content.ContentManager(graphics.Services, Path.Combine(_ContentDir, "bin", "DesktopGL"));
        }

        [Fact]
        public void EveryAssetOfContentMgcbLoadsAsItsKind()
        {
            // A "/build:" line must have a ';'. The asset name is the file name after it, without
            // its extension: "/build:a/b.png;Pixel.png" gives "Pixel". "#sound" and "#effect"
            // lines name an asset by their second word.
            var names = File.ReadAllLines(Path.Combine(_ContentDir, "Content.mgcb"))
                .Where(l => l.StartsWith("/build:") || l.StartsWith("#sound ") || l.StartsWith("#effect "))
                .Select(l => l.StartsWith("/build:") ? Path.GetFileNameWithoutExtension(l.Split(';')[1]) : l.Split(' ')[1])
                .ToList();
            // Pixel is read back at the end, so it must be among the assets.
            Assert.Contains("Pixel", names);

            foreach (string name in names)
            {
                // Load<object> lets the stored reader pick the type. Anything that is not a font,
                // texture or sound must be an Effect.
                object asset = _Content.Load<object>(name);
                switch (asset)
                {
                    case SpriteFont font:
                        Assert.True(font.MeasureString("Ag").Y > 10, name);
                        // '?' as DefaultCharacter makes a font draw characters it lacks instead of
                        // throwing.
                        Assert.Equal('?', font.DefaultCharacter);
                        break;
                    case Texture2D texture:
                        Assert.True(texture.Width > 0 && texture.Height > 0, name);
                        break;
                    case SoundEffect sound:
                        Assert.True(sound.Duration > TimeSpan.Zero, name);
                        break;
                    default:
                        Assert.IsAssignableFrom<Effect>(asset);
                        break;
                }
            }

            var pixel = new Color[1];
            _Content.Load<Texture2D>("Pixel").GetData(pixel);
            // Pixel must be opaque white, so drawing with it takes the tint colour unchanged.
            Assert.Equal(Color.White, pixel[0]);
        }

        [Fact]
        public void EffectTechniquesDrawWhatTheEngineAsksFor()
        {
            Effect effect = _Content.Load<Effect>("ZalvaTroEffects");
            foreach (string parameter in new[] { "WorldViewProj", "World", "DiffuseColor", "EyePosition", "FogColor", "Texture", "TextureWidth",
                                                 "TextureHeight", "LineThickness", "PartialEllipse", "BlurWeight", "ShadowWeight", "ShadowOpacity" })
            {
                Assert.NotNull(effect.Parameters[parameter]);
            }
            // The technique current after loading must be the one the engine draws sprites with.
            Assert.Equal("BasicEffect_Texture_VertexColor_NoFog", effect.CurrentTechnique.Name);

            // The texture is white on its left half and transparent on the right.
            var texture = new Texture2D(_Graphics.Device, Size, Size);
            // i % Size is the column: columns 0 to 31 are white, columns 32 to 63 transparent.
            texture.SetData(Enumerable.Range(0, Size * Size).Select(i => i % Size < Size / 2 ? Color.White : Color.Transparent).ToArray());

            Color[] tinted = Draw(effect, "BasicEffect_Texture_VertexColor_NoFog", Color.Red, texture);
            // Column 10 is in the white half, so white times the red vertex colour gives red.
            // Column 50 keeps alpha 0.
            Assert.Equal(Color.Red, At(tinted, 10, 10));
            Assert.Equal(0, At(tinted, 50, 10).A);

            Color[] blurred = Draw(effect, "Blur", Color.White, texture, e => e.Parameters["BlurWeight"].SetValue(6f));
            Assert.Equal(255, At(blurred, 10, 10).A);
            // Column 32 is the edge between the halves; a blur of weight 6 mixes both, so alpha
            // lands between full and none.
            Assert.InRange(At(blurred, 32, 10).A, 20, 235);

            Color[] shadow = Draw(effect, "DropShadow", Color.Blue, texture, e => e.Parameters["ShadowOpacity"].SetValue(0.5f));
            // An opacity of 0.5 gives alpha 128 (0.5 × 255 = 127.5, rounded).
            Assert.Equal(new Color(0, 0, 255, 128), At(shadow, 10, 10));
            Assert.Equal(0, At(shadow, 50, 10).A);

            // ScreenCap covers the quad even where the texture is transparent.
            Assert.Equal(255, At(Draw(effect, "ScreenCap", Color.White, texture), 50, 10).A);

            // With a null texture, the circle techniques draw only from the quad's coordinates.
            Color[] disc = Draw(effect, "CircleFilled", Color.Red, null);
            Assert.Equal(Color.Red, At(disc, 32, 32));
            Assert.Equal(0, At(disc, 1, 1).A);

            Color[] ring = Draw(effect, "Circle", Color.Red, null, e => e.Parameters["LineThickness"].SetValue(3f));
            Assert.Equal(255, At(ring, 32, 1).A);
            Assert.Equal(0, At(ring, 32, 32).A);

            // PartialEllipse names the quarter, as rounded corners use it: 1 bottom-right, 2 top-right,
            // 3 top-left, 4 bottom-left. The quad's outer corner lies outside the curve.
            (int X, int Y)[] outerCorner = { (Size - 2, Size - 2), (Size - 2, 1), (1, 1), (1, Size - 2) };
            for (int part = 1; part <= 4; part++)
            {
                Color[] quarter = Draw(effect, "QuarterCircleFilled", Color.Red, null, e => e.Parameters["PartialEllipse"].SetValue(part));
                var (x, y) = outerCorner[part - 1];
                Assert.Equal(0, At(quarter, x, y).A);
                // The corner mirrored from the outer one is the curve's centre and must be filled.
                // For part 1, outer (62, 62) gives inner (1, 1).
                Assert.Equal(255, At(quarter, Size - 1 - x, Size - 1 - y).A);
            }
            // For part 3 the centre is (62, 62). The outline leaves it empty.
            Assert.Equal(0, At(Draw(effect, "QuarterCircle", Color.Red, null, e => e.Parameters["PartialEllipse"].SetValue(3)), 62, 62).A);
        }

        // Draws one quad over a render target the way RENRORIXGameEngine draws sprites and ellipses.
        private Color[] Draw(Effect source, string technique, Color color, Texture2D texture, Action<Effect> setup = null)
        {
            GraphicsDevice device = _Graphics.Device;
            // The clone keeps the technique and parameters set here off the effect instance the
            // ContentManager caches.
            Effect effect = source.Clone();
            effect.CurrentTechnique = effect.Techniques[technique];
            // Top 0 and bottom Size put the origin at the top-left with y growing down, so vertex
            // positions are pixels.
            effect.Parameters["WorldViewProj"].SetValue(Matrix.CreateOrthographicOffCenter(0, Size, Size, 0, 0, 1));
            effect.Parameters["TextureWidth"].SetValue((float)Size);
            effect.Parameters["TextureHeight"].SetValue((float)Size);
            effect.Parameters["Texture"].SetValue(texture);
            setup?.Invoke(effect);

            // Strip order is bottom-left, top-left, bottom-right, top-right, so two triangles
            // cover the square. Texture (0, 0) is the top-left.
            var vertices = new[]
            {
                new VertexPositionColorTexture(new Vector3(0, Size, 0), color, new Vector2(0, 1)),
                new VertexPositionColorTexture(new Vector3(0, 0, 0), color, Vector2.Zero),
                new VertexPositionColorTexture(new Vector3(Size, Size, 0), color, Vector2.One),
                new VertexPositionColorTexture(new Vector3(Size, 0, 0), color, new Vector2(1, 0)),
            };
            using (var target = new RenderTarget2D(device, Size, Size))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                // Opaque blending writes the shader's colour and alpha as they are, without mixing
                // in the transparent clear.
                device.BlendState = BlendState.Opaque;
                device.DepthStencilState = DepthStencilState.None;
                device.RasterizerState = RasterizerState.CullNone;
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);
                }
                // The target is unbound before its pixels are read back and before the using block
                // disposes it.
                device.SetRenderTarget(null);
                var pixels = new Color[Size * Size];
                target.GetData(pixels);
                return pixels;
            }
        }

        private static Color At(Color[] pixels, int x, int y)
        {
            // Row-major: (10, 10) is index 10 × 64 + 10 = 650.
            return pixels[y * Size + x];
        }
    }
}
