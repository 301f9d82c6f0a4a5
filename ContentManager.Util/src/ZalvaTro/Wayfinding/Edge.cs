/*
 * Represents a polyline of two or more map locations tagged with a path name; its first and last
 * points are the vertices. Cost is delegated to a calculator over all points, and Split cuts the
 * polyline into two edges that share a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding
{
	public class Edge
	{
		private readonly List<MapLocation> _points;
		public readonly string PathName;
		
		public Edge (MapLocation fromVertex, MapLocation toVertex, string pathName) : this (new MapLocation[]{fromVertex, toVertex}, pathName)
		{
		}

		public Edge (IEnumerable<MapLocation> points, string pathName)
		{
			// Counting enumerates the sequence, and a null sequence throws.
			if (points.Count() < 2)
				throw new ArgumentException ("points must have at least two elements.", "points");

			// Copies the sequence, so later changes to the source do not affect the edge.
			_points = points.ToList();
			PathName = pathName;
		}
		
		public MapLocation FromVertex 
		{
			get { return _points.First(); }
		}
		
		public MapLocation ToVertex 
		{
			get { return _points.Last(); }
		}
		
		public IEnumerable<MapLocation> Points
		{
			get
			{
				return _points;
			}
		}
		
		public int PointCount
		{
			get
			{
				return _points.Count;
			}
		}
		
		public MapLocation PointAt (int index)
		{
			return _points[index];
		}
		
		public Cost Cost (ICostCalculator costCalculator)
		{
			return costCalculator.CostOf (_points);
		}

		public bool IsTransverse
		{
			get
			{
				// True when GraphKey.Matches reports that the two endpoint vertices do not match.
				return !GraphKey.Matches(FromVertex, ToVertex);
			}
		}
		
		public bool HasVertices (MapLocation v1, MapLocation v2)
		{
			// Matches by object identity, in either orientation.
			return (
				(ReferenceEquals(FromVertex, v1) && ReferenceEquals(ToVertex, v2)) || 
				(ReferenceEquals(ToVertex, v1) && ReferenceEquals(FromVertex, v2))
				);
		}
		
		public bool HasVerticesInSamePlace (MapLocation v1, MapLocation v2)
		{
			// Same-place test, in either orientation.
			return (
				(FromVertex.IsSamePlace(v1) && ToVertex.IsSamePlace(v2)) || 
				(ToVertex.IsSamePlace(v1) && FromVertex.IsSamePlace(v2))
				);
		}
		
		public Edge[] Split (int pointIndex)
		{
			// +1 with PointsFromVertexTo() for Take() exclusivity.
			// Neither method accounts for the insertion of intermediate points.
			Edge part1 = new Edge (PointsFromVertexTo(pointIndex), PathName);
			// Points A B C D split at 2 give A B C and C D. Indexes 0 or Count-1 leave one point
			// on a side, so the constructor throws.
			Edge part2 = new Edge (PointsToVertexFrom(pointIndex), PathName);

			return new Edge[]{part1, part2};
		}
		
		public Edge[] Split (int pointIndex1, int pointIndex2, MapLocation point)
		{
			// A new point joins the two parts: A B C D with indexes 1 and 2 and point P gives A B
			// P and P C D.
			Edge part1 = new Edge (PointsFromVertexTo(pointIndex1).Concat(Enumerable.Repeat(point, 1)), PathName);
			Edge part2 = new Edge (Enumerable.Repeat(point, 1).Concat(PointsToVertexFrom(pointIndex2)), PathName);

			return new Edge[]{part1, part2};
		}
		
		private IEnumerable<MapLocation> PointsFromVertexTo (int pointIndex)
		{
			// Take is exclusive, so +1 keeps the point at pointIndex in the first part.
			return _points.Take(pointIndex + 1);
		}
		
		private IEnumerable<MapLocation> PointsToVertexFrom (int pointIndex)
		{
			return _points.Skip (pointIndex);
		}
	}
}
