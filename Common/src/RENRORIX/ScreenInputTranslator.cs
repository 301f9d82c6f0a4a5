using log4net;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RENRORIX
{
	/// <summary>
	/// Turns raw touch positions into coordinates from 0 to 1 on the virtual screen, for each of
	/// the four screen rotations.
	/// </summary>
	internal class ScreenInputTranslator
	{
		/// <summary>
		/// Enumerates possible rotation amounts of4 screen input coordinates that can be input
		/// </summary>
		public enum ScreenRotation
		{
			/// <summary>
			/// The screen is not rotated from its default portrait, landscape, or other starting orientation
			/// </summary>
			Normal = 0,
			/// <summary>
			/// The screen is rotated 90 degrees clockwise agreeing with increasing rotation direction of the device (ie portrait to landscape)
			/// </summary>
			Clockwise90 = 1, 
			/// <summary>
			/// The screen is rotated 180 degrees; no effect on portrait/landscape but does affect input coordinates.
			/// </summary>
			Clockwise180 = 2,
			/// <summary>
			/// The inverse of 90 degrees CW (ie 90 degrees CCW)
			/// </summary>
			Clockwise270 = 3,

		}

		/// <summary>
		/// A public accessor to enable external readers to look at the rotation of the screen
		/// </summary>
		public ScreenRotation Rotation;

		/// <summary>
		/// Internal state objects
		/// </summary>
		private double _WidthUnit; //since x vector examples (w) need their natural divisor (h) 
		/// <summary>
		/// The two units are reciprocals of the device sides. The constructor assigns width and
		/// height to them in a way that depends on the rotation.
		/// </summary>
		private double _HeightUnit; //since y vector examples (h) need their natural divisor (w))

		/// <summary>
		/// A private constructor used to build a temporary rotational object with no reference to a device
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="rot"></param>
		private ScreenInputTranslator(uint width, uint height, ScreenRotation rot)
		{
			Rotation = rot;
			// Normal and 180 use the reciprocal of height for the width unit, and 90 and 270 use
			// the reciprocal of width. Translate swaps which unit it applies to match.
			switch (Rotation)
			{
				case ScreenRotation.Normal:
					_WidthUnit = 1.0 / (height);
					_HeightUnit = 1.0 / (width);
					break;
				case ScreenRotation.Clockwise90:
					_WidthUnit = 1.0 / (width);
					_HeightUnit = 1.0 / (height);
					break;
				case ScreenRotation.Clockwise180:
					_WidthUnit = 1.0 / (height);
					_HeightUnit = 1.0 / (width);
					break;
				case ScreenRotation.Clockwise270:
					_WidthUnit = 1.0 / (width);
					_HeightUnit = 1.0 / (height);
					break;
			}
		}

		

		/// <summary>
		/// Transform a device x and y into an x,y coordinate on the virtual screen, depending on Rotation.
		/// 
		/// Each component is normalized to the range [0, 1.0], so the returned x,y coordinates are themselves NORMALIZED.  Multiply these
		/// numbers by the dimensions of the virtual screen.
		/// </summary>
		/// <param name="xpos">X coordinate within the 2D space of the prior space</param>
		/// <param name="ypos">Y coordinate within the 2D space of the prior space</param>
		private Vector2 Translate( int xpos, int ypos)
		{
			var transformed = default(Vector2);

			// Rotated cases flip an axis with 1 minus the value. Example at 180: x=0 maps to 1,
			// and x equal to the full side maps to 0.
			switch (Rotation)
			{
				case ScreenRotation.Normal:
					transformed.X = (float)(xpos * _WidthUnit);
					transformed.Y = (float)(ypos * _HeightUnit);
					break;
				case ScreenRotation.Clockwise90:
					transformed.X = (float)(xpos * _HeightUnit);
					transformed.Y = (float)(1 - ypos * _WidthUnit); //invert axis
					break;
				case ScreenRotation.Clockwise180:
					transformed.X = (float)(1 - xpos * _WidthUnit); //invert 2D axis
					transformed.Y = (float)(1 - ypos * _HeightUnit); //invert 2D axis
					break;
				case ScreenRotation.Clockwise270:
					transformed.X = (float)(1 - xpos * _HeightUnit); //invert axis
					transformed.Y = (float)( ypos * _WidthUnit);
					break;
			}

			return transformed;
		}
	}
}
