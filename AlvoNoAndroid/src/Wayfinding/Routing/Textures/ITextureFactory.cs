/*
 * Contract for building a `Texture2D` on a given graphics device from texture info.
 */
using Microsoft.Xna.Framework.Graphics;
namespace AlvoNo.Wayfinding.Routing.Textures
{
	public interface ITextureFactory
	{
		Texture2D CreateTexture(GraphicsDevice graphicsDevice, TextureInfo textureInfo);
	}
}
