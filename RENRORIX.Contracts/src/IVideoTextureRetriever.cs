using Microsoft.Xna.Framework.Graphics;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Supplies the latest decoded video frame as a texture.
    /// </summary>
    public interface IVideoTextureRetriever
    {
        Texture2D GetCurrentVideoTexture();
    }
}
