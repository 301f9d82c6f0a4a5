using System;

namespace ContentManager.DataModel.Wayfinding
{
	/// <summary>
	/// Crossing of two paths, stored with the map data. The path indices refer to
	/// <see cref="FloorData.Paths"/>, the segment indices to the segments of those paths.
	/// </summary>
	[Serializable]
	public class IntersectionRef : ICloneable
	{
		public IntersectionRef()
		{ }

		public IntersectionRef(MapLocation vertex, int path1Index, int segment1Index, int path2Index, int segment2Index)
		{
			Vertex = vertex;
			Path1Index = path1Index;
			Segment1Index = segment1Index;
			Path2Index = path2Index;
			Segment2Index = segment2Index;
		}

		public virtual MapLocation Vertex { get; set; }
		public virtual int Path1Index { get; set; }
		public virtual int Segment1Index { get; set; }
		public virtual int Path2Index { get; set; }
		public virtual int Segment2Index { get; set; }

		/// <summary>
		/// Method for ICloneable.
		/// </summary>
		public virtual object Clone()
		{
			return new IntersectionRef(Vertex == null ? null : (MapLocation)Vertex.Clone(), Path1Index, Segment1Index, Path2Index, Segment2Index);
		}

		/// <summary>
		/// Gets the wayfinding intersection for paths given in the same order as the map data's.
		/// </summary>
		public virtual ZalvaTro.Wayfinding.IntersectionRef ToImpl()
		{
			return new ZalvaTro.Wayfinding.IntersectionRef(Vertex.ToImpl(), Path1Index, Segment1Index, Path2Index, Segment2Index);
		}
	}
}
