using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Path plus intersection collection.
    /// </summary>
    public class PathSystem
    {
        /// <summary>
        /// All paths in system.
        /// </summary>
        public IEnumerable<Path> Paths { get; }

        /// <summary>
        /// All path intersections.
        /// </summary>
        public IEnumerable<PathSystemIntersection> Intersections { get; }

        /// <summary>
        /// Construct a simple path-intersection collection.
        /// </summary>
        /// <param name="paths"> All the paths. </param>
        /// <param name="intersections"> All intersections among the paths. </param>
        public PathSystem(
            IEnumerable<Path> paths,
            IEnumerable<PathSystemIntersection> intersections)
        {
            // Both sequences are stored by reference without copying, so a lazy sequence is
            // evaluated again on every enumeration.
            Paths = paths;
            Intersections = intersections;
        }


        /// <summary>
        /// Empty collection of paths and intersections.
        /// </summary>
        /// <returns> </returns>
        public static PathSystem Empty()
        {
            // Returns a new instance on every call.
            return new PathSystem(Enumerable.Empty<Path>(), Enumerable.Empty<PathSystemIntersection>());
        }
    }
}
