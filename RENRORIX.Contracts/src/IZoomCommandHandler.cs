using System.Linq;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Every command except SetMaxZoom matches an animated IZoomableItem method.
    /// </summary>
    public enum ZoomCommands
    {
        ScaleToFit,
        PanTo,
        PanToBreadcrumb,
        ZoomBy,
        ZoomTo,
        ZoomToBreadcrumb,
        ZoomAboutPoint,
        ZoomToPoint,
        ZoomToRect,
        RotateTo,
        RotateBy,
        SetMaxZoom,

        PanToBreadCrumb = PanToBreadcrumb,
        // Scale to a breadcrumb; the payload carries the scale and the breadcrumb index.
        Scale = ZoomToBreadcrumb,
        ZoomTowardsPoint = ZoomAboutPoint,
        // Zoom to a point and bring it to the centre; a command of its own, not a name for
        // ZoomToPoint.
        ZoomToPointCentered = SetMaxZoom + 1
    }

    /// Handling of commands and associated data from ZoomInteractionComponent objects.  
    public interface IZoomCommandHandler
    {
        /// Handle a zoom command and data associated with it.
        bool HandleNewCommand(ZoomCommands command, object data, ZoomAnimationData animationData);
    }
}
