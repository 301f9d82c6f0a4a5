using System.Collections.Generic;
using System.Linq;
using ContentManager.Util;
using JetBrains.Annotations;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Intersection point of two paths.
    /// </summary>
    public class PathSystemIntersection
    {
        /// <summary>
        /// Construct an intersection reference object.
        /// </summary>
        /// <param name="x"> Intersection data. </param>
        /// <param name="paths"> The path system.  </param>
        public PathSystemIntersection(
            IntersectionRef x,
            IEnumerable<Path> paths)
            : this(x.Vertex,
                   paths.ElementAt(x.Path1Index),
                   x.Segment1Index,
                   paths.ElementAt(x.Path2Index),
                   x.Segment2Index)
        {
        }

        /// <summary>
        /// Construct an intersection reference object.
        /// </summary>
        /// <param name="vertex"> Intersection position. </param>
        /// <param name="path1"> First intersecting path. </param>
        /// <param name="segment1Index"> First path intersecting segment. </param>
        /// <param name="path2"> Second intersecting path. </param>
        /// <param name="segment2Index"> Second path intersecting segment. </param>
        public PathSystemIntersection(
            MapLocation vertex,
            Path path1,
            int segment1Index,
            Path path2,
            int segment2Index)
        {
            Vertex = vertex;
            Path1 = path1;
            Segment1Index = segment1Index;
            Path2 = path2;
            Segment2Index = segment2Index;
        }

        /// <summary>
        /// Coordinates of intersection point.
        /// </summary>
        public readonly MapLocation Vertex;

        /// <summary>
        /// First intersecting path.
        /// </summary>
        public readonly Path Path1;

        /// <summary>
        /// Intersecting segment on first intersecting path.
        /// </summary>
        public readonly int Segment1Index;

        /// <summary>
        /// Second intersecting path.
        /// </summary>
        public readonly Path Path2;

        /// <summary>
        /// Intersecting segment on second intersecting path.
        /// </summary>
        public readonly int Segment2Index;

        /// <summary>
        /// Convert to intersection flyweight reference object.
        /// </summary>
        /// <param name="paths"> Path collection used for both indexing paths. </param>
        /// <returns>
        /// The path intersection reference object.
        /// </returns>
        public IntersectionRef ToRef(
            [NotNull]
            IEnumerable<Path> paths)
        {
            if (paths == null) throw new System.ArgumentNullException(nameof(paths));

            // Stays at -1 when the path is not in the sequence, and that -1 goes into the returned
            // reference.
            var path1Index = -1;
            var path2Index = -1;

            var pathNo = 0;
            foreach (var path in paths)
            {
                // Matching is by reference identity, not by Path.Equals, so an equal copy of a
                // path is not found.
                if ((path1Index < 0) && ReferenceEquals(path, Path1))
                {
                    path1Index = pathNo;
                }

                // Path1 and Path2 are checked separately, so when both are the same path, the same
                // index is assigned to both.
                if ((path2Index < 0) && ReferenceEquals(path, Path2))
                {
                    path2Index = pathNo;
                }

                // Stops scanning once both indexes are found. With a duplicate path in the
                // sequence, the first occurrence is the one used.
                if ((path1Index >= 0) && (path2Index >= 0)) break;

                pathNo++;
            }

            return new IntersectionRef(Vertex,
                                       path1Index, Segment1Index,
                                       path2Index, Segment2Index);
        }

        #region Equality

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param><filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            var that = obj as PathSystemIntersection;
            // Paths are compared by value here, although ToRef finds them by reference.
            return that != null
                   && ZalvaTro.Base.EqualsHelpers.ObjectEquals(Vertex, that.Vertex)
                   && ZalvaTro.Base.EqualsHelpers.ObjectEquals(Path1, that.Path1)
                   && ZalvaTro.Base.EqualsHelpers.ObjectEquals(Path2, that.Path2)
                   && (Segment1Index == that.Segment1Index)
                   && (Segment2Index == that.Segment2Index);
        }

        
        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(Vertex, Path1, Path2, Segment1Index, Segment2Index);
        }

        #endregion
    }
}
