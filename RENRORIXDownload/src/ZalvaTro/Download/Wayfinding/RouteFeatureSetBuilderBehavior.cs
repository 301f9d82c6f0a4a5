using System.Data.Common;
using System.Xml.Serialization;

using CommonShared;
using ContentManager.Util;
using ZalvaTro.Download.Wayfinding;

namespace ZalvaTro.Download.Wayfinding {
    /// <summary>
    /// Chooses between unique annotated points and every route point when building a feature set.
    /// </summary>
    public enum RouteFeatureSetBuilderBehavior {
        UniqueAnnotatedPointList, AllRoutePoints,
        // Annotated points only, without each leg's last point (the connection to the next zone).
        ExcludeConnectionPoints,
        // Every point of the route, each with its map location; the map draws the route through them.
        MapLocationOnRouteOnly = AllRoutePoints
    }
}
