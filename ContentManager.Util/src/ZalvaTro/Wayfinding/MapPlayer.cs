/*
 * Declares only string constants, each holding one field name for route events, breadcrumbs,
 * pauses and map objects. The class has no state or behavior, so code that reads and writes these
 * fields must use the same constants as keys to stay in step.
 */
namespace ZalvaTro.Wayfinding {
    public class MapPlayer {
        public const string RouteEventTypeFieldName = "EventType";
        public const string BreadcrumbIndexFieldName = "BreadcrumbIndex";
        public const string BreadcrumbCountFieldName = "BreadcrumbCount";
        public const string TimeToNextBreadcrumbFieldName = "TimeToNextBreadcrumb";
        public const string BreadcrumbArrivingFieldName = "BreadcrumbArriving";
        public const string BreadcrumbDepartingFieldName = "BreadcrumbDeparting";
        public const string BreadcrumbPopupAlignmentFieldName = "PopupAlignment";
        public const string RoutePauseFieldName = "RoutePause";
        public const string MapObjectFieldName = "MapObject";
        public const string IsYahFieldName = "IsYAH";
        public const string IsDestinationFieldName = "IsDestination";
    }
}
