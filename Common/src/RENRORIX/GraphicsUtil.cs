/*
 * Creates RenderTarget2D surfaces on the engine's graphics device with no mipmaps and no depth
 * buffer.
 */
using Microsoft.Xna.Framework.Graphics;

namespace RENRORIX
{
    public static class GraphicsUtil
    {
		public static RenderTarget2D CreateRenderTarget(ushort width, ushort height)
		{
			return CreateRenderTarget(width, height);
		}
		/// <summary>
		/// Uses the current display mode's surface format when the caller does not give one.
		/// </summary>
		public static RenderTarget2D CreateRenderTarget(RENRORIXGameEngine Engine, int Width, int Height)
		{
			return CreateRenderTarget(Engine, Width, Height, Engine.GraphicsDevice.DisplayMode.Format);
		}
		public static RenderTarget2D CreateRenderTarget(RENRORIXGameEngine Engine, int Width, int Height, SurfaceFormat Format)
		{
			// Create a render target
			return new RenderTarget2D(Engine.GraphicsDevice, Width, Height, false, Format, DepthFormat.None);
		}
	}
}
