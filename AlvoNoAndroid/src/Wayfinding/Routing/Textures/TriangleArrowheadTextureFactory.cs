/*
 * Draws a triangular arrowhead into a Width by Height pixel array. Its rows grow from the left
 * edge toward the vertical middle and shrink after it, giving a flat left side and a tip at the
 * right middle. An open arrowhead then paints a smaller transparent triangle over the filled one.
 * RouteTextureFactory picks this factory for any ArrowheadTextureInfo.
 */
using System;
using Common.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AlvoNo.Wayfinding.Routing.Textures
{
    /// <summary>
    ///     Exposes public static methods that creates triangle arrowhead textures.
    /// </summary>
    public class TriangleArrowheadTextureFactory : ITextureFactory
    {
        #region ITextureFactory Implementation

        public Texture2D CreateTexture(GraphicsDevice graphicsDevice, TextureInfo textureInfo)
        {
            var arrowheadTextureInfo = textureInfo as ArrowheadTextureInfo;
            if (null == arrowheadTextureInfo)
            {
                throw new ArgumentException(
                    string.Format("Invalid argument.  Expected an instance of type {0}.",
                        typeof (ArrowheadTextureInfo).Name), "textureInfo");
            }

            // A transparent fill yields no texture, even for an open arrowhead.
            if (arrowheadTextureInfo.Color.A == 0)
            {
                return null;
            }

            var texture = new Texture2D(graphicsDevice, arrowheadTextureInfo.Width, arrowheadTextureInfo.Height);
            // The array starts all transparent, and the full triangle is painted in first.
            var triangle = new Color[arrowheadTextureInfo.Width*arrowheadTextureInfo.Height];
            FillEntireTriangle(ref triangle, arrowheadTextureInfo.Width, arrowheadTextureInfo.Height, arrowheadTextureInfo.Color);

            if (arrowheadTextureInfo.Open)
            {
                // The hollow is cut only for a nonzero frame thinner than the height.
                if (arrowheadTextureInfo.FrameThickness != 0 &&
                    arrowheadTextureInfo.FrameThickness < arrowheadTextureInfo.Height)
                {
                    // The inner triangle is scaled by 1 − 2·frame/height. For example, a 20×20 arrow
                    // with frame 3 gets a 14×14 hollow at the base.
                    var widthReduction =
                        1f - (float) (arrowheadTextureInfo.FrameThickness*2)/(float) arrowheadTextureInfo.Height;
                    // A frame of half the height or more gives zero size, so nothing is cleared:
                    // height 20 with frame 12 gives 1 − 1.2, clamped to 0.
                    widthReduction = widthReduction > 0 ? widthReduction : 0f;
                    FillTriangle(ref triangle, arrowheadTextureInfo.Width, arrowheadTextureInfo.Height,
                        (int)(arrowheadTextureInfo.Width * widthReduction), (int)(arrowheadTextureInfo.Height * widthReduction), Color.Transparent);
                }
            }

            texture.SetData(triangle);

            return texture;
        }

        private void FillEntireTriangle(ref Color[] triangle, int fillwidth, int fillHeight, Color color)
        {
            FillTriangle(ref triangle, fillwidth, fillHeight, fillwidth, fillHeight, color);
        }

        private void FillTriangle(ref Color[] triangle, int arrayWidth, int arrayHeight, int fillwidth, int fillHeight, Color color)
        {
            // Nothing is painted unless the array matches arrayWidth by arrayHeight and can hold
            // the fill.
            if (null != triangle && triangle.Length != 0 &&
                triangle.Length == arrayWidth*arrayHeight &&
                triangle.Length >= fillwidth*fillHeight)
            {
                // Centers the fill vertically: a 20-high array with a 14-high fill starts at row
                // 3.
                var rowStart = (arrayHeight - fillHeight)/2;
                // Width added per row from the edge toward the middle. A fill height under 2
                // uses the full fill width.
                var mult = fillHeight/2 == 0 ? fillwidth : fillwidth/(fillHeight/2);
                // mult is zero when the fill is narrower than half its height, for example width 4
                // and height 20; it becomes 1, so rows still grow and are clamped at the fill
                // width.
                if (mult == 0)
                {
                    mult = 1;
                }

                for (var rowIndex = rowStart; rowIndex < rowStart + fillHeight; rowIndex++)
                {
                    // Rows before the middle grow and the rest shrink: for 20 by 20, mult is 2, so
                    // row 0 fills 2 pixels, rows 9 and 10 fill 20 and row 19 fills 2.
                    var pixelsToFill = rowIndex < rowStart + (fillHeight/2)
                        ? (rowIndex - rowStart + 1)*mult
                        : (rowStart + fillHeight - rowIndex)*mult;

                    if (pixelsToFill > fillwidth)
                    {
                        pixelsToFill = fillwidth;
                    }

                    for (var colIndex = 0; colIndex < pixelsToFill; ++colIndex)
                    {
                        // Fills always start at column 0 of the row.
                        triangle[rowIndex*arrayWidth + colIndex] = color;
                    }
                }
            }
        }

        #endregion ITextureFactory Implementation

        #region Static Members

        public static TriangleArrowheadTextureFactory Instance { get; } = new TriangleArrowheadTextureFactory();

        public static TextureFactoryRegistration FactoryRegistration { get; } =
            new TextureFactoryRegistration(Instance, textureInfo =>
            {
                var result = false;
                if (textureInfo is ArrowheadTextureInfo)
                {
                    result = true;
                }

                return result;
            });

        #endregion Static Members
    }
}
