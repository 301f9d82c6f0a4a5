/*
 * Creates square marker textures for route path points as bordered rectangles, with square corners
 * for RoundedRectangle or corners of half the side for Ellipse. RouteTextureFactory picks it for a
 * ShapeTextureInfo whose Shape is not None.
 */
using System;
using ContentManager.DataModel.Wayfinding;
using Common.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AlvoNo.Wayfinding.Routing.Textures
{
    /// <summary>
    ///     Exposes public static methods that creates shaped textures.
    /// </summary>
    public class ShapeTextureFactory : ITextureFactory
    {
        #region ITextureFactory Implementation

        public Texture2D CreateTexture(GraphicsDevice graphicsDevice, TextureInfo textureInfo)
        {
            var shapeTextureInfo = textureInfo as ShapeTextureInfo;
            if (null == shapeTextureInfo)
            {
                throw new ArgumentException(
                    string.Format("Invalid argument.  Expected an instance of type {0}.",
                        typeof (ShapeTextureInfo).Name), "textureInfo");
            }

            // Returns no texture only when the fill is transparent and the frame is missing or
            // also transparent; a transparent fill with a visible frame still yields a texture.
            if (shapeTextureInfo.Color.A == 0)
            {
                if (shapeTextureInfo.FrameThickness <= 0
                    || (shapeTextureInfo.FrameThickness > 0 && shapeTextureInfo.FrameColor.A == 0))
                {
                    return null;
                }
            }

            Texture2D texture = null;

            // The side is the size plus one frame thickness, and Height is not used: size 20 with
            // frame 3 gives 23 by 23.
            var totalWidth = shapeTextureInfo.Width + shapeTextureInfo.FrameThickness;

            if (shapeTextureInfo.Shape == MarkerShape.RoundedRectangle)
            {
                texture = RoundedRectangle.CreateBorderedRectangle(graphicsDevice, totalWidth, totalWidth, 0,
                    shapeTextureInfo.FrameThickness, shapeTextureInfo.FrameColor, shapeTextureInfo.Color);
            }
            else if (shapeTextureInfo.Shape == MarkerShape.Ellipse)
            {
                // Integer half of the side: 23 gives a corner radius of 11.
                var cornerRadius = totalWidth/2;
                texture = RoundedRectangle.CreateBorderedRectangle(graphicsDevice, totalWidth, totalWidth, cornerRadius,
                    shapeTextureInfo.FrameThickness, shapeTextureInfo.FrameColor, shapeTextureInfo.Color);
            }

            // Any other shape, None included, returns null.
            return texture;
        }

        #endregion ITextureFactory Implementation

        #region Static Members

        public static ShapeTextureFactory Instance { get; } = new ShapeTextureFactory();

        public static TextureFactoryRegistration FactoryRegistration { get; }
            = new TextureFactoryRegistration(Instance, textureInfo =>
            {
                var result = false;
                var shapeTextureInfo = textureInfo as ShapeTextureInfo;
                // None is excluded here, so RouteTextureFactory never sends it to this factory.
                if (null != shapeTextureInfo && shapeTextureInfo.Shape != MarkerShape.None)
                {
                    result = true;
                }
                return result;
            });

        #endregion Static Members
    }
}
