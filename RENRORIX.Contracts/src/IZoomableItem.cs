using System.Xml.Linq;
using Common.Engine;
using System.Xml.XPath;

namespace RENRORIX.Contracts
{
    /// Defines interface to implement zooming items, it allows items to be zoomed on programmatically and
    /// is used by ZoomInteractionComponent objects to control the interval zooming of the items.
    public interface IZoomableItem
    {
        /// zoom (using normal renrorix zoom animation into showing entire image object
        /// Animation data containing how long to play the animation over
        void ScaleToFit(ZoomAnimationData animationData);

        /// Pan to a location using the normal renrorix zoom animation 
        /// X-coord to pan to
        /// Y-coord to pan to
        /// Floor to pan to
        /// Animation data containing how long to play the animation over
        void PanTo(int x, int y, int floor, ZoomAnimationData animationData);

        /// zoom by the amount of the given factor (2.0 = twice as large)
        /// how much to zoom by
        /// Animation data containing how long to play the animation over
        void ZoomBy(float factor, ZoomAnimationData animationData);

        /// Zoom to the given scale
        /// how much to scale by
        /// Animation data containing how long to play the animation over
        void ZoomTo(float scale, ZoomAnimationData animationData);

        /// Zoom to the given scale and pan to the given location at the same time
        /// how much to zoom
        /// x coord to pan to
        /// y coord to pan to
        /// floor to pan to
        /// Animation data containing how long to play the animation over
        void ZoomToPoint(float scale, int x, int y, int floor, ZoomAnimationData animationData);

        /// Zoom to rectangle (x1,y1)-(x2,y2)
        void ZoomToRect(int x1, int y1, int x2, int y2, int floor, ZoomAnimationData animationData);
		
        /// Rotate to the given angle
        /// the angle to rotate to
        /// Animation data containing how long to play the animation over
        void RotateTo(float finalAngle, ZoomAnimationData animationData);

        /// Rotate by the given amount
        /// the amount to rotate by
        /// Animation data containing how long to play the animation over
        void RotateBy(float angle, ZoomAnimationData animationData);

        /// Set upper bound on zoom. This object will override any zoom commands
        /// not constrained upon.
        void SetMaxZoom(int maxZoom);
    }
}
