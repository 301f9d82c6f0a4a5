// Stand-in for MonoGame's Android-only Texture2D.FromStream(GraphicsDevice, Android.Graphics.Bitmap): a texture
// holding the bitmap's pixels.
namespace Microsoft.Xna.Framework.Graphics
{
    public static partial class Texture2DAndroidExtensions
    {
        extension(Texture2D)
        {
            public static Texture2D FromStream(GraphicsDevice graphicsDevice, Android.Graphics.Bitmap bitmap)
            {
                int width = bitmap.Width, height = bitmap.Height;
                int[] argb = new int[width * height];
                bitmap.GetPixels(argb, 0, width, 0, 0, width, height);
                var colors = new Color[argb.Length];
                for (int i = 0; i < argb.Length; i++)
                {
                    int p = argb[i];
                    colors[i] = new Color((p >> 16) & 0xFF, (p >> 8) & 0xFF, p & 0xFF, (p >> 24) & 0xFF);
                }
                var texture = new Texture2D(graphicsDevice, width, height);
                texture.SetData(colors);
                return texture;
            }
        }
    }
}
