/*
 * Builds the strip texture for a route path line: one row of pixel colors, repeated for each row
 * of the texture's height. The dash style sets the row width and which runs get the path color,
 * measured in multiples of the line height. Other pixels keep the default all-zero, transparent
 * Color. RouteTextureFactory picks this factory through FactoryRegistration for any
 * PathTextureInfo.
 */
using System;
using ContentManager.DataModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AlvoNo.Wayfinding.Routing.Textures
{
    public class LinePathTextureFactory : ITextureFactory
    {
        #region ITextureFactory Implementation

        public Texture2D CreateTexture(GraphicsDevice graphicsDevice, TextureInfo textureInfo)
        {
            var pathTextureInfo = textureInfo as PathTextureInfo;
            if (null == pathTextureInfo)
            {
                throw new ArgumentException(
                    string.Format("Invalid argument.  Expected an instance of type {0}.",
                        typeof (PathTextureInfo).Name), "textureInfo");
            }

            // A fully transparent path yields no texture, so callers receive null.
            if (pathTextureInfo.Color.A == 0)
            {
                return null;
            }

            Texture2D texture = null;
            var texWidth = 1;
            Color[] pixels = null;
            switch (pathTextureInfo.LineStyle)
            {
                // Solid: the row is as wide as the requested width, and every pixel is colored.
                case LineDashStyle.Solid:
                {
                    var divisions = textureInfo.Width;
                    texWidth = divisions;
                    pixels = new Color[texWidth];
                    SetArrayData(ref pixels, 0, texWidth, pathTextureInfo.Color);
                    break;
                }
                // Dashed, with h the height: 5h wide, a 3h dash and then a 2h gap. Height 4 gives
                // 20 pixels with 0 to 11 colored.
                case LineDashStyle.Dashed:
                {
                    var divisions = 5;
                    texWidth = pathTextureInfo.Height*divisions;
                    pixels = new Color[texWidth];
                    SetArrayData(ref pixels, 0, 3*pathTextureInfo.Height, pathTextureInfo.Color);
                    break;
                }
                // Dot: 3h wide, an h dot and then a 2h gap.
                case LineDashStyle.Dot:
                {
                    var divisions = 3;
                    texWidth = pathTextureInfo.Height*divisions;
                    pixels = new Color[texWidth];
                    SetArrayData(ref pixels, 0, pathTextureInfo.Height, pathTextureInfo.Color);
                    break;
                }
                // DashDot: 8h wide, with a 3h dash, a 2h gap, an h dot at 5h and a final 2h gap.
                // Height 2 gives 16 pixels with 0 to 5 and 10 to 11 colored.
                case LineDashStyle.DashDot:
                {
                    var divisions = 8;
                    texWidth = pathTextureInfo.Height*divisions;
                    pixels = new Color[texWidth];
                    SetArrayData(ref pixels, 0, 3*pathTextureInfo.Height, pathTextureInfo.Color);
                    SetArrayData(ref pixels, 5*pathTextureInfo.Height, pathTextureInfo.Height, pathTextureInfo.Color);
                    break;
                }
                // DashDotDot: 11h wide, with a 3h dash, then h dots at 5h and 8h, each followed by
                // a 2h gap.
                case LineDashStyle.DashDotDot:
                {
                    var divisions = 11;
                    texWidth = pathTextureInfo.Height*divisions;
                    pixels = new Color[texWidth];
                    SetArrayData(ref pixels, 0, 3*pathTextureInfo.Height, pathTextureInfo.Color);
                    SetArrayData(ref pixels, 5*pathTextureInfo.Height, pathTextureInfo.Height, pathTextureInfo.Color);
                    SetArrayData(ref pixels, 8*pathTextureInfo.Height, pathTextureInfo.Height, pathTextureInfo.Color);
                    break;
                }
            }

            // Any other style leaves pixels null, and no texture is made.
            if (texWidth >= 1 && pixels != null && pixels.Length >= 1)
            {
                texture = new Texture2D(graphicsDevice, texWidth, pathTextureInfo.Height);

                var fullTextureArray = CreateArrayWithRow(pathTextureInfo.Height, pixels);
                texture.SetData(fullTextureArray);
            }

            return texture;
        }

        /// <summary>
        /// Fills amount items from startIndex only when the whole range fits; a range that would
        /// overrun changes nothing rather than filling part of it.
        /// </summary>
        private static void SetArrayData<T>(ref T[] array, int startIndex, int amount, T val)
        {
            if (null != array)
            {
                var endIndex = startIndex + amount;
                if (startIndex >= 0 && endIndex <= array.Length)
                {
                    for (var i = startIndex; i < endIndex; ++i)
                    {
                        array[i] = val;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the row into a row-major array rows times: 2 rows of [a, b, c] give [a, b, c, a,
        /// b, c]. Returns null for no rows or an empty row.
        /// </summary>
        private static T[] CreateArrayWithRow<T>(int rows, T[] singleRow)
        {
            T[] fullArray = null;
            if (rows >= 1 && null != singleRow && singleRow.Length >= 1)
            {
                fullArray = new T[rows*singleRow.Length];
                for (var rowIndex = 0; rowIndex < rows; ++rowIndex)
                {
                    for (var colIndex = 0; colIndex < singleRow.Length; ++colIndex)
                    {
                        fullArray[singleRow.Length*rowIndex + colIndex] = singleRow[colIndex];
                    }
                }
            }

            return fullArray;
        }

        #endregion ITextureFactory Implementation

        #region Static Members

        public static LinePathTextureFactory Instance { get; } = new LinePathTextureFactory();

        /// <summary>
        /// Accepts any PathTextureInfo, whatever its line style or color.
        /// </summary>
        public static TextureFactoryRegistration FactoryRegistration { get; }
            = new TextureFactoryRegistration(Instance, textureInfo =>
            {
                var result = false;
                if (textureInfo is PathTextureInfo)
                {
                    result = true;
                }
                return result;
            });

        #endregion Static Members
    }
}
