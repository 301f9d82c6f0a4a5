using System;
using System.Collections.Generic;
using System.Linq;
using CommonShared;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using AlvoNo.Behaviors;
using AlvoNo.Wayfinding.Locations;
using GPSServices;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace AlvoNo.WayFinding.Areas
{
    /// <summary>
    /// This is a custom ScreenComponent that will register touches based on the attached area polygon represented in 
    /// ContentManager CoordinateSystem (specified in _CoordinateSystem when adjusting polygon for floor image) and scaled in 
    /// render.
    /// </summary>
    public class AreaPolygonComponent : ScreenComponent
    {
        /// <summary>
        /// The associated data that can gets updated and provides for property binding.
        /// </summary>
        public PolygonData AttachedPolygon { get; }

        /// <summary>
        /// The variable resolver that will extract the markup and update the attriubtes on location entry and exit.
        /// </summary>
        private AreaPolygonVariableResolver _AttributeVarResolver = null;

        /// <summary>
        /// This is the coordinate system to use for getting screen locations.
        /// </summary>
        private CoordinateSystem _CoordinateSystem = null;

        /// <summary>
        /// Necessary update tracking to handle polygon overlay attached to imagepanel renders
        /// </summary>
        private ImagePanelRenderInformation _LastImageRenderPanelOffsetInfo = null;

        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="parentScreen">The screen this will be attached to.</param>
        /// <param name="contentManager">The content manager used for drawn polygon background.</param>
        /// <param name="panel">The panel scaler passed to the base component.</param>
        /// <param name="associatedPolygon">The polygon whose area will be tracked for touches.</param>
        /// <param name="areaAttributeNames">The names of the area attributes the resolver will handle.</param>
        /// <param name="variableContainer">The variable container that the attached ECHelper and resolver will use</param>
        /// <param name="behaviorManager">The behavior manager used by the polygon data.</param>
        /// <param name="coordinateSystem">The coordinate system to use for getting screen locations.</param>
        public AreaPolygonComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Polygon associatedPolygon, IEnumerable<string> areaAttributeNames, IVariableContainer variableContainer, BehaviorManager behaviorManager, CoordinateSystem coordinateSystem)
            : base(parentScreen, contentManager, panel)
        { 
            // _Engine is read from the base class, which the base constructor call has already
            // initialised.
            AttachedPolygon = new PolygonData(associatedPolygon, _Engine, behaviorManager);
            OnTouchGesture += OnAreaTouched;

            _AttributeVarResolver = new AreaPolygonVariableResolver(AttachedPolygon, areaAttributeNames, variableContainer, ECHelper);
            // Without markup attributes there is nothing to resolve, so the resolver is released
            // immediately and later calls skip it through the null checks.
            if (_AttributeVarResolver.ContainsMarkupAttributes)
            {
                _AttributeVarResolver.ResolveVariables();
            }
            else
            {
                _AttributeVarResolver.Dispose();
                _AttributeVarResolver = null;
            }

            _CoordinateSystem = coordinateSystem;
            Initialized = true;
        }

        /// <summary>
        /// This will convert the actual location of the associated polygon to a pixel coordinate, rendering it in the active ContentManager
        /// virtual res, then casting it on top of the current panel render (take from image panel render data).  In addition, it will update
        /// the active panel and it's visibility based on the vision specified in the polygon data.
        /// </summary>
        /// <param name="info">The image panel position, scale, and background tracking.</param>
        public void AdjustAreaPolygonForFloorImage(ImagePanelRenderInformation info)
        {
            // The render info is stored first because GetConvertedScreenPosition reads it for both
            // corners.
            _LastImageRenderPanelOffsetInfo = info;
            Position = GetConvertedScreenPosition(new Vector2((float)AttachedPolygon.BoundingBoxAsRectangle.Left, (float)AttachedPolygon.BoundingBoxAsRectangle.Top));

            Vector2 bottomRight = GetConvertedScreenPosition(new Vector2((float)AttachedPolygon.BoundingBoxAsRectangle.Right, (float)AttachedPolygon.BoundingBoxAsRectangle.Bottom));

            Width = (int)(bottomRight.X - Position.X);
            Height = (int)(bottomRight.Y - Position.Y);

            // The coordinate conversion can flip an axis, so a negative size moves the origin back
            // and makes the size positive. For example, X = 100 with Width −40 becomes X = 60 with
            // Width 40.
            if (Width < 0)
            {
                Position = new Vector2(Position.X + Width, Position.Y);
                Width = Width * -1;
            }
            if (Height < 0)
            {
                Position = new Vector2(Position.X, Position.Y + Height);
                Height = Height * -1;
            }
        }

        /// <summary>
        /// This will convert a ACTUAL location to the screen position (actual * CoordinateSystem.ScaleFactor + (Image Position
        /// relative to polygon position in ACTUAL space).
        /// </summary>
        /// <param name="actualPos">The location in actual scale.</param>
        /// <returns>The actual represented in the UI rendering.</returns>
        private Vector2 GetConvertedScreenPosition(Vector2 actualPos)
        {
            Vector2 convertedPosition = actualPos;
            if (null != _CoordinateSystem)
            {
                convertedPosition = _CoordinateSystem.ActualToPixelsVector(actualPos);
            }

            // The conversion maps actual units to image pixels, then applies the panel scale, then
            // the panel offset. Example: 10 pixels at scale 2 with offset 5 gives 25.
            if (null != _LastImageRenderPanelOffsetInfo)
            {
                convertedPosition *= _LastImageRenderPanelOffsetInfo.RenderScale;
                convertedPosition += _LastImageRenderPanelOffsetInfo.RenderPosition;
            }

            return convertedPosition;
        }

        /// <summary>
        /// If touched, marks the gesture as handled when the touch falls within the polygon area.
        /// </summary>
        /// <param name="gesture">The gesture that was triggered.</param>
        /// <param name="handled">Adjusted to true if gesture was in the area of the polygon.</param>
        private void OnAreaTouched(GestureSample gesture, ref bool handled)
        {
            handled = false;

            // Touches are never handled until AdjustAreaPolygonForFloorImage has been called and a
            // coordinate system is set.
            if (null != _CoordinateSystem && null != _LastImageRenderPanelOffsetInfo)
            {
                Vector2 touchPoint = _Engine.InputMgr.GetRelativeCoordinates(this, gesture.Position);
                // This reverses the panel scaling and offset so the point can be tested against
                // the unscaled polygon.
                touchPoint = (touchPoint - _LastImageRenderPanelOffsetInfo.RenderPosition) / _LastImageRenderPanelOffsetInfo.RenderScale;

                // The test uses the exact polygon, not the component's bounding box, so touches in
                // the box corners outside the shape are not handled.
                if (AttachedPolygon.OriginalPolygon.Contains(_CoordinateSystem.PixelsToActual(new PointD(touchPoint.X, touchPoint.Y))))
                {
                    handled = true;
                }
            }
        }

        /// <summary>
        /// This is a empty function required by RENRORIX.Component.
        /// </summary>
        public override void SignalTicketOfItemReset()
        { }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // The dwell check runs every frame before the base update.
            AttachedPolygon?.UpdateUserDwellCheck();

            base.Update(gameTime);
        }

        /// <summary>
        /// This will release all the resources and disbind the event handlers.
        /// </summary>
        public override void Dispose()
        {
            _AttributeVarResolver?.Dispose();
            _AttributeVarResolver = null;

            OnTouchGesture -= OnAreaTouched;

            base.Dispose();
        }
    }
}
