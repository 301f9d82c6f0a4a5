using ContentManager.Util;
using ZalvaTro.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// The intersection contains an intersection point, which lies on two paths at the specified segments.
	/// </summary>
	[Serializable]
	public class IntersectionRef : ICloneable
	{
		public IntersectionRef()
		{
			ClearIndeces();
		}

		public IntersectionRef(MapLocation vertex, int path1Index, int segment1Index, int path2Index, int segment2Index)
		{
			if (vertex == null) { throw new ArgumentNullException("vertex"); }

			Path1Index = path1Index;
			Segment1Index = segment1Index;
			Path2Index = path2Index;
			Segment2Index = segment2Index;
			Vertex = vertex;
		}

		/// <summary>
		/// Creates a representation of the given Intersection in terms of indeces into the given paths sequence.
		/// </summary>
		public IntersectionRef(Intersection x, IEnumerable<Path> paths)
		{
			if (paths == null) { throw new ArgumentNullException("paths"); }

			if (x == null) { throw new ArgumentNullException("x"); }

			ClearIndeces();
			Vertex = x.Vertex;
			var pi = 0;
			foreach (var p in paths) {
				if ((Path1Index < 0) && (p == x.Path1)) {
					Path1Index = pi;
					Segment1Index = p.IndexOfSegment(x.Segment1);
				}

				if ((Path2Index < 0) && (p == x.Path2)) {
					Path2Index = pi;
					Segment2Index = p.IndexOfSegment(x.Segment2);
				}
				
				// Stops early once both are found. When Path1 and Path2 are the same object, both
				// indices take the same position.
				if (Path1Index >= 0 && Path2Index >= 0) { break; }

				++pi;
			}
		}

		private void ClearIndeces()
		{
			Path1Index = Path2Index = Segment1Index = Segment2Index = -1;
		}

		#region Public properties

		/// <summary>
		/// Gets whether this intersection is valid.
		/// </summary>
		/// <remarks>
		/// True when Vertex is not null and Path1Index, Segment1Index, Path2Index, and Segment2Index are all greater than or equal to zero.
		/// </remarks>
		public virtual bool IsValid => (Vertex != null) && (Path1Index >= 0) && (Path2Index >= 0) && (Segment1Index >= 0) && (Segment2Index >= 0);

		/// <summary>
		/// Gets or sets the intersection point.
		/// </summary>
		public virtual MapLocation Vertex { get; set; }

		/// <summary>
		/// Index: the path which intersects the second path (at the point specified by this <see cref="IntersectionRef"/>)
		/// </summary>
		public virtual int Path1Index { get; set; }

		/// <summary>
		/// Index: the path which intersects the first path (at the point specified by this <see cref="IntersectionRef"/>)
		/// </summary>
		public virtual int Path2Index { get; set; }

		/// <summary>
		/// Index into the Path1 segment array, which is the segment of Path1 which intersects Path2.
		/// </summary>
		public virtual int Segment1Index { get; set; }

		/// <summary>
		/// Index into the Path2 segment array, which is the segment of Path2 which intersects Path1.
		/// </summary>
		public virtual int Segment2Index { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the Intersection object produced by dereferencing this intersection ref's indeces into the given paths sequence.
		/// </summary>
		/// <param name="paths">IEnumerable of paths.</param>
		/// <returns>The dereferenced intersection.</returns>
		public virtual Intersection Deref(IEnumerable<Path> paths)
		{
			// ElementAt and array indexing throw when the stored indices are outside the given
			// paths.
			if (!IsValid) { throw new InvalidOperationException("Attempted to dereference an invalid intersection ref."); }

			var path1 = paths.ElementAt(Path1Index);
			var segment1 = path1.Segments[Segment1Index];
			var path2 = paths.ElementAt(Path2Index);
			var segment2 = path2.Segments[Segment2Index];
			return new Intersection(Vertex, path1, segment1, path2, segment2);
		}

		/// <summary>
		/// Equivalent to calling <c>new IntersectionRef(this.Deref(srcPaths), destPaths)</c>.
		/// </summary>
		/// <returns>A new intersection ref for the given destination paths.</returns>
		/// <param name="srcPaths">Source paths.</param>
		/// <param name="destPaths">Destination paths.</param>
		public virtual IntersectionRef Reref(IEnumerable<Path> srcPaths, IEnumerable<Path> destPaths)
		{
			return new IntersectionRef(Deref(srcPaths), destPaths);
		}

		/// <summary>
		/// Returns wether this intersection ref includes the specified path and segment.
		/// </summary>
		/// <param name="pathIndex">Path index.</param>
		/// <param name="segmentIndex">Segment index.</param>
		public virtual bool Contains(int pathIndex, int segmentIndex)
		{
			return ((Path1Index == pathIndex) && (Segment1Index == segmentIndex)) || ((Path2Index == pathIndex) && (Segment2Index == segmentIndex));
		}

		/// <summary>
		/// Reports whether two intersections represent the same place and have the same vertex pathways.
		/// </summary>
		/// <remarks>
		/// This function returns <c>true</c> when:
		/// <list type="bullet">
		/// <item>The vertices are <see cref="MapLocation.IsSamePlace"/>.</item>
		/// <item><see cref="PathsAndSegmentsMatch"/></item>
		/// </list>
		/// </remarks>
		/// <param name="that">The that.</param>
		public virtual bool IsSamePlace(IntersectionRef that)
		{
			return PathsAndSegmentsMatch(that) && VerticesMatch(that);
		}

		/// <summary>
		/// Ignores the vertex and accepts either path order. Graph uses this with a floor and zone
		/// check to move annotations onto crossings it computes.
		/// </summary>
		public bool PathsAndSegmentsMatch(IntersectionRef that)
		{
			return PathsAndSegmentsMatchExactly(that) || PathsAndSegmentsMatchOpposite(that);
		}

		private bool PathsAndSegmentsMatchExactly(IntersectionRef that)
		{
			return Path1Index == that.Path1Index &&
			       Segment1Index == that.Segment1Index &&
			       Path2Index == that.Path2Index &&
			       Segment2Index == that.Segment2Index;
		}

		private bool PathsAndSegmentsMatchOpposite(IntersectionRef that)
		{
			return Path1Index == that.Path2Index &&
			       Segment1Index == that.Segment2Index &&
			       Path2Index == that.Path1Index &&
			       Segment2Index == that.Segment1Index;
		}

		public bool VerticesMatch(IntersectionRef that)
		{
			// When Vertex is set and that.Vertex is null, IsSamePlace throws.
			return Vertex == null ? that.Vertex == null : that != null && Vertex.IsSamePlace(that.Vertex);
		}

		/// <summary>
		/// Returns whether the specified Intersection was successfully converted to a <see cref="IntersectionRef"/>.
		/// </summary>
		/// <param name="x">The Intersection to be converted.</param>
		/// <param name="paths">Path candidates.</param>
		/// <param name="result">The resulting IntersectionRef when conversion was successful, otherwise null.</param>
		public static bool TryCreate(Intersection x, IEnumerable<Path> paths, out IntersectionRef result)
		{
			result = new IntersectionRef(x, paths);
			if (result.IsValid) { return true; }
			result = null;
			return false;
		}

		/// <summary>
		/// Compare two intersection refs.
		/// </summary>
		/// <returns>True if both parameters are the same intersection.</returns>
		/// <param name="obj">The other object to compare with for equality</param>
		/// <remarks>
		/// The path and segment indeces must match in the same order.
		/// The default <see cref="Vertex"/>.<see cref="MapLocation.Equals(object)"/> is used to test geometric equality of the intersection vertices (see <see cref="EqualsHelpers.ObjectEquals{T}(T, T)"/>).
		/// </remarks>
		public override bool Equals(object obj)
		{
			var that = obj as IntersectionRef;
			if (that == null) { return false; }

			// Unlike PathsAndSegmentsMatch, path order matters here, and the vertex comparison
			// includes its variables.
			return (this == obj) || (PathsAndSegmentsMatchExactly(that) && EqualsHelpers.ObjectEquals(Vertex, that.Vertex));
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(Vertex, Path1Index, Segment1Index, Path2Index, Segment2Index);
		}

		#endregion

		#region ICloneable Members

		public virtual object Clone()
		{
			return new IntersectionRef { Vertex = Vertex == null ? null : (MapLocation)Vertex.Clone(), Path1Index = Path1Index, Segment1Index = Segment1Index, Path2Index = Path2Index, Segment2Index = Segment2Index };
		}

		#endregion
	}

	/// <summary>
	/// Fully implements equality comparison of two IntersectionRef operands, and defines positive infinity value for use in less-than comparison of IntersectionRef.
	/// </summary>
	/// <remarks>
	/// This is a stand-in pattern, since comparison is done by distance as opposed to pure equality.
	/// It only has a valid less-than comparison if the elements of both operands refer to the same indeces of the same paths.
	/// If by some miracle comparisons are done across isolated graphs, <see cref="Infinity"/> is returned.
	/// </remarks>
	public class IntersectionRefDistance : IComparable<IntersectionRefDistance>
	{
		private readonly int _segmentIndexDistance;
		private readonly double _vertexDistance;

		private IntersectionRefDistance(int segmentIndexDistance, double vertexDistance)
		{
			_segmentIndexDistance = segmentIndexDistance;
			_vertexDistance = vertexDistance;
		}

		public static readonly IntersectionRefDistance Infinity = new IntersectionRefDistance(int.MaxValue, double.PositiveInfinity);

		/// <summary>
		/// Unrelated pairs are Infinity and rank after every real distance.
		/// </summary>
		public bool IsInfinity => (this == Infinity) || double.IsPositiveInfinity(_vertexDistance);

		public static IntersectionRefDistance Create(IntersectionRef x1, IntersectionRef x2)
		{
			if (!x1.Vertex.IsSameFloorAndZone(x2.Vertex)) { return Infinity; }
			int segmentIndexDistance;
			if (x1.Path1Index == x2.Path1Index && x1.Path2Index == x2.Path2Index) {
				segmentIndexDistance = Math.Abs(x1.Segment1Index - x2.Segment1Index) + Math.Abs(x1.Segment2Index - x2.Segment2Index);
			}
			else if (x1.Path1Index == x2.Path2Index && x1.Path2Index == x2.Path1Index) {
				segmentIndexDistance = Math.Abs(x1.Segment1Index - x2.Segment2Index) + Math.Abs(x1.Segment2Index - x2.Segment1Index);
			}
			else { return Infinity; }

			var distance = x1.Vertex.Position.Distance(x2.Vertex.Position);
			return new IntersectionRefDistance(segmentIndexDistance, distance);
		}

		public int CompareTo(IntersectionRefDistance other)
		{
			if (IsInfinity) { return other.IsInfinity ? 0 : 1; }
			if (other.IsInfinity) { return -1; }
			var result = _segmentIndexDistance.CompareTo(other._segmentIndexDistance);
			if (result == 0) {
				result = _vertexDistance.CompareTo(other._vertexDistance);
			}
			return result;
		}
	}
}
