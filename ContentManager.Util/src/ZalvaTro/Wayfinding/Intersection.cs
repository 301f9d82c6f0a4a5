using System;
using ContentManager.Util;

namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// The intersection contains an intersection point, which lies on two paths at the specified segments.
	/// </summary>
	public class Intersection
	{
		public Intersection(MapLocation vertex, Path path1, Segment segment1, Path path2, Segment segment2)
		{
			if (vertex == null) { throw new ArgumentNullException("vertex"); }
			if (path1 == null) { throw new ArgumentNullException("path1"); }
			if (segment1 == null) { throw new ArgumentNullException("segment1"); }
			if (path2 == null) { throw new ArgumentNullException("path2"); }
			if (segment2 == null) { throw new ArgumentNullException("segment2"); }

			Vertex = vertex;
			Path1 = path1;
			Segment1 = segment1;
			Path2 = path2;
			Segment2 = segment2;
		}

		public readonly MapLocation Vertex;
		public readonly Path Path1;
		public readonly Path Path2;
		public readonly Segment Segment1;
		public readonly Segment Segment2;

		public override bool Equals(object obj)
		{
			var that = obj as Intersection;
			return that != null && EqualsExactly(that);
		}

		/// <summary>
		/// Determines whether exactly the same.
		/// </summary>
		/// <seealso cref="Matches"/>
		private bool EqualsExactly(Intersection that)
		{
			return Path1.Equals(that.Path1) &&
			       Segment1.Equals(that.Segment1) &&
			       Path2.Equals(that.Path2) &&
			       Segment2.Equals(that.Segment2);
		}

		/// <summary>
		/// Determines whether exactly opposite.
		/// </summary>
		/// <seealso cref="Matches"/>
		private bool EqualsOpposite(Intersection that)
		{
			return Path1.Equals(that.Path2) &&
			       Segment1.Equals(that.Segment2) &&
			       Path2.Equals(that.Path1) &&
			       Segment2.Equals(that.Segment1);
		}

		/// <summary>
		/// Whether  the subject intersection is equal to or opposite the given intersection.
		/// </summary>
		/// <remarks>
		/// Returns true when either:
		/// <list type="bullet">
		/// <item>the subject Path1 equals the given Path1 and the subject Path2 equals the given Path2</item>
		/// <item>the subject Path1 equals the given Path2 and the subject Path2 equals the given Path1</item>
		/// </list>
		/// </remarks>
		/// <seealso cref="EqualsExactly"/>
		/// <seealso cref="EqualsOpposite"/>
		public bool Matches(Intersection that)
		{
			// Order-free match: A×B is the same crossing as B×A.
			return EqualsExactly(that) || EqualsOpposite(that);
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(Path1, Segment1, Path2, Segment2);
		}

		public override string ToString()
		{
			return Path1.Name + " and " + Path2.Name + " at (" + Vertex + ")";
		}
	}
}
