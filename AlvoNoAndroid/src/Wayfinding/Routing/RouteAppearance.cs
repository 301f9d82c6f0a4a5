/*
 * Bundles the styles used to draw a route: a required path and arrowhead appearance plus optional
 * point and elbow appearances, all fixed at construction because every setter is private.
 */
using System;

namespace AlvoNo.Wayfinding.Routing
{
    public class RouteAppearance
    {
        /// <summary>Gets the path appearance.</summary>
        public RoutePathAppearance PathAppearance { get; private set; }

        /// <summary>Gets the elbow appearance.</summary>
        public RoutePathPointAppearance ElbowAppearance { get; private set; }

        /// <summary>Gets the arrowhead appearance.</summary>
        public RouteArrowheadAppearance ArrowheadAppearance { get; private set; }

        /// <summary>The appearance of path points.</summary>
        public RoutePathPointAppearance PointAppearance { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="RouteAppearance"/> class.</summary>
        public RouteAppearance(RoutePathAppearance pathAppearance, RouteArrowheadAppearance arrowheadAppearance, RoutePathPointAppearance pointAppearance = null, RoutePathPointAppearance elbowAppearance = null)
        {
            // Path and arrowhead are mandatory, so a null for either fails here before any
            // property is set; point and elbow appearances default to null and are stored as
            // given.
            if (pathAppearance == null)
            {
                throw new ArgumentNullException("pathAppearance");
            }

            if (arrowheadAppearance == null)
            {
                throw new ArgumentNullException("arrowheadAppearance");
            }

            this.PathAppearance = pathAppearance;
            this.ArrowheadAppearance = arrowheadAppearance;
            this.PointAppearance = pointAppearance;
            this.ElbowAppearance = elbowAppearance;
        }
    }
}
