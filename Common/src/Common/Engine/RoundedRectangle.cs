/*
 * Builds Texture2D images of rectangles with rounded corners, filled with one color or framed by a
 * border of another. CreateRectangleArray makes the pixel array with pixels outside the corner
 * arcs made transparent, and both public methods upload it with SetData. CreateBorderedRectangle
 * lays a smaller rounded array in the fill color over a border-colored one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Common.Engine
{
	public class RoundedRectangle
	{
		/// <summary>
		/// Returns null unless width and height are both above 1 and a device is given. Transparent
		/// pixels of the inner array are not copied, so its cut corners keep the border color.
		/// </summary>
		public static Texture2D CreateBorderedRectangle(GraphicsDevice _GraphicsDevice, int width, int height, int radius, int borderSize, Color borderColor, Color fillColor)
		{
			// create the base rectangle, where the border will be.
			Texture2D rectTex = null;
			bool success = false;
			if(width > 1 && height > 1 && _GraphicsDevice != null)
			{
				rectTex = new Texture2D(_GraphicsDevice, width, height);
				Color[] colors = CreateRectangleArray(width, height, radius, borderColor);

				if (borderColor != fillColor)
				{
					// make a smaller cutout for the filled in portion
					int fillWidth = width - borderSize * 2, fillHeight = height - borderSize * 2;
					// An odd border takes one more pixel off each fill dimension. Width 20 with
					// border 3 gives 14, then 13, so the fill covers columns 3 to 15 and leaves 3
					// border pixels on the left and 4 on the right.
					if (borderSize % 2 == 1)
					{
						fillWidth--;
						fillHeight--;
					}
					Color[] fillColors = CreateRectangleArray(fillWidth, fillHeight, radius, fillColor);

					// replace the colors of the outer rectangle with the inner one.
					if (colors != null && fillColors != null)
					{
						for (int i = borderSize; i < fillWidth + borderSize; i++)
						{
							for (int j = borderSize; j < fillHeight + borderSize; j++)
							{
								// Inner pixel (i - borderSize, j - borderSize) maps to outer pixel
								// (i, j); both arrays are row-major.
								if (fillColors[i - borderSize + ((j - borderSize) * fillWidth)].A != 0)
								{
									colors[i + (width * j)] = fillColors[i - borderSize + ((j - borderSize) * fillWidth)];
								}

							}

						}
					}

				}
				
				if (colors != null)
				{
					rectTex.SetData(colors);
					success = true;
				}


			}
			if (!success)
			{
				rectTex = null;
				
			}
			

			return rectTex;
		}

		private static Color[] CreateRectangleArray(int width, int height, int radius, Color rectColor)
		{
			if (width < 1)
				return null;
			if (height < 1)
				return null;

			// curvedPixelBorder is the maximum amount of pixels from the corner that is check for curvature in every direction
			// it's 2 for even width textures and 1 for odd.
			int curvedPixelBorder = 2;
			// This offset shifts the centers of the right and bottom arcs; it is chosen from width
			// alone and used for both.
			if (width % 2 == 1)
			{
				curvedPixelBorder = 1;
			}
			

			Color[] colors = new Color[width * height];
			for (int i = 0; i < width * height; i++)
			{
				colors[i] = rectColor;
			}

			// The radius is clamped to half the smaller side: width 10 and height 6 with radius 8
			// give 3.
			if (radius > width / 2)
				radius = width / 2;
			if (radius > height / 2)
				radius = height / 2;

			if (radius > 0)
			{
                //top left corner
                Vector2 corner = new Vector2(radius, radius);
				for (int i = 0; i < radius; i++)
				{
					for (int j = 0; j < radius; j++)
					{
						// A corner pixel farther than radius from the arc center loses only its
						// alpha and keeps its color values. With radius 3 the top-left center is
						// (3,3): pixel (0,0) is about 4.24 away and becomes transparent, while
						// (1,1), about 2.83 away, stays.
						if (Vector2.Distance(corner, new Vector2(i, j)) > radius)
						{
							colors[i + (width * j)].A = 0;
						}

						

					}
				}
                //top right corner
				corner = new Vector2(width - radius - curvedPixelBorder, radius);
				for (int i = Math.Max(0, width - radius - curvedPixelBorder); i < width; i++)
				{
					for (int j = 0; j < radius; j++)
					{
						if (Vector2.Distance(corner, new Vector2(i, j)) > radius)
						{
							colors[i + (width * j)].A = 0;
						}

						

					}
				}

                //bottom left corner
				corner = new Vector2(radius, height - radius - curvedPixelBorder);
				for (int i = 0; i < radius; i++)
				{
					for (int j = Math.Max(0, height - radius - curvedPixelBorder); j < height; j++)
					{
						if (Vector2.Distance(corner, new Vector2(i, j)) > radius)
						{
							colors[i + (width * j)].A = 0;
						}

						

					}
				}

                //bottom right corner
				corner = new Vector2(width - radius - curvedPixelBorder, height - radius - curvedPixelBorder);
				for (int i = Math.Max(0, width - radius - curvedPixelBorder); i < width; i++)
				{
					for (int j = Math.Max(0, height - radius - curvedPixelBorder); j < height; j++)
					{
						if (Vector2.Distance(corner, new Vector2(i, j)) > radius)
						{
							colors[i + (width * j)].A = 0;
						}

						

					}
				}
			}
			return colors;
		}

        /// <summary>
        /// Unlike CreateBorderedRectangle, it checks neither the sizes nor the device and never
        /// returns null.
        /// </summary>
        public static Texture2D CreateRectangle(GraphicsDevice _GraphicsDevice, int width, int height, int radius, Color rectColor)
        {
            Texture2D rectangle = new Texture2D(_GraphicsDevice, width, height);
            Color[] colors = CreateRectangleArray(width, height, radius, rectColor);
            rectangle.SetData(colors);
            return rectangle;
        }
	}
}
