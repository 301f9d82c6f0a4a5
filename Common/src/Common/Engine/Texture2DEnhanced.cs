/*
 * Lets a wrapper be passed wherever a Texture2D is expected, through the implicit conversion,
 * while keeping the image's own width and height beside it. Nothing here checks that the two sizes
 * match.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAVector2 = Microsoft.Xna.Framework.Vector2;

namespace Common.Engine
{
    /// <summary>
    /// Composite class that stores a Texture2D
    /// plus the actual dimensions of the image, regardless of the Texture2D's current frame size.
    /// </summary>
    public class Texture2DEnhanced
    {
        protected Texture2D _WrappedTexture2D = null;


        protected int _TrueImageWidth = 0;
        public int TrueImageWidth
        {
            get
            {
                return _TrueImageWidth;
            }
        }

        protected int _TrueImageHeight = 0;
        public int TrueImageHeight
        {
            get
            {
                return _TrueImageHeight;
            }
        }
        /// <summary>
        /// Builds a new Point from the two stored sizes on each read.
        /// </summary>
        public Point TrueImageDimensions
        {
            get { return new Point(_TrueImageWidth, _TrueImageHeight); }
        }


        /// <summary>
        /// Stores the texture and sizes as given; a null texture is accepted.
        /// </summary>
        public Texture2DEnhanced(Texture2D wrappedTexture2D, int trueImageWidth, int trueImageHeight)
        {
            _WrappedTexture2D = wrappedTexture2D;
            _TrueImageWidth   = trueImageWidth;
            _TrueImageHeight  = trueImageHeight;
        }

        /// <summary>
        /// Converting a null wrapper yields a null Texture2D instead of throwing.
        /// </summary>
        public static implicit operator Texture2D(Texture2DEnhanced t2DEnhanced)
        {
            return t2DEnhanced?._WrappedTexture2D;
        }

        public Texture2D Texture2D
        {
            get { return _WrappedTexture2D; }
        }
    }
}
