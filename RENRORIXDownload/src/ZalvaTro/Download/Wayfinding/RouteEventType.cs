/*
 * Declares the two kinds of route event, StartFloor and Breadcrumb, in the wayfinding namespace.
 */
using System.Data.Common;
using System.Xml.Serialization;

using CommonShared;
using ZalvaTro.Download;
using ZalvaTro.Download.Wayfinding;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.Download.Wayfinding {
    public enum RouteEventType {
        StartFloor, Breadcrumb
    }
}
