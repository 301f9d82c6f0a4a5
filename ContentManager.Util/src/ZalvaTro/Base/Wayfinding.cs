using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace ZalvaTro.Base
{
    /// <summary>
    /// Says how two shapes meet: not at all, at a single point, or over a shared region.
    /// </summary>
    public enum IntersectionType
    {
        Disjoint,
        Point,
        Overlap,
        None = Disjoint,
    }
}

namespace ZalvaTro.Wayfinding
{        

    /// <summary>
    /// An interface representing an object (graph) whose keys can contain location
    /// data, similar to a dictionary.
    /// </summary>
    public interface IGraphKey
    {
        int FloorIndex { get; }
        string Zone { get; }
    }

    /// <summary>
    /// An interface that provides the cost of a route.
    /// </summary>
    public interface ICostCalculator
    {
        Cost CostOf(IEnumerable<MapLocation> locations);
        Cost CostOf(MapLocation location1, MapLocation location2);
    }

    /// <summary>
    /// Enum defining the sorting methods of route generation.
    /// </summary>
    public enum RouteOptimizationMethod
    {
        FewestZones,
        Shortest,
        LeastFloorHops = FewestZones
    }

    /// <summary>
    /// Where a point lies on a segment: at end P1, at end P2, or between them.
    /// </summary>
    public enum SegmentPointType
    {
        P1,
        P2,
        Between,
    }
}
