using System.Data.Common;
using System.Xml.Serialization;

using CommonShared;
using ContentManager.Util;
using ZalvaTro.Download.Cloud;
using ZalvaTro.Download.Util;
using ZalvaTro.Download.Wayfinding;

namespace ZalvaTro.Download.Wayfinding {
    /// <summary>
    /// Chooses between unique annotated points and every route point when building a feature set.
    /// </summary>
    public enum RouteFeatureSetBuilderBehavior {
        UniqueAnnotatedPointList, AllRoutePoints
    }
}
