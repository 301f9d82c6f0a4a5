using System;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// This object is a container for the values necessary to build a 
	/// <see cref="ZalvaTro.Wayfinding.CoordinateSystem"/> object.
	/// </summary>
	/// <remarks>
	/// This object uses <see cref="ZalvaTro.Base.PointD" /> to represent points in actual coordinates
	/// and <see cref="ZalvaTro.Base.PointI" /> to represent points in pixel coordinates.
	/// 
	/// Note that this object does not contain rectangles like <see cref="CoordinateSystem.WindowBounds" />.
	/// Client code should change such properties directly on the <see cref="CoordinateSystem"/> object.
	/// </remarks>
	public class CoordinateSystemDefinition : System.ICloneable
	{
		public CoordinateSystemDefinition ()
		{
		}

		public PointI OriginPixels { get; set; } = new PointI(0, 0);
		public PointI ScalePointPixels { get; set; } = new PointI(100, 100);
		
		public PointD OriginActual { get; set; } = new PointD(0, 0);
		public PointD ScalePointActual { get; set; } = new PointD(100, 100);
		
		public double Rotation { get; set; }

		#region Rotation utilities

		/// <summary>
		/// Rotates a point around <see cref="OriginPixels"/>.
		/// </summary>
		public PointD Rotate (PointD p)
		{
			return Rotate (p, Rotation);
		}

		public PointD Unrotate (PointD p)
		{
			return Rotate (p, -Rotation);
		}

		private PointD Rotate (PointD p, double angle)
		{
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);

			double x = p.X - OriginPixels.X;
			double y = p.Y - OriginPixels.Y;
			
			return new PointD 
			{ 
				X = OriginPixels.X + (x * cos) + (y * sin),
				Y = OriginPixels.Y + (y * cos) - (x * sin),
			};
		}

		#endregion Rotation utilities

		/// <summary>
		/// The coordinate systems divide by these differences when computing scale, so each axis
		/// needs distinct reference points; actual values closer than 1e-12 count as equal.
		/// </summary>
		public void Validate ()
		{
			if (OriginPixels.X == ScalePointPixels.X || OriginPixels.Y == ScalePointPixels.Y)
				throw new System.InvalidOperationException ("Both coordinates of pixel points must be different values.");

			if (Math.Abs (OriginActual.X - ScalePointActual.X) < 1e-12 ||
				Math.Abs (OriginActual.Y - ScalePointActual.Y) < 1e-12
			   )
				throw new System.InvalidOperationException ("Both coordinates of real-world points must be different values.");
		}

		#region Support

		public override bool Equals (System.Object obj)
		{
			CoordinateSystemDefinition other = obj as CoordinateSystemDefinition;
			if (other == null)
				return false;
			
			if (this == obj)
				return true;

			// Points are compared with ==, which may compare by reference if the point types do
			// not override that operator.
			return (
				(OriginPixels == other.OriginPixels) && (Rotation == other.Rotation) &&
				(ScalePointPixels == other.ScalePointPixels) && (OriginActual == other.OriginActual) && 
				(ScalePointActual == other.ScalePointActual)
				);
		}

		public override int GetHashCode ()
		{
			return ContentManager.Util.HashHelper.GetHashCode(
				OriginPixels, Rotation, ScalePointPixels, OriginActual, 
				ScalePointActual
				);
		}

		public object Clone ()
		{
			return new CoordinateSystemDefinition
			{
				OriginPixels = this.OriginPixels,
				Rotation = this.Rotation,
				ScalePointPixels = this.ScalePointPixels,
				OriginActual = this.OriginActual,
				ScalePointActual = this.ScalePointActual
			};
		}

		#endregion Support
	}
}
