/*
 * Converts points between device coordinates (screen), map pixel coordinates and actual
 * coordinates. Device and pixel space are linked linearly by the WindowBounds and ViewportBounds
 * rectangles. Pixel and actual space are linked by a per-axis scale, a translation between the two
 * origins and a rotation about the pixel origin, all set by Configure from a definition. The
 * combined methods chain the two mappings, so both the rectangles and the configuration must be in
 * place before conversions give meaningful results.
 */
using Microsoft.Xna.Framework;
using System;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// This object encapsulates the relationships between <b>device coordinates</b> that represent points
	/// in terms of real screen pixels, <b>pixel coordinates</b> of the map, and <b>actual coordinates</b>
	/// that represent points in some rectangular space of floating-point
	/// <see cref ="System.Double">double</see>-precision values.
	/// </summary>
	/// <remarks>
	/// This object uses <see cref="ZalvaTro.Base.PointD" /> to represent points in both device coordinates
	/// and pixel coordinates.
	/// </remarks>
	public class CoordinateSystem : System.ICloneable
	{

		public CoordinateSystem () : this (new CoordinateSystemDefinition())
		{
		}

		public CoordinateSystem (CoordinateSystemDefinition definition)
		{
			Configure(definition);
			// Both rectangles start at 1x1, so the width and height divisors in the device
			// mappings are nonzero until client code sets real bounds.
			WindowBounds = new RectangleI(0, 0, 1, 1);
			ViewportBounds = new RectangleI(0, 0, 1, 1);
		}

		#region Device Components

		public RectangleI WindowBounds { get; set; }
		public RectangleI ViewportBounds { get; set; }
		
		#endregion Device Components
		
		#region Pixel Components
		
		private PointI _originPixels;
		private PointD _originActual;
		private double _rotation;
		private PointD _scale;

		/// <summary>
		/// Actual units per map pixel on each axis; either axis may be negative, for example to
		/// flip Y.
		/// </summary>
		public PointD Scale { get { return _scale; } }
		
		#endregion Pixel Components

		#region Reversal Components

		/// <summary>
		/// A single-precision copy of the scale, recomputed only by Configure.
		/// </summary>
		private Microsoft.Xna.Framework.Vector2 _vectorScale;
		public Microsoft.Xna.Framework.Vector2 VectorScale { get { return _vectorScale; } }

		/// <summary>
		/// The smaller and larger of the two defining actual points on each axis.
		/// </summary>
		public double ActualLeft  { get; private set; }
		public double ActualRight { get; private set; }
		public double ActualTop   { get; private set; }
		public double ActualBottom{ get; private set; }

		#endregion Reversal Components
		

		
		public void Configure (CoordinateSystemDefinition definition)
		{
			if (definition == null)
				throw new ArgumentNullException ("definition");
			
			// Validate guarantees that the pixel coordinates differ (nonzero divisors below) and
			// that the actual coordinates differ by at least 1e-12 (nonzero scale).
			definition.Validate();
			
			_originPixels = definition.OriginPixels;
			_originActual = definition.OriginActual;
			_rotation = definition.Rotation;
			
			// Example: pixel origin (0,0) and scale point (100,100), actual origin (0,0) and scale
			// point (50,-200), gives a scale of (0.5,-2).
			_scale.X = (definition.ScalePointActual.X - _originActual.X) / (definition.ScalePointPixels.X - _originPixels.X);
			_scale.Y = (definition.ScalePointActual.Y - _originActual.Y) / (definition.ScalePointPixels.Y - _originPixels.Y);

			_vectorScale = new Microsoft.Xna.Framework.Vector2 ((float)_scale.X, (float)_scale.Y);

			// With origin actual X 10 and scale point X 4, Left is 4, and Right takes whichever of
			// the two values Left did not.
			ActualLeft   = (_originActual.X < definition.ScalePointActual.X) ? _originActual.X : definition.ScalePointActual.X;
			ActualTop    = (_originActual.Y < definition.ScalePointActual.Y) ? _originActual.Y : definition.ScalePointActual.Y;
			ActualRight  = (ActualLeft == _originActual.X) ? definition.ScalePointActual.X : _originActual.X;
			ActualBottom = (ActualTop == _originActual.Y) ? definition.ScalePointActual.Y : _originActual.Y;
		}
		
		
		
		#region Rotation Utilities
		
		/// <summary>
		/// Recomputed from _rotation, in radians, on every access.
		/// </summary>
		private double CosRotation { get { return Math.Cos (_rotation); } }
		private double SinRotation { get { return Math.Sin (_rotation); } }
		
		#endregion Rotation Utilities

		public PointI DeviceToPixels (PointI device)
		{
			// Scales the point's offset from the viewport origin by the window-to-viewport size
			// ratio, then adds the window origin.
			return new PointI
			{
				X = WindowBounds.X + MathUtil.MulDiv(device.X - ViewportBounds.X, WindowBounds.Width, ViewportBounds.Width),
				Y = WindowBounds.Y + MathUtil.MulDiv(device.Y - ViewportBounds.Y, WindowBounds.Height, ViewportBounds.Height)
			};
		}

		public RectangleI DeviceToPixels (RectangleI device)
		{
			PointI tl = DeviceToPixels (device.Location);
			// Uses the Right and Bottom corners, so the result's size is also scaled.
			PointI br = DeviceToPixels (new PointI(device.Right, device.Bottom));
			return RectangleI.FromLTRB(tl.X, tl.Y, br.X, br.Y);
		}

		public void PixelsToDevice (double pixelX, double pixelY, RectangleI windowBounds, out double deviceX, out double deviceY)
		{
			// Adds half a map pixel's width in device pixels so the result falls near the middle
			// of the device block. Example: viewport 800 wide, window 400 at X 0, pixel X 10 gives
			// 0 + 1 + 10*800/400 = 21.
			deviceX = ViewportBounds.X + HalfPixelWidth + (pixelX - windowBounds.X) * 
				ViewportBounds.Width / windowBounds.Width;
			deviceY = ViewportBounds.Y + HalfPixelHeight + (pixelY - windowBounds.Y) * 
				ViewportBounds.Height / windowBounds.Height;
		}

		public void PixelsToDevice (double pixelX, double pixelY, out double deviceX, out double deviceY)
		{
			PixelsToDevice (pixelX, pixelY, WindowBounds, out deviceX, out deviceY);
		}

		public RectangleI PixelsToDevice (RectangleI pixelP)
		{
			double left, top;
			double right, bottom;
			
			PixelsToDevice (pixelP.Location.X, pixelP.Location.Y, out left, out top);
			PixelsToDevice (pixelP.Right, pixelP.Bottom, out right, out bottom);
			// The int casts truncate the fractional parts.
			return RectangleI.FromLTRB((int)left, (int)top, (int)right, (int)bottom);
		}

		public PointD DeviceToActual (PointI device)
		{
			PointI pixelP = DeviceToPixels(device);
			// Passes through integer pixel coordinates, so any fraction of a map pixel is lost
			// before the actual conversion.
			return PixelsToActual((PointD)pixelP);
		}

		public PointI ActualToDevice (PointD actual)
		{
			double x, y;
			ActualToDevice(actual.X, actual.Y, out x, out y);
			return new PointI ((int)x, (int)y);
		}

		public Vector2 ZalvatroPointToVector2 (PointD pnt)
		{
			return new Vector2((float)pnt.X, (float)pnt.Y);
		}

		public void ActualToDevice (double actualX, double actualY, out double deviceX, out double deviceY)
		{
			double pixelsX, pixelsY;
			
			ActualToPixels (actualX, actualY, out pixelsX, out pixelsY);
			PixelsToDevice (pixelsX, pixelsY, out deviceX, out deviceY);
		}

		public void ActualToPixels (double actualX, double actualY, out double pixelsX, out double pixelsY)
		{
			PointD p = ActualToPixels (new PointD(actualX, actualY));
			pixelsX = p.X; 
			pixelsY = p.Y;
		}

		public Microsoft.Xna.Framework.Vector2 ActualToPixelsVector(Microsoft.Xna.Framework.Vector2 actualP)
		{
			return ActualToPixelsVector(new PointD(actualP.X, actualP.Y));
		}

		public Microsoft.Xna.Framework.Vector2 ActualToPixelsVector(PointD actualP)
		{
			PointD pnt = ActualToPixels(actualP);
			return ZalvatroPointToVector2(pnt);
		}

		public PointD ActualToPixels (PointD actualP)
		{				
			// Divides by the scale, rotates by _rotation, then translates to the pixel origin.
			// Example with no rotation, scale (0.5,-2), actual origin (0,0), pixel origin (10,20):
			// actual (5,-4) gives offsets (10,2) and pixel (20,22).
			double tempX = (actualP.X - _originActual.X) / _scale.X;
			double tempY = (actualP.Y - _originActual.Y) / _scale.Y;
			double tX = (tempX * CosRotation) - (tempY * SinRotation);
			double tY = (tempY * CosRotation) + (tempX * SinRotation);
			return new PointD(
				_originPixels.X + tX, 
				_originPixels.Y + tY
				);
		}

		public PointD PixelsToActual (PointD p)
		{
			double tempX = p.X - _originPixels.X;
			double tempY = p.Y - _originPixels.Y;
			// Rotates by minus _rotation, undoing the rotation in ActualToPixels, then applies the
			// scale, so pixel (20,22) in that example maps back to (5,-4).
			double t1 = (tempX * CosRotation) + (tempY * SinRotation);
			double t2 = (tempY * CosRotation) - (tempX * SinRotation);
			return new PointD
			{
				X = _originActual.X + (_scale.X * t1),
				Y = _originActual.Y + (_scale.Y * t2)
			};
		}

		/// <summary>
		/// Device pixels per map pixel on each axis.
		/// </summary>
		public PointD ZoomFactor 
		{ 
			get 
			{
				return new PointD(
					(double)ViewportBounds.Width / (double)WindowBounds.Width, 
					(double)ViewportBounds.Height / (double)WindowBounds.Height
					);
			} 
		}
		
		/// <summary>
		/// Finds the actual point that newCoordSystem places on the same map pixel that oldActualP
		/// occupies here.
		/// </summary>
		public PointD PreservePointPixelCoordinates (PointD oldActualP, CoordinateSystem newCoordSystem)
		{
			PointD pixelsP = ActualToPixels (oldActualP);
			return newCoordSystem.PixelsToActual(pixelsP);
		}
		
		public int HalfPixelHeight
		{
			get
			{
				// Half the device pixels per map pixel. It rounds up once the fraction passes 0.49
				// and returns 0 for a nonpositive window height. Example: viewport 600, window 400
				// gives 0.75, so 1; viewport 300 gives 0.375, so 0.
				double valueForInt = (WindowBounds.Height > 0) ? (double)ViewportBounds.Height / (WindowBounds.Height * 2) : 0;
				double truncatedValueForInt = Math.Truncate (valueForInt);
				double residualValue = valueForInt - truncatedValueForInt;
				
				int roundedValueForInt = Convert.ToInt32 (truncatedValueForInt);
				if (residualValue > 0.49)
					++roundedValueForInt;

				return roundedValueForInt;
			}
		}
		
		public int HalfPixelWidth
		{
			get
			{
				double valueForInt = (WindowBounds.Width > 0) ? (double)ViewportBounds.Width / (WindowBounds.Width * 2) : 0;
				double truncatedValueForInt = Math.Truncate (valueForInt);
				double residualValue = valueForInt - truncatedValueForInt;
				
				int roundedValueForInt = Convert.ToInt32 (truncatedValueForInt);
				if (residualValue > 0.49)
					++roundedValueForInt;

				return roundedValueForInt;
			}
		}

		#region  Support

		public override bool Equals (System.Object obj)
		{
			CoordinateSystem cs = obj as CoordinateSystem;
			if (cs == null)
				return false;
			
			if (this == obj)
				return true;
			
			// Compares the configured transform and both rectangles; the cached actual bounds and
			// vector scale are not compared.
			return
				(_originPixels.Equals (cs._originPixels)) && (_originActual.Equals (cs._originActual)) 
				&& (_rotation.Equals (cs._rotation)) && (_scale.Equals (cs._scale)) 
				&& (WindowBounds.Equals (cs.WindowBounds)) && (ViewportBounds.Equals (cs.ViewportBounds));
		}
		
		public override int GetHashCode ()
		{
			// Uses the same six values as Equals.
			return ContentManager.Util.HashHelper.GetHashCode(
				_originPixels, _originActual, _rotation, _scale, WindowBounds, ViewportBounds
				);
		}
		
		
		public object Clone ()
		{			
			// The actual bounds are copied along with the origin and scale.
			return new CoordinateSystem
			{
				_originPixels = this._originPixels,
				_originActual = this._originActual,
				_rotation = this._rotation,
				_scale = this._scale,
				_vectorScale = this._vectorScale,
				ActualLeft = this.ActualLeft,
				ActualRight = this.ActualRight,
				ActualTop = this.ActualTop,
				ActualBottom = this.ActualBottom,
				WindowBounds = this.WindowBounds,
				ViewportBounds = this.ViewportBounds
			};
		}
		
		#endregion Support
	}
}
