/*
 * Keeps a panel's position, origin, scale and rotation together with a user zoom level, pan offset
 * and extra rotation, and folds them all into PanelMatrix whenever one changes. Gesture handlers,
 * string arguments and ZoomCommands mostly change zoom, pan and rotation through SetZoom,
 * SetPanOrigin and SetRotation. Those setters clamp zoom to MIN_ZOOM..MaxZoom, recompute the pan
 * bounds for that zoom, clamp the pan offset into them and rebuild the matrix, in that order.
 * Animated requests instead hand pan, zoom or rotation transitions to TransHelper. Draw paints an
 * optional border and background, square or with rounded corners, sized from the starting
 * dimensions and adjusted for the current zoom and pan.
 */
using System;

using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Common.Engine.Transitions;

namespace RENRORIX
{
    public class PanelScaler : ScreenComponent, IZoomableItem, IZoomCommandHandler, IMCPRenderItem
    {
        #region Instance Variables
        /// <summary>
        /// Panel whose size Construction copies: the parent passed in or, for a parentless panel
        /// with an engine, the engine's default screen panel. ResetOriginalSize reruns Construction
        /// with it, and Dispose clears it.
        /// </summary>
        public PanelScaler ParentScaler;

        /// <summary>
        /// Combined transform rebuilt by RecalculatePanelMatrix from origin, pan offset, rotation,
        /// scale, zoom and position. It is a public field, so a value assigned to it directly lasts
        /// only until the next rebuild.
        /// </summary>
        public Matrix PanelMatrix;

        protected string _Name;
        /// <summary>
        /// _StartingWidth and _StartingHeight are the baseline sizes: the Width and Height setters
        /// derive Scale from them, and Draw sizes the border and background from them rather than
        /// from Width and Height.
        /// </summary>
        protected int _StartingWidth;
        protected int _StartingHeight;
        /// <summary>
        /// Border width in pixels, added outside the starting rectangle on each side; zero skips
        /// the border in both drawing paths.
        /// </summary>
        protected int _BorderThickness;

        /// <summary>
        /// Both colors start as Transparent, and the square drawing path skips pieces whose alpha
        /// is zero, so a new square panel draws nothing of its own until a color is set.
        /// </summary>
        protected Color _BackgroundColor = Color.Transparent;
        protected Color _BorderColor = Color.Transparent;

        /// <summary>
        /// Derived flag kept by UpdateRoundedRectangleStatus from the four radii; Draw branches on
        /// it.
        /// </summary>
        protected bool _IsRoundedRectangle;

        //Rounded Corners - Radius values
        protected float _CornerRadiusTopLeft;
        protected float _CornerRadiusTopRight;
        protected float _CornerRadiusBottomLeft;
        protected float _CornerRadiusBottomRight;

        //Render background at proper position when zoomed
        private Vector2 _Background_PositionOffset = Vector2.Zero;

        #endregion

        #region Properties
        public String Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public int StartingWidth
        {
            get { return _StartingWidth; }
        }
        public int StartingHeight
        {
            get { return _StartingHeight; }
        }
        /// <summary>
        /// The Position, Scale, Origin and Rotation setters each rebuild PanelMatrix at once, so
        /// readers see the change without a separate call; code that writes the backing fields
        /// directly bypasses this.
        /// </summary>
        public override Vector2 Position
        {
            get { return base.Position; }
            set { base.Position = value; RecalculatePanelMatrix(); }
        }
        public override Vector2 Scale
        {
            get { return _Scale; }
            set { _Scale = value; RecalculatePanelMatrix(); }
        }
        public override Vector2 Origin
        {
            get { return _Origin; }
            set { _Origin = value; RecalculatePanelMatrix(); }
        }
        /// <summary>
        /// Setting the relative origin will set the origin to value i.e origin = value/scale
        /// </summary>
        public override Vector2 RelativeOrigin
        {
            // Example: with Scale (2, 2), setting RelativeOrigin to (400, 300) stores Origin (200,
            // 150), and the getter multiplies back to (400, 300). A zero Scale component gives an
            // infinite or NaN Origin component.
            set { this.Origin = value / this.Scale; }
            get { return this._Origin * this.Scale; }
        }
        public override float Rotation
        {
            get { return _Rotation; }
            set { _Rotation = value; RecalculatePanelMatrix(); }
        }
        public override int Width
        {
            get { return _Width; }
            set
            {
                _Width = value;
                // Setting Width also rescales: Scale.X becomes the new width over _StartingWidth,
                // so with a starting width of 800, setting 400 gives Scale.X 0.5. Height does the
                // same for Scale.Y.
                _Scale.X = (float)value / (float)_StartingWidth;
                RecalculatePanelMatrix();
            }
        }
        public override int Height
        {
            get { return _Height; }
            set
            {
                _Height = value;
                _Scale.Y = (float)value / (float)_StartingHeight;
                RecalculatePanelMatrix();
            }
        }
        public virtual Color BackgroundColor
        {
            get { return this._BackgroundColor; }
            set { this._BackgroundColor = value; }
        }
        public Color BorderColor
        {
            get { return this._BorderColor; }
            set { this._BorderColor = value; }
        }
        public int BorderThickness
        {
            get { return this._BorderThickness; }
            set { this._BorderThickness = value; }
        }

        /// <summary>
        /// Set back to true by Update while the raw mouse left button is up; the first Pinch sample
        /// after that only clears the flag, without rotating, panning or zooming.
        /// </summary>
        private bool _IsFirstPinch = true;

        public virtual Boolean IsRoundedRectangle { get { return this._IsRoundedRectangle;} }

        /// <summary>
        /// Any nonzero radius, including a negative one, switches Draw to the rounded path; all
        /// four at zero switch it back. Each radius setter calls this after storing its value.
        /// </summary>
        protected virtual void UpdateRoundedRectangleStatus()
        {
            if (_CornerRadiusTopLeft != 0 || _CornerRadiusTopRight != 0 || _CornerRadiusBottomLeft != 0 || _CornerRadiusBottomRight != 0)
                _IsRoundedRectangle = true;
            else
                _IsRoundedRectangle = false;
        }
        public virtual float CornerRadiusTopLeft
        {
            get { return this._CornerRadiusTopLeft; }
            set
            {
                this._CornerRadiusTopLeft = value;
                UpdateRoundedRectangleStatus();
            }
        }
        public virtual float CornerRadiusTopRight
        {
            get { return this._CornerRadiusTopRight; }
            set
            {
                this._CornerRadiusTopRight = value;
                UpdateRoundedRectangleStatus();
            }
        }
        public virtual float CornerRadiusBottomLeft
        {
            get { return this._CornerRadiusBottomLeft; }
            set
            {
                this._CornerRadiusBottomLeft = value;
                UpdateRoundedRectangleStatus();
            }
        }
        public virtual float CornerRadiusBottomRight
        {
            get { return this._CornerRadiusBottomRight; }
            set
            {
                this._CornerRadiusBottomRight = value;
                UpdateRoundedRectangleStatus();
            }
        }

        #region Panel Zoom Properties
        #region Can User Zoom / Pan / Rotate
        /// <summary>
        /// Gate checked by SetZoom, SetPanOrigin, SetRotation, the three Animate methods and
        /// SetMaxZoom, which do nothing while it is false. Gesture panning and pinch zoom pass
        /// through SetPanOrigin and SetZoom, so they stop too. ResetPinchAndZoom and the rotation
        /// arguments of SetArgument do not check it.
        /// </summary>
        public bool SupportsZoomableControls = false;

        public const string PINCHTOZOOMVARIABLE = "_ENABLE_PINCH_TO_ZOOM";
        private bool _CanUserZoom;
        private bool _CanUserPan;

        public const string PINCHZOOMROTATIONVARIABLE = "_ENABLE_PINCH_ROTATION";
        private bool _CanUserPinchRotate = false;

        /// <summary>
        /// Names matched by SetArgument; each one selects how its string value is parsed and
        /// applied.
        /// </summary>
        public const string PINCHZOOMARG_MAXZOOMLEVEL = "PINCH_ZOOM_MAX_LEVEL";
        public const string PINCHZOOMARG_ZOOMLEVEL = "PINCH_ZOOM_LEVEL";

        public const string PINCHZOOMARG_ROTATION_RADS = "PINCH_ZOOM_ROTATION_RADIANS";

        public const string PINCHZOOMARG_ROTATION = "PINCH_ZOOM_ROTATION";

        public const string PINCHZOOMARG_PANPERCENT = "PINCH_ZOOM_PANPERCENT";

        /// <summary>
        /// Reads true only when both pan and zoom are allowed. Writing sets both through their own
        /// setters, so turning it off also resets zoom, pan and rotation and may unhook the gesture
        /// handlers.
        /// </summary>
        public bool CanUserPinchZoomPan
        {
            get { return this.CanUserPan && this.CanUserZoom; }
            set
            {
                if (value)
                {
                    this.CanUserPan = true;
                    this.CanUserZoom = true;
                }
                else
                {
                    this.CanUserPan = false;
                    this.CanUserZoom = false;
                }
            }
        }
        public bool CanUserZoom
        {
            get { return _CanUserZoom; }
            set
            {
                // Reacts only to a real change. Disabling zoom first resets zoom, pan and rotation
                // to defaults, then the gesture handlers are hooked or unhooked depending on
                // whether pan, pinch rotation or zoom is still allowed.
                if (_CanUserZoom != value)
                {
                    _CanUserZoom = value;
                    if (_CanUserZoom == false)
                    {
                        this.ResetPinchAndZoom();
                    }
                    DetermineDelegateHookUp();
                }
            }
        }
        public bool CanUserPan
        {
            get { return _CanUserPan; }
            set 
            {
                // As with zoom, only a real change re-evaluates the gesture hookup; no reset
                // happens here.
                if (_CanUserPan != value)
                {
                    _CanUserPan = value;
                    DetermineDelegateHookUp();
                }
            }
        }
        public bool CanUserPinchRotate
        {
            get { return _CanUserPinchRotate; }
            set
            {
                // Pinch rotation still needs CanUserPinchZoomPan for pinch gestures to reach
                // HandleRotationFromPinch, but enabling it alone keeps the gesture handlers
                // attached.
                if (_CanUserPinchRotate != value)
                {
                    _CanUserPinchRotate = value;
                    DetermineDelegateHookUp();
                }
            }
        }

        #endregion

        #region PanelZoom
        /// <summary>
        /// Zoom factor, 1 by default. The setter keeps Y equal to X, so zoom stays uniform.
        /// </summary>
        private Vector2 _Zoom_Scale = Vector2.One;
        /// <summary>
        /// Pan limits for the current zoom as (min X, min Y, max X, max Y), cached by
        /// RecalculateCurrentZoomBounds and read by ClampZoomInBounds and the pan-percent argument.
        /// They stay stale until the next recalculation.
        /// </summary>
        private Vector4 _LastKnownZoomBounds;
        public Vector2 Zoom_Scale
        {
            get { return _Zoom_Scale; }
            set
            {
                // X is clamped into MIN_ZOOM..MaxZoom and value.Y is dropped when storing: with
                // MaxZoom 3, assigning (7, 2) stores (3, 3).
                if (value.X < MIN_ZOOM) value.X = MIN_ZOOM;

                if (value.X > MaxZoom) value.X = MaxZoom;

                if (_Zoom_Scale.X != value.X || _Zoom_Scale.Y != value.Y)
                {
                    _Zoom_Scale.X = value.X;
                    _Zoom_Scale.Y = value.X;
                    // Listeners run only when the stored zoom changes, and they receive the new X.
                    if (OnZoomLevelChanged != null)
                    {
                        OnZoomLevelChanged(_Zoom_Scale.X);
                    }
                }
            }
        }
        /// <summary>
        /// Pan offset in panel units. PanelMatrix subtracts it together with Origin before rotating
        /// and scaling.
        /// </summary>
        public Vector2 Zoom_OffsetOrigin { get; private set; }
        /// <summary>
        /// Extra rotation in radians, added to Rotation when PanelMatrix is built and when drag
        /// vectors are rotated.
        /// </summary>
        public float Zoom_RotationOffset { get; private set; }
        /// <summary>
        /// Upper zoom limit, 3 by default. The MaxZoom setter keeps it within MIN_ZOOM..10.
        /// </summary>
        private int _MaxZoom = 3;
        /// <summary>
        /// Animation Duration is in milliseconds.
        /// </summary>
        public int PanelZoomAnimationDuration { get; set; } = 500;
        public int MaxZoom
        {
            get { return _MaxZoom; }
            set
            {
                _MaxZoom = value;

                if (_MaxZoom < MIN_ZOOM) _MaxZoom = MIN_ZOOM;

                // Example: 15 becomes 10 and 0 becomes 1. Lowering the limit does not shrink the
                // current zoom by itself; the max-zoom argument of SetArgument follows up with
                // SetZoom for that.
                if (_MaxZoom > 10) _MaxZoom = 10;
            }
        }

        public void AddZoomChangedListener(OnZoomLevelChangedDelegate listener)
        {
            if (listener != null)
            {
                // Removing before adding keeps a single registration per listener even if it is
                // added twice; removing a listener that is not present leaves the delegate
                // unchanged.
                OnZoomLevelChanged -= listener;
                OnZoomLevelChanged += listener;
            }
        }
        public void RemoveZoomChangedListener(OnZoomLevelChangedDelegate listener)
        {
            if (listener != null)
            {
                OnZoomLevelChanged -= listener;
            }
        }

        private void DetermineDelegateHookUp()
        {
            // Gesture handlers stay attached while at least one of pan, pinch rotation or zoom is
            // allowed.
            if (_CanUserPan || _CanUserPinchRotate || _CanUserZoom)
            {
                HookupZoomDelegates();
            }
            else
            {
                UnhookZoomDelegates();
            }
        }
        private void HookupZoomDelegates()
        {
            // Unhooking first keeps each handler attached only once, however often hookup runs.
            UnhookZoomDelegates();

            this.OnHorizontalDragGesture += OnPanGestureImage;
            this.OnVerticalDragGesture += OnPanGestureImage;
            this.OnFreeDragGesture += OnPanGestureImage;
            this.OnOtherGesture += OnOtherGestureImage;
        }
        private void UnhookZoomDelegates()
        {
            this.OnHorizontalDragGesture -= OnPanGestureImage;
            this.OnVerticalDragGesture -= OnPanGestureImage;
            this.OnFreeDragGesture -= OnPanGestureImage;
            this.OnOtherGesture -= OnOtherGestureImage;
        }

        public void SetRotation(float newRotation)
        {
            // Same order as every immediate change: store the value, recompute the pan bounds,
            // clamp the pan offset into them, then rebuild PanelMatrix. Clamping before the bounds
            // step would use limits left from the previous state.
            if (SupportsZoomableControls)
            {
                this.Zoom_RotationOffset = newRotation;
                this.RecalculateCurrentZoomBounds();
                this.ClampZoomInBounds();
                this.RecalculatePanelMatrix();
            }
        }
        public void SetZoom(float newZoom)
        {
            if (SupportsZoomableControls)
            {
                // Clamped here to 1..MaxZoom before the Zoom_Scale setter clamps again. For
                // example, 0.4 becomes 1, and 5 with MaxZoom 3 becomes 3.
                if (newZoom < 1)
                {
                    newZoom = 1;
                }
                else if (newZoom > _MaxZoom)
                {
                    newZoom = _MaxZoom;
                }

                this.Zoom_Scale = new Vector2(newZoom);
                this.RecalculateCurrentZoomBounds();
                this.ClampZoomInBounds();
                this.RecalculatePanelMatrix();
            }
        }
        public void SetPanOrigin(Vector2 origin)
        {
            if (SupportsZoomableControls)
            {
                // Uses the cached bounds without recomputing them, so the offset is clamped to the
                // limits from the last zoom or rotation change.
                this.Zoom_OffsetOrigin = origin;
                this.ClampZoomInBounds();
                this.RecalculatePanelMatrix();
            }
        }
        public void AnimateRotation(float newRotation, ZoomAnimationData animationData)
        {
            if (SupportsZoomableControls)
            {
                // Without animation data, or with Animated false, the transition gets duration 0
                // and linear easing.
                int duration = (animationData != null && animationData.Animated) ? animationData.Duration : 0;
                AnimationTypes easing = (animationData != null && animationData.Animated) ? animationData.Easing : AnimationTypes.Linear;
                PanelRotate transition = new PanelRotate(this, null);
                // The transition runs from the current rotation offset to the target, starting at
                // the engine's current game time, and is handed to TransHelper.
                PanelRotateData newData = new Common.Engine.Transitions.PanelRotateData(this.Zoom_RotationOffset, newRotation, _Engine.CurrentGameTime, duration, easing);
                transition.SetTransitionData(newData);
                TransHelper.AddCustomTransition(transition);
            }
        }
        public void AnimatePan(Vector2 finalOrigin, ZoomAnimationData animationData)
        {
            if (SupportsZoomableControls)
            {
                int duration = (animationData != null && animationData.Animated) ? animationData.Duration : 0;
                AnimationTypes easing = (animationData != null && animationData.Animated) ? animationData.Easing : AnimationTypes.Linear;
                PanelPan transition = new PanelPan(this, null);
                // Same pattern for panning: from the current pan offset to finalOrigin.
                PanelPanData newData = new PanelPanData(this.Zoom_OffsetOrigin, finalOrigin, _Engine.CurrentGameTime, duration, easing);
                transition.SetTransitionData(newData);
                TransHelper.AddCustomTransition(transition);
            }
        }
        public void AnimateZoom(float newZoom, ZoomAnimationData animationData)
        {
            if (SupportsZoomableControls)
            {
                int duration = (animationData != null && animationData.Animated) ? animationData.Duration : 0;
                AnimationTypes easing = (animationData != null && animationData.Animated) ? animationData.Easing : AnimationTypes.Linear;
                // The target gets the same 1..MaxZoom clamp as SetZoom before the transition is
                // built, and the transition starts from the current zoom.
                if (newZoom < 1)
                {
                    newZoom = 1;
                }
                else if (newZoom > _MaxZoom)
                {
                    newZoom = _MaxZoom;
                }
                PanelZoom transition = new PanelZoom(this, null);
                PanelZoomData newData = new Common.Engine.Transitions.PanelZoomData(this.Zoom_Scale.X, newZoom, _Engine.CurrentGameTime, duration, easing);
                transition.SetTransitionData(newData);
                TransHelper.AddCustomTransition(transition);
            }
        }
        /// <summary>
        /// Pans the panel offset away from the current pan offset
        /// </summary>
        /// <param name="offset">The offset from the current pan offset. Takes scale of the panel into account</param>
        public void PanPanel(Vector2 offset)
        {
            // A zero offset returns at once. Otherwise the offset is divided by the engine's
            // ScaleWidth and ScaleHeight, so with ScaleWidth 2 an offset of (30, 0) pans by 15;
            // without an engine it is used as is. SetPanOrigin then clamps the result and applies
            // the SupportsZoomableControls gate.
            if (offset != Vector2.Zero)
            {
                Vector2 screenSize = Vector2.One;
                if(_Engine != null)
                {
                    screenSize = new Vector2(_Engine.ScaleWidth, _Engine.ScaleHeight);
                }
                SetPanOrigin(this.Zoom_OffsetOrigin + offset / screenSize);
            }
        }

        public void ZoomPanelOnVisibleCenter(float newZoom, int duration)
        {
            // The target is clamped to MaxZoom and then lifted to 1, so a 0 from a double tap
            // becomes 1.
            if (newZoom > this.MaxZoom)
            {
                newZoom = this.MaxZoom;
            }
            if (newZoom < 1)
            {
                newZoom = 1;
            }
            // An unchanged zoom queues nothing.
            if (newZoom != this.Zoom_Scale.X)
            {
                ZoomAnimationData animationData = new ZoomAnimationData(true, duration, AnimationTypes.Linear);
                this.AnimateZoom(newZoom, animationData);
                // The pan transition goes from the current offset to that same offset, with the
                // zoom animation's duration and linear easing.
                this.AnimatePan(this.Zoom_OffsetOrigin, animationData);
            }
        }

        public void ResetPinchAndZoom()
        {
            // Puts zoom at 1 and the pan and rotation offsets at zero, then re-clamps against the
            // bounds for zoom 1. Writing Zoom_Scale notifies listeners if the zoom was not already
            // 1.
            this.Zoom_OffsetOrigin = Vector2.Zero;
            this.Zoom_Scale = Vector2.One;
            this.Zoom_RotationOffset = 0;
            this._Background_PositionOffset = Vector2.Zero;
            this.RecalculateCurrentZoomBounds();
            this.ClampZoomInBounds();
            this.RecalculatePanelMatrix();
        }

        /// <summary>
        /// Rotates by the negative of the total rotation (Rotation plus Zoom_RotationOffset),
        /// undoing the panel's rotation for a screen-space drag. With a total of pi/2, (1, 0)
        /// becomes about (0, -1). A zero rotation or a zero vector is returned unchanged.
        /// </summary>
        private Vector2 RotateVectorByRotationOfPanel(Vector2 toRotate)
        {
            Vector2 returnVal = toRotate;
            float rotation = _Rotation + this.Zoom_RotationOffset;
            if (rotation != 0 && toRotate != Vector2.Zero)
            {
                returnVal = new Vector2(
                    (float)(toRotate.X * Math.Cos(rotation) - toRotate.Y * -Math.Sin(rotation)),
                    (float)(toRotate.X * -Math.Sin(rotation) + toRotate.Y * Math.Cos(rotation)));
            }
            return returnVal;
        }

        private void OnAnyPan()
        {
            // Pans by how far the raw pointer moved since the previous input state.
            if (CanUserPan)
            {
                Vector2 currentInputPos = Vector2.One, lastInputPos = Vector2.One;
                GetInputInformation(out currentInputPos, out lastInputPos);

                // Vector2.Zero counts as no position. GetInputInformation returns (1, 1) for both
                // positions when there is no input manager. In those cases, or when the pointer
                // has not moved, nothing pans.
                if (lastInputPos != Vector2.Zero && currentInputPos != Vector2.Zero)
                {
                    if (lastInputPos != currentInputPos)
                    {
                        // Example: the pointer moves 30 px right at zoom 2, so last minus current
                        // is (-30, 0) and the pan vector is (-15, 0). Lowering the pan offset
                        // shifts the content right, with the pointer.
                        Vector2 panVector = (lastInputPos - currentInputPos) / this.Zoom_Scale;//Note we divide by zoom so that panning doesn't move faster when zoomed in
                        Vector2 rotatedPanVector = RotateVectorByRotationOfPanel(panVector);
                        this.PanPanel(rotatedPanVector);
                    }
                }
            }
        }
        private void OnPanGestureImage(GestureSample gesture, ref bool handled)
        {
            // Marks the drag handled only when panning is allowed. The gesture sample itself is
            // not read; movement comes from the input manager.
            if (this.CanUserPan)
            {
                handled = true;
                this.OnAnyPan();
            }
        }
        private void OnOtherGestureImage(GestureSample gesture, ref bool handled)
        {
            if (this.CanUserZoom && gesture.GestureType == GestureType.DoubleTap)
            {
                handled = true;
                // Each double tap adds 0.5 to the zoom. Past MaxZoom the target becomes 0, which
                // ZoomPanelOnVisibleCenter clamps to 1. With MaxZoom 3, taps step 1, 1.5, 2, 2.5,
                // 3 and then animate back to 1.
                float newZoom = this.Zoom_Scale.X + ZOOM_DOUBLE_TAP_INCREMENTS;
                if (newZoom < MIN_ZOOM || newZoom > _MaxZoom)
                {
                    newZoom = 0;//Since we animate this will have no apparent effect
                }
                this.ZoomPanelOnVisibleCenter(newZoom, this.PanelZoomAnimationDuration);
            }
            else if(this.CanUserPinchZoomPan && gesture.GestureType == GestureType.Pinch)
            {
                handled = true;
                if (_IsFirstPinch)
                {
                    _IsFirstPinch = false;
                }
                else
                {
                    // Rotation runs before the pinch pan because HandlePinch rotates its pan
                    // vectors by the updated rotation offset.
                    this.HandleRotationFromPinch(gesture);
                    this.HandlePinch(gesture);
                }
            }
            else if (this.CanUserPan && gesture.GestureType == GestureType.FreeDrag)
            {
                // A FreeDrag that reaches this handler is forwarded to the drag handler.
                this.OnPanGestureImage(gesture, ref handled);
            }
        }

        private void GetInputInformation(out Vector2 currentInputPos, out Vector2 lastInputPos)
        {
            // Both outputs default to (1, 1), equal values that callers read as no movement.
            currentInputPos = Vector2.One; lastInputPos = Vector2.One;
            
            if(this._Engine != null && this._Engine.InputMgr != null)
            {
                currentInputPos = this._Engine.InputMgr.CurrentRawInputPosition;
                lastInputPos = this._Engine.InputMgr.LastRawInputPosition;
            }
        }

        /// <summary>
        /// Each pinch sample does three things: it pans by the pointer movement as a drag would,
        /// pans again by the reverse of the second touch's delta, then scales the zoom by the
        /// change in finger spacing relative to the panel's smaller side.
        /// </summary>
        private void HandlePinch(GestureSample gesture)
        {
            Vector2 currentInputPos = Vector2.One, lastInputPos = Vector2.One;
            GetInputInformation(out currentInputPos, out lastInputPos);

            if (lastInputPos != Vector2.Zero && currentInputPos != Vector2.Zero)
            {
                if (lastInputPos != currentInputPos)
                {
                    this.OnAnyPan();

                    Vector2 panVector = (gesture.Delta2 * -1) / this.Zoom_Scale;//Note we divide by zoom so that panning doesn't move faster when zoomed in
                    Vector2 rotatedPanVector = RotateVectorByRotationOfPanel(panVector);
                    this.PanPanel(rotatedPanVector);

                    // The spacing before this sample comes from subtracting each touch's delta
                    // from its position.
                    float oldDistance = Vector2.Distance(gesture.Position - gesture.Delta, gesture.Position2 - gesture.Delta2);
                    float currentDistance = Vector2.Distance(gesture.Position, gesture.Position2);
                    float difference = currentDistance - oldDistance;
                    float distanceChange = Math.Abs(difference);
                    // Example: an 800x600 panel gives a 600 px reference. Fingers moving from 200
                    // to 260 px apart give a factor of 0.1, so zoom 2 becomes 2.2; closing to 140
                    // px gives -0.1 and zoom 1.8. A change larger than 600 px in one sample is
                    // ignored.
                    int minDimension = _Width > _Height ? _Height : _Width;
                    if (distanceChange <= minDimension)
                    {
                        float factor = distanceChange / minDimension;
                        if (difference < 0)
                        {
                            factor *= -1;
                        }

                        float newZoom = Zoom_Scale.X + (factor * Zoom_Scale.X);
                        this.SetZoom(newZoom);
                    }
                }
            }
        }
        private void HandleRotationFromPinch(GestureSample gesture)
        {
            // Changes Zoom_RotationOffset by the angle the line between the two touches turned
            // during this sample. It does not rebuild PanelMatrix itself; the SetPanOrigin or
            // SetZoom calls that HandlePinch makes afterwards do.
            if (_CanUserPinchRotate)
            {
                Vector2 oldPosition1 = gesture.Position - gesture.Delta;
                Vector2 oldPosition2 = gesture.Position2 - gesture.Delta2;
                Vector2 oldPositionVector = oldPosition2 - oldPosition1;
                Vector2 newPositionVector = gesture.Position2 - gesture.Position;
                oldPositionVector.Normalize();
                newPositionVector.Normalize();
                // Both spacing vectors are normalized so their dot product is the cosine of the
                // turn; equal directions mean no turn.
                if (oldPositionVector != newPositionVector && oldPositionVector != Vector2.Zero && newPositionVector != Vector2.Zero)
                {
                    //Calculate Angle between 2 Vectors (http://mathworld.wolfram.com/Point-LineDistance2-Dimensional.html)
                    //This can be used to tell us rotaion direction
                    int rotationDirection = oldPositionVector.X * -newPositionVector.Y + oldPositionVector.Y * newPositionVector.X > 0 ? 1 : -1;
                    // The sign expression above is the negated 2D cross product of the old and new
                    // vectors. Together with the subtraction below, the offset grows by the angle
                    // when the cross product is positive and shrinks when it is negative. Acos
                    // gives the unsigned angle.
                    float angleDelta = (float)Math.Acos(Vector2.Dot(oldPositionVector, newPositionVector));
                    // Rounding can push the dot product just past 1 or -1, where Acos returns NaN;
                    // such a sample changes nothing.
                    if (!float.IsNaN(angleDelta))
                    {
                        this.Zoom_RotationOffset -= angleDelta * rotationDirection;
                    }
                }
            }
        }

        private void RecalculateCurrentZoomBounds()
        {
            // Caches bounds for the current zoom. ClampZoomInBounds reads only this cache, so
            // after a zoom change this must run before it.
            this._LastKnownZoomBounds = this.CalculateZoomBoundsAtSize(this._Zoom_Scale.X);
        }
        /// <summary>
        /// Returns x = bound x
        /// y = bound y
        /// z = lower bound x
        /// w = lower bound y
        /// </summary>
        /// <returns>A vector with the 2 bounding points that you can pan the full panel at the given zoom level within</returns>
        private Vector4 CalculateZoomBoundsAtSize(float panelZoom)
        {
            // Works out how far the pan offset may move at a given zoom. Content size is render
            // size times zoom times Scale. The overflow beyond Width is divided by an
            // origin-dependent factor and by zoom to give the minimum, and the maximum lies
            // overflow/zoom beyond it. Example with Origin (0, 0), Width 800, render width 800,
            // Scale 1: at zoom 2 the overflow and factor are both 800, so X runs from -0.5 to
            // 399.5; at zoom 1 the range is 0 to 0, meaning no panning.
            float xRight, xLeft, yTop, yBottom;

            // The zoom is clamped into MIN_ZOOM..MaxZoom, so asking for bounds at 0.5 returns the
            // bounds at 1.
            if (panelZoom < MIN_ZOOM)
            {
                panelZoom = MIN_ZOOM;
            }
            if(panelZoom > this.MaxZoom)
            {
                panelZoom = MaxZoom;
            }

            Vector2 panelZoomVector = new Vector2(panelZoom);//The bounds we calculate are based off the zoom level so we calculate a bit more readable

            //Get the position of a theoretical zoomed in actual position
            int renderWidth = this.LastKnownContentInfo != null ? this.LastKnownContentInfo.RenderWidth : this.Width;
            // Uses the content's render size when LastKnownContentInfo is set, otherwise the
            // panel's own Width and Height.
            int renderHeight = this.LastKnownContentInfo != null ? this.LastKnownContentInfo.RenderHeight : this.Height;
            // When Origin is nonzero, the factor below is Width / Origin instead. Origin (400,
            // 300) on an 800x600 panel gives 2 on both axes, so at zoom 2 X runs from -200 to 200
            // and Y from -150 to 150.
            Vector2 theoreticalZoomedInContentBounds = new Vector2((float)(renderWidth) * panelZoomVector.X * Scale.X, (float)(renderHeight) * panelZoomVector.Y * Scale.Y);
            //Calculate where this zoomed in content is being positioned at
            Vector2 startingContentOffsetFromOrigin = new Vector2(
                Origin.X == 0 ? theoreticalZoomedInContentBounds.X - this.Width : this.Width / Origin.X,
                Origin.Y == 0 ? theoreticalZoomedInContentBounds.Y - this.Height : this.Height / Origin.Y);

            //Bounds are the spaces we can move around in - the top left is the top left bound, and the center is the bottom right bound, movement can occur between the 2 values on their axis
            //Idea: Find the furthest you can go to view the opposing side, divide that amount by the scale of the zoom
            //This gives us half the distance we can pan around in each direction
            if (startingContentOffsetFromOrigin.X == 0)
            {
                //The starting content offset should always be > xBoxX so this shouldn't be an issue. Removing a startingContentOffsetFromOrigin == 0 will reveal why this exists
                startingContentOffsetFromOrigin.X = 1;
            }
            // A zero factor, for example when content exactly fills the panel and Origin is zero,
            // becomes 1 to avoid dividing by zero. The overflow is then zero too, so that axis
            // gets bounds of 0.
            if (startingContentOffsetFromOrigin.Y == 0)
            {
                startingContentOffsetFromOrigin.Y = 1;
            }
            float topLeftPanelXOffsetAtMaxLeft = 0, topLeftPanelYOffsetAtMaxLeft = 0;//The pan offset for the far left of the pan box
            float topLeftPanelXOffsetAtMaxRight = 0, topLeftPanelYOffsetAtMaxRight = 0;//The pan offset for the far right of the box
            topLeftPanelXOffsetAtMaxLeft = -((theoreticalZoomedInContentBounds.X - Width) / startingContentOffsetFromOrigin.X) / panelZoomVector.X;
            topLeftPanelYOffsetAtMaxLeft = -((theoreticalZoomedInContentBounds.Y - Height) / startingContentOffsetFromOrigin.Y) / panelZoomVector.Y;
            topLeftPanelXOffsetAtMaxRight = topLeftPanelXOffsetAtMaxLeft  + (theoreticalZoomedInContentBounds.X - Width) / panelZoomVector.X;
            topLeftPanelYOffsetAtMaxRight = topLeftPanelYOffsetAtMaxLeft + (theoreticalZoomedInContentBounds.Y - Height) / panelZoomVector.Y;

            xLeft = topLeftPanelXOffsetAtMaxLeft;//We are checking the top left bounds of the box
            xRight = topLeftPanelXOffsetAtMaxRight;

            yTop = topLeftPanelYOffsetAtMaxLeft;//We are checking the top left bounds of the box
            yBottom = topLeftPanelYOffsetAtMaxRight;

            // Content smaller than the panel makes the minimum exceed the maximum; both then
            // collapse to 0 so that axis cannot pan.
            if (topLeftPanelXOffsetAtMaxLeft > topLeftPanelXOffsetAtMaxRight)
            {
                xLeft = 0;
                xRight = 0;
            }
            if (topLeftPanelYOffsetAtMaxLeft > topLeftPanelYOffsetAtMaxRight)
            {
                yTop = 0;
                yBottom = 0;
            }

            // Packed as (min X, min Y, max X, max Y), the layout that ClampZoomInBounds and the
            // pan-percent argument read.
            return new Vector4(xLeft, yTop, xRight, yBottom);
        }

        private void ClampZoomInBounds()
        {
            // Clamps each axis of Zoom_OffsetOrigin into _LastKnownZoomBounds separately. It does
            // not rebuild PanelMatrix, so callers follow with RecalculatePanelMatrix.
            if(this.Zoom_OffsetOrigin.X < _LastKnownZoomBounds.X)
            {
                this.Zoom_OffsetOrigin = new Vector2(_LastKnownZoomBounds.X, this.Zoom_OffsetOrigin.Y);
            }
            else if(this.Zoom_OffsetOrigin.X > _LastKnownZoomBounds.Z)
            {
                this.Zoom_OffsetOrigin = new Vector2(_LastKnownZoomBounds.Z, this.Zoom_OffsetOrigin.Y);
            }

            if (this.Zoom_OffsetOrigin.Y < _LastKnownZoomBounds.Y)
            {
                this.Zoom_OffsetOrigin = new Vector2(this.Zoom_OffsetOrigin.X, _LastKnownZoomBounds.Y);
            }
            else if (this.Zoom_OffsetOrigin.Y > _LastKnownZoomBounds.W)
            {
                this.Zoom_OffsetOrigin = new Vector2(this.Zoom_OffsetOrigin.X, _LastKnownZoomBounds.W);
            }
        }

        public bool SetArgument(string name, string value)
        {
            // Applies one named setting from a string. The result starts true, so a null or empty
            // value, or a name no case matches, returns true without changing anything; each case
            // sets it to false first. Numbers are parsed with float.TryParse or int.TryParse under
            // the current culture.
            bool returnVal = true;
            if (!string.IsNullOrEmpty(value))
            {
                value = value.Trim();
                switch (name)
                {
                    case PINCHZOOMARG_PANPERCENT:
                        // Needs a nonzero panel size; otherwise nothing is applied and the result
                        // stays true.
                        if (this.Width != 0 && this.Height != 0)
                        {
                            returnVal = false;
                            //value should be something like (W: 0-1[0 to 1] *PanelWidth) (H: 0-1 * PanelHeight)
                            string[] percents = value.Split(' ');
                            float xPercent = 0;
                            float yPercent = 0;
                            // The value holds one or two fractions separated by a space. A single
                            // fraction is used for both axes, and so is the first when the second
                            // fails to parse.
                            if (percents != null && percents.Length > 0 && float.TryParse(percents[0], out xPercent))
                            {
                                if (percents.Length <= 1 || !float.TryParse(percents[1], out yPercent))
                                {
                                    yPercent = xPercent;
                                }

                                // Each fraction is placed between the cached bounds: with X bounds
                                // -0.5 to 399.5, "0.5" pans X to 199.5. Fractions outside 0..1 are
                                // then clamped by SetPanOrigin.
                                float xBound = this._LastKnownZoomBounds.Z - this._LastKnownZoomBounds.X;
                                float yBound = this._LastKnownZoomBounds.W - this._LastKnownZoomBounds.Y;

                                xPercent *= xBound;
                                yPercent *= yBound;

                                xPercent += this._LastKnownZoomBounds.X;
                                yPercent += this._LastKnownZoomBounds.Y;

                                this.SetPanOrigin(new Vector2(xPercent, yPercent));
                            }
                        }
                        break;
                    case PINCHZOOMARG_ROTATION:
                        returnVal = false;
                        //value should be something like (int[angle])
                        float angleOffset = 0;
                        // Degrees are converted to radians, so "90" gives about 1.5708. The same
                        // bounds, clamp and matrix steps as SetRotation follow, without its
                        // SupportsZoomableControls check.
                        if (float.TryParse(value, out angleOffset))
                        {
                            this.Zoom_RotationOffset = MathHelper.ToRadians(angleOffset);
                            this.RecalculateCurrentZoomBounds();
                            this.ClampZoomInBounds();
                            this.RecalculatePanelMatrix();
                            returnVal = true;
                        }
                        break;
                    case PINCHZOOMARG_ROTATION_RADS:
                        returnVal = false;
                        //value should be something like (int[angle])
                        float angleOffsetRads = 0;
                        // Radians are stored as given, with the same follow-up steps.
                        if (float.TryParse(value, out angleOffsetRads))
                        {
                            this.Zoom_RotationOffset = angleOffsetRads;
                            this.RecalculateCurrentZoomBounds();
                            this.ClampZoomInBounds();
                            this.RecalculatePanelMatrix();
                            returnVal = true;
                        }
                        break;
                    case PINCHZOOMARG_MAXZOOMLEVEL:
                        returnVal = false;
                        //value should be something like (int[2, 3...10])
                        int zoomLevel = 1;
                        if (int.TryParse(value, out zoomLevel))
                        {
                            // Values below 1 become 1, and the MaxZoom setter caps at 10. SetZoom
                            // with the current zoom then pulls the zoom down when it exceeds the
                            // new limit; for example, zoom 3 with "2" becomes 2.
                            if (zoomLevel < 1)
                            {
                                zoomLevel = 1;
                            }

                            this.MaxZoom = zoomLevel;
                            this.SetZoom(this.Zoom_Scale.X);
                            this.RecalculatePanelMatrix();
                        }
                        break;
                    case PINCHZOOMARG_ZOOMLEVEL:
                        //value should be something like (int[1])
                        returnVal = false;
                        float requestZoomLevel = 1;
                        if (float.TryParse(value, out requestZoomLevel))
                        {
                            // Capped at MaxZoom here; SetZoom also lifts values below 1 to 1.
                            if (requestZoomLevel > this.MaxZoom)
                            {
                                requestZoomLevel = this.MaxZoom;
                            }

                            this.SetZoom(requestZoomLevel);
                            this.RecalculatePanelMatrix();
                        }
                        break;
                }
            }
            return returnVal;
        }
        #endregion
        #endregion
        #endregion

        //DELEGATES
        public delegate void OnZoomLevelChangedDelegate(float newZoom);
        /// <summary>
        /// Multicast delegate behind AddZoomChangedListener and RemoveZoomChangedListener. The
        /// Zoom_Scale setter invokes it with the new zoom, and Dispose clears it.
        /// </summary>
        public OnZoomLevelChangedDelegate OnZoomLevelChanged;
        #region Constants
        /// <summary>
        /// Minimum Zoom is 1, as any thing smaller then this does not need to happen because all your viewable content is already viewable.
        /// </summary>
        public const int MIN_ZOOM = 1;
        /// <summary>
        /// During a double tap we zoom the panel on the visible center (this is a panel center as it might move off screen)
        /// </summary>
        public const float ZOOM_DOUBLE_TAP_INCREMENTS = 0.5f;
        #endregion

        /// <summary>
        /// Render size, scale and position of the displayed content. The bounds calculation and the
        /// point, rectangle and zoom-to commands read it; when it is null they fall back to the
        /// panel size, scale 1 and position zero.
        /// </summary>
        public ImagePanelRenderInformation LastKnownContentInfo;

        public PanelScaler(RENRORIXGameEngine engine, IMCPContentMgr contentManager, PanelScaler parent, String name, int startingwidth, int startingheight)
            : base(null, contentManager, parent)
        {
            // _Engine is set before Construction, which reads it for the default size of a
            // parentless panel.
            _Engine = engine;
            Construction(parent, name, startingwidth, startingheight);
            _Done = true;
            if (this.Parent != null)
            {
                this.Parent.AddParentRemovedHandler(OnParentRemoved);
            }
        }
        public PanelScaler(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler parent, String name, int startingwidth = 0, int startingheight = 0)
            : base(parentScreen, contentManager, parent)
        {
            // With no parent panel, the screen, cast to GameScreen, is passed to Construction as
            // the parent whose size is copied.
            if (parent == null)//use screen scaler
            { Construction((GameScreen)parentScreen, name, startingwidth, startingheight); }
            else
            {
                Construction(parent, name, startingwidth, startingheight);
            }
            if (this.Parent != null)
            {
                this.Parent.AddParentRemovedHandler(OnParentRemoved);
            }
            _Done = true;
        }
        private void Construction(PanelScaler parent, String name, int startingwidth, int startingheight)
        {
            // Shared setup, also rerun by ResetOriginalSize. It resets the zoom, pan and rotation
            // offsets, picks the parent and starting size, forces Scale back to 1 and rebuilds
            // PanelMatrix. A positive width or height argument overrides the inherited value.
            _Name = name;
            // Visible is read here and written back after sizing.
            bool vis = this.Visible;
            this.Zoom_OffsetOrigin = Vector2.Zero;
            this.Zoom_RotationOffset = 0;
            this.Zoom_Scale = new Vector2(1);

            // Without a parent, the size comes from the engine's native screen dimensions when an
            // engine and default screen exist. Otherwise only positive arguments set a size.
            if (parent == null)
            {
                //non virtual size
                if (this._Engine != null && this._Engine.DefaultScreen != null)
                {
                    this.ParentScaler = this._Engine.DefaultScreen.Panel;
                    this._StartingWidth = this._Engine.NativeGameScreenDimensions.Width;
                    // _StartingWidth is set before Width, so the Width setter computes Scale.X as
                    // 1 rather than dividing by an old or zero baseline.
                    this.Width = this._Engine.NativeGameScreenDimensions.Width;
                    this._StartingHeight = this._Engine.NativeGameScreenDimensions.Height;
                    this.Height = this._Engine.NativeGameScreenDimensions.Height;
                }
                if (startingwidth > 0)
                {
                    this._StartingWidth = startingwidth;
                    this.Width = startingwidth;
                }
                if (startingheight > 0)
                {
                    this._StartingHeight = startingheight;
                    this.Height = startingheight;
                }
                // Scale is forced to 1 whatever the Width and Height setters derived.
                this._Scale = Vector2.One;
                this.Visible = vis;
            }
            else
            {
                // With a parent, its current Width and Height become the starting size unless
                // positive arguments override them.
                this.ParentScaler = parent;
                this._StartingWidth = parent.Width;
                this.Width = parent.Width;
                if (startingwidth > 0)
                {
                    this._StartingWidth = startingwidth;
                    this.Width = startingwidth;
                }
                this._StartingHeight = parent.Height;
                this.Height = parent.Height;
                if (startingheight > 0)
                {
                    this._StartingHeight = startingheight;
                    this.Height = startingheight;
                }
                this._Scale = Vector2.One;
                this.Visible = vis;
            }
            RecalculatePanelMatrix();
            _Initialized = true;
        }
        protected override void OnParentRemoved()
        {
            // Passes the parent's removal on to this panel's own ParentRemoved listeners, if there
            // are any.
            if (this.ParentRemoved != null)
            {
                this.ParentRemoved();
            }
        }
        public void ResetOriginalSize(int width, int height)
        {
            // Reruns Construction with the current ParentScaler and name, so it also resets zoom,
            // pan and rotation. After a parentless construction, ParentScaler may hold the default
            // screen panel, and the fallback size then comes from that panel.
            this.Construction(this.ParentScaler, this.Name, width, height);
        }
        public override void Update(GameTime gameTime)
        {
            //Reset isFirstPinch so when we pinch, we wont get the first gesture
            if (_Engine.InputMgr.CurrentRawMouseState.LeftButton != ButtonState.Pressed)
            {
                _IsFirstPinch = true;
            }

            base.Update(gameTime);
        }

        public override void Draw()
        {
            // Draws the panel's own border and background, then calls base.Draw. Each piece is
            // drawn just above Depth, at scale 1/Zoom_Scale and shifted by
            // _Background_PositionOffset; RecalculatePanelMatrix derives that offset from the
            // current zoom and pan.
            Color backgroundColor = this.BackgroundColor;
            //Panel has rounded corners - we need to draw this correctly.
            if (this._IsRoundedRectangle == false)
            {
                //Draw border
                if(this._BorderThickness > 0 && _BorderColor.A != 0)
                {
                    // Square path: the border and background are skipped when their own alpha or
                    // ScreenComponentColor's alpha is zero.
                    if (ScreenComponentColor.A != 0)
                    {
                        // The top strip starts at (-t, -t) and spans the starting width plus both
                        // sides, so thickness 2 on width 100 gives 104 px.
                        _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem,
                            new Vector2((float)(-BorderThickness), (float)(-_BorderThickness)) + _Background_PositionOffset,
                            _StartingWidth + _BorderThickness * 2,
                            _BorderThickness,
                            _BorderColor,
                            0,
                            Vector2.Zero, Vector2.One / this.Zoom_Scale, Depth + 0.00001f);

                        // The left strip covers only the starting height; the top and bottom
                        // strips cover the corners.
                        _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem,
                            new Vector2((float)(-BorderThickness), 0) + _Background_PositionOffset,
                            _BorderThickness, _StartingHeight,
                            _BorderColor, 0,
                            Vector2.Zero, Vector2.One / this.Zoom_Scale, Depth + 0.00001f);

                        // The right strip starts exactly at the starting width, outside the
                        // background.
                        _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem,
                            new Vector2((float)(_StartingWidth), 0) + _Background_PositionOffset,
                            _BorderThickness,
                            _StartingHeight,
                            _BorderColor,
                            0,
                            Vector2.Zero, Vector2.One / this.Zoom_Scale, Depth + 0.00001f);

                        // The bottom strip starts at the starting height and, like the top strip,
                        // spans the full width plus both sides.
                        _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem,
                            new Vector2((float)(-BorderThickness), (float)(_StartingHeight)) + _Background_PositionOffset,
                            _StartingWidth + _BorderThickness * 2,
                            _BorderThickness,
                            _BorderColor,
                            0,
                            Vector2.Zero, Vector2.One / this.Zoom_Scale, Depth + 0.00001f);
                    }
                }

                if (backgroundColor.A != 0)
                {
                    if (ScreenComponentColor.A != 0)
                    {
                        //Draw Background
                        _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem,
                                               Vector2.Zero + _Background_PositionOffset,
                                               _StartingWidth, _StartingHeight,
                                               backgroundColor, 0,
                                               Vector2.Zero, Vector2.One / this.Zoom_Scale, Depth + 0.00001f);
                    }
                }
            }
            else
            {
                // Rounded path: ellipse anchors are the four corners pulled in by their radii. The
                // top right anchor moves left, the bottom left moves up, and the bottom right
                // moves both ways. These use Width and Height, while the filled rectangles below
                // use the starting size.
                Vector2 topLeft = Vector2.Zero, topRight = new Vector2((float)this.Width, topLeft.Y), bottomLeft = new Vector2(topLeft.X, (float)this.Height), bottomRight = new Vector2((float)this.Width - topLeft.X, (float)this.Height - topLeft.Y);
                topRight -= new Vector2(this.CornerRadiusTopRight, 0);
                bottomLeft -= new Vector2(0, this.CornerRadiusBottomLeft);
                bottomRight -= new Vector2(CornerRadiusBottomRight, CornerRadiusBottomRight);
                // Border anchors: the top left moves out by the thickness on both axes, the top
                // right moves up, the bottom left moves left, and the bottom right stays put.
                Vector2 topLeftBorder = new Vector2(topLeft.X - _BorderThickness, topLeft.Y - _BorderThickness), topRightBorder = new Vector2(topRight.X, topRight.Y - BorderThickness), bottomLeftBorder = new Vector2(bottomLeft.X - BorderThickness, bottomLeft.Y), bottomRightBorder = new Vector2(bottomRight.X, bottomRight.Y);

                //Draw the corner rounded rectangles
                //Draw the Border First
                //Border Edges
                if (this._BorderThickness > 0 && this._BorderColor.A != 0)
                {
                    // The rounded border uses the same alpha checks as the square path. Its four
                    // straight edges are shortened by their two corner radii, and corner ellipses
                    // of radius plus thickness fill the gaps.
                    if (ScreenComponentColor.A != 0)
                    {
                    _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(topLeftBorder.X + this.CornerRadiusTopLeft + _BorderThickness, topLeftBorder.Y) + _Background_PositionOffset, this._StartingWidth - ((int)this.CornerRadiusTopLeft + (int)this.CornerRadiusTopRight) + _BorderThickness / 2, _BorderThickness, this._BorderColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);
                    _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(topLeftBorder.X, this.CornerRadiusTopLeft) + _Background_PositionOffset, this._BorderThickness, this._StartingHeight - ((int)this.CornerRadiusTopLeft + (int)this.CornerRadiusBottomLeft) + _BorderThickness / 2, this._BorderColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);
                    _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(topRightBorder.X + this.CornerRadiusTopRight, this.CornerRadiusTopRight) + _Background_PositionOffset, this._BorderThickness, this._StartingHeight - ((int)this.CornerRadiusTopRight + (int)this.CornerRadiusBottomRight) + _BorderThickness / 2, this._BorderColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);
                    _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(bottomLeftBorder.X + this.CornerRadiusBottomLeft + BorderThickness, bottomLeftBorder.Y + this.CornerRadiusBottomLeft) + _Background_PositionOffset, this._StartingWidth - ((int)this.CornerRadiusBottomLeft + (int)this.CornerRadiusBottomRight) + _BorderThickness / 2, _BorderThickness, this._BorderColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);
                    
                    //Border Corners
                    if (this.CornerRadiusTopLeft > 0)
                        _Engine.DrawEllipseObject(this as RENRORIX.Contracts.IMCPRenderItem, topLeftBorder + _Background_PositionOffset, (int)this.CornerRadiusTopLeft + this._BorderThickness, (int)this.CornerRadiusTopLeft + this._BorderThickness, this._BorderColor, 0, this._BorderThickness, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f, null, false, false, true, null, 3);
                    if (this.CornerRadiusTopRight > 0)
                        _Engine.DrawEllipseObject(this as RENRORIX.Contracts.IMCPRenderItem, topRightBorder + _Background_PositionOffset, (int)this.CornerRadiusTopRight + this._BorderThickness, (int)this.CornerRadiusTopRight + this._BorderThickness, this._BorderColor, 0, this._BorderThickness, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f, null, false, false, true, null, 2);
                    if (this.CornerRadiusBottomLeft > 0)
                        _Engine.DrawEllipseObject(this as RENRORIX.Contracts.IMCPRenderItem, bottomLeftBorder + _Background_PositionOffset, (int)this.CornerRadiusBottomLeft + this._BorderThickness, (int)this.CornerRadiusBottomLeft + this._BorderThickness, this._BorderColor, 0, this._BorderThickness, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f, null, false, false, true, null, 4);
                    if (this.CornerRadiusBottomRight > 0)
                        _Engine.DrawEllipseObject(this as RENRORIX.Contracts.IMCPRenderItem, bottomRightBorder + _Background_PositionOffset, (int)this.CornerRadiusBottomRight + this._BorderThickness, (int)this.CornerRadiusBottomRight + this._BorderThickness, this._BorderColor, 0, this._BorderThickness, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f, null, false, false, true, null, 1);
                    }
                }

                //Draw The main rounded rectangle
                //Draw the Top Left Corner
                if (this.CornerRadiusTopLeft > 0)
                    _Engine.DrawEllipseObject(this as RENRORIX.Contracts.IMCPRenderItem, topLeft + _Background_PositionOffset, (int)this.CornerRadiusTopLeft, (int)this.CornerRadiusTopLeft, this.BackgroundColor, 0, this._BorderThickness, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f, null, true, false, true, null, 3);
                // The background is built quadrant by quadrant around the midpoint of the starting
                // size. Each quadrant is a corner ellipse, a rectangle beside it reaching the
                // vertical midline, and a strip along its outer edge reaching the horizontal
                // midline. Unlike the square path, these pieces are drawn without alpha checks.
                _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(topLeft.X + this.CornerRadiusTopLeft, topLeft.Y) + _Background_PositionOffset, this._StartingWidth / 2 - (int)this.CornerRadiusTopLeft, this._StartingHeight / 2, this.BackgroundColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);
                _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(topLeft.X, topLeft.Y + this.CornerRadiusTopLeft) + _Background_PositionOffset, (int)this.CornerRadiusTopLeft, this._StartingHeight / 2 - (int)this.CornerRadiusTopLeft, this.BackgroundColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);

                //Draw the top right corner
                if (this.CornerRadiusTopRight > 0)
                    _Engine.DrawEllipseObject(this as RENRORIX.Contracts.IMCPRenderItem, topRight + _Background_PositionOffset, (int)this.CornerRadiusTopRight, (int)this.CornerRadiusTopRight, this.BackgroundColor, 0, this._BorderThickness, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f, null, true, false, true, null, 2);
                // The right half takes the width left after integer division: a starting width of
                // 101 gives a left half of 50 and a right half of 51, so the halves meet without a
                // gap.
                _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(this._StartingWidth / 2, topRight.Y) + _Background_PositionOffset, this._StartingWidth - this._StartingWidth / 2 - (int)this.CornerRadiusTopRight, this._StartingHeight / 2, this.BackgroundColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);
                _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(this._StartingWidth - this.CornerRadiusTopRight, topRight.Y + this.CornerRadiusTopRight) + _Background_PositionOffset, (int)this.CornerRadiusTopRight, this._StartingHeight / 2 - (int)this.CornerRadiusTopRight, this.BackgroundColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);

                //Draw the bottom left corner
                if (this.CornerRadiusBottomLeft > 0)
                    _Engine.DrawEllipseObject(this as RENRORIX.Contracts.IMCPRenderItem, bottomLeft + _Background_PositionOffset, (int)this.CornerRadiusBottomLeft, (int)this.CornerRadiusBottomLeft, this.BackgroundColor, 0, this._BorderThickness, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f, null, true, false, true, null, 4);
                // The bottom half likewise uses the starting height minus its integer half, so odd
                // heights leave no gap.
                _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(bottomLeft.X + CornerRadiusBottomLeft, this._StartingHeight / 2) + _Background_PositionOffset, this._StartingWidth / 2 - (int)CornerRadiusBottomLeft, this._StartingHeight - this._StartingHeight / 2, this.BackgroundColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);
                _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(bottomLeft.X, this._StartingHeight / 2) + _Background_PositionOffset, (int)this.CornerRadiusBottomLeft, this._StartingHeight - this._StartingHeight / 2 - (int)this.CornerRadiusBottomLeft, this.BackgroundColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);

                //Draw the bottom right corner
                if (this.CornerRadiusBottomRight > 0)
                    _Engine.DrawEllipseObject(this as RENRORIX.Contracts.IMCPRenderItem, bottomRight + _Background_PositionOffset, (int)this.CornerRadiusBottomRight, (int)this.CornerRadiusBottomRight, this.BackgroundColor, 0, this._BorderThickness, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f, null, true, false, true, null, 1);
                _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(this._StartingWidth / 2, this._StartingHeight / 2) + _Background_PositionOffset, this._StartingWidth - this._StartingWidth / 2 - (int)this.CornerRadiusBottomRight, this._StartingHeight - this._StartingHeight / 2, this.BackgroundColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);
                _Engine.DrawRectObject(this as RENRORIX.Contracts.IMCPRenderItem, new Vector2(this._StartingWidth - this.CornerRadiusBottomRight, this._StartingHeight / 2) + _Background_PositionOffset, (int)this.CornerRadiusBottomRight, this._StartingHeight - this._StartingHeight / 2 - (int)this.CornerRadiusBottomRight, this.BackgroundColor, 0, Vector2.Zero, Vector2.One / this.Zoom_Scale, this.Depth + 0.00001f);
            }

            base.Draw();

        }

        /// <summary>
        /// So that we can have control to set to done if we have things to do still, even when the panel is removed
        /// </summary>
        public void ForceSetDone(bool val)
        {
            // Sets _Done directly, overriding the true the constructors set.
            this._Done = val;
        }

        public override void Dispose()
        {
            // Detaches the gesture handlers and zoom listeners before base disposal, then clears
            // the parent reference and name.
            UnhookZoomDelegates();
            OnZoomLevelChanged = null;
            base.Dispose();
            this.ParentScaler = null;
            this._Name = null;
        }
        public override void SignalTicketOfItemReset()
        {
        }

        public void StopAllZoomTransitions(bool forceFinish = true)
        {
            // Cancels the running pan, zoom and rotation transitions by name. forceFinish is
            // passed to TransHelper unchanged, and a null TransHelper skips the calls.
            TransHelper?.ForceCancelTransitionImmediate("PANELPAN", forceFinish);
            TransHelper?.ForceCancelTransitionImmediate("PANELZOOM", forceFinish);
            TransHelper?.ForceCancelTransitionImmediate("PANELROTATE", forceFinish);
        }
        public virtual void ScaleToFit(ZoomAnimationData animationData)
        {
            // Animates the zoom back to 1, the lowest allowed level, and leaves the pan offset as
            // it is.
            this.AnimateZoom(1, animationData);
        }
        public virtual void PanTo(int x, int y, int floor, ZoomAnimationData animationData)
        {
            // Converts the content point into a pan offset and animates there; the zoom is not
            // changed.
            Vector2 toPositionPos = this.ConvertPositionToOriginOffset(x, y, _LastKnownZoomBounds);
            this.AnimatePan(toPositionPos, animationData);
        }
        public virtual void PanToBreadcrumb(int breadcrumbIndex, ZoomAnimationData animationData)
        {
        }
        public virtual void ZoomBy(float factor, ZoomAnimationData animationData)
        {
            // Multiplies the current zoom: 2 with factor 1.5 targets 3, which AnimateZoom then
            // clamps to 1..MaxZoom.
            this.AnimateZoom(this.Zoom_Scale.X * factor, animationData);
        }
        public virtual void ZoomTo(float scale, ZoomAnimationData animationData)
        {
            // The requested scale is divided by the content's RenderScale first, so with
            // RenderScale 0.5 a ZoomTo of 1 targets zoom 2.
            this.AnimateZoom(this.GetCalculateZoomToValue(scale), animationData);
        }
        public virtual void ZoomToBreadcrumb(float scale, int breadcrumbIndex, ZoomAnimationData animationData)
        {
        }
        public virtual void ZoomAboutPoint(float scale, int x, int y, int floor, ZoomAnimationData animationData)
        {
            //Stuffs for where we are and where things are going to
            Vector2 picOffsetPos = this.LastKnownContentInfo != null ? this.LastKnownContentInfo.RenderPosition : Vector2.Zero;
            // Maps the content point into panel space and measures its distance from Origin in
            // units of Origin, or of the point itself on an axis where Origin is zero. That ratio
            // scales the minimum bounds at the new zoom, and the result takes the sign of the
            // point's direction from Origin. Example: 800x600 panel, Origin (400, 300), no content
            // info, point (600, 300), zoom 2. The ratio is (0.5, 0) and the minimum bounds are
            // (-200, -150), so the pan targets (100, 0).
            Vector2 scaledPos = new Vector2(x, y) * (this.LastKnownContentInfo != null ? this.LastKnownContentInfo.RenderScale : 1);
            Vector2 toPositionPos = scaledPos + picOffsetPos;
            Vector2 origin = toPositionPos - this.Origin;
            Vector2 smallerWidthHeight = new Vector2()
            {
                X = this.Origin.X != 0 ? this.Origin.X : (toPositionPos.X != 0 ? toPositionPos.X : 1),
                Y = this.Origin.Y != 0 ? this.Origin.Y : (toPositionPos.Y != 0 ? toPositionPos.Y : 1)
            };
            Vector2 bounds = origin / smallerWidthHeight;
            if(bounds.X < 0)
            {
                bounds.X *= -1;
            }
            if (bounds.Y < 0)
            {
                bounds.Y *= -1;
            }
            float zoomLevel = GetCalculateZoomToValue(scale);
            Vector4 zoomBounds = this.CalculateZoomBoundsAtSize(zoomLevel);
            Vector2 oldPos = picOffsetPos * bounds;
            Vector2 newPos = new Vector2(zoomBounds.X * bounds.X, zoomBounds.Y * bounds.Y) - oldPos;
            newPos.X = Math.Abs(newPos.X) * Math.Sign(origin.X);
            newPos.Y = Math.Abs(newPos.Y) * Math.Sign(origin.Y);
            this.AnimateZoom(zoomLevel, animationData);
            this.AnimatePan(newPos, animationData);
        }

        public virtual void ZoomToPoint(float scale, int x, int y, int floor, ZoomAnimationData animationData)
        {
            // Zoom and pan animations are queued together, and the pan target is the content point
            // converted by ConvertPositionToOriginOffset.
            float zoomLevel = this.GetCalculateZoomToValue(scale);
            this.AnimateZoom(zoomLevel, animationData);
            Vector2 toPositionPos = this.ConvertPositionToOriginOffset(x, y, this.CalculateZoomBoundsAtSize(zoomLevel));
            this.AnimatePan(toPositionPos, animationData);
        }
        public virtual void ZoomToRect(int x1, int y1, int x2, int y2, int floor, ZoomAnimationData animationData)
        {
            // The corners may come in either order; Min and Max put them in order and give a
            // non-negative size.
            int startX = Math.Min(x1, x2);
            int startY = Math.Min(y1, y2);
            int width = Math.Max((Math.Max(x1, x2) - startX), 0);
            // The ratios compare the rectangle with the panel size, or with the content's render
            // size divided by RenderScale when content info exists. Example: rectangle (0,
            // 0)-(400, 200) on an 800x600 panel gives 0.5 and about 0.33, so zoom 2, centred on
            // (200, 100).
            float widthRatio = width / (this.LastKnownContentInfo == null ? this._Width : (this.LastKnownContentInfo.RenderWidth / this.LastKnownContentInfo.RenderScale));
            int height = Math.Max((Math.Max(y1, y2) - startY), 0);
            float heightRatio = height / (this.LastKnownContentInfo == null ? this._Height : (this.LastKnownContentInfo.RenderHeight / this.LastKnownContentInfo.RenderScale));
            Vector2 center = new Vector2(width / 2f + startX, height / 2f + startY);
            // The larger ratio decides, so the whole rectangle fits. A zero-size rectangle gives
            // an infinite zoom, which AnimateZoom clamps to _MaxZoom.
            float zoomLevel = 1 / (heightRatio > widthRatio ? heightRatio : widthRatio);
            this.AnimateZoom(zoomLevel, animationData);
            // The centre is truncated to whole units before conversion, so 200.5 becomes 200.
            Vector2 newCenter = this.ConvertPositionToOriginOffset((int)center.X, (int)center.Y, this.CalculateZoomBoundsAtSize(zoomLevel));
            this.AnimatePan(newCenter, animationData);
        }
        public virtual void RotateTo(float finalAngle, ZoomAnimationData animationData)
        {
            this.AnimateRotation(finalAngle, animationData);
        }
        public virtual void RotateBy(float angle, ZoomAnimationData animationData)
        {
            // Adds to the current rotation offset: an offset of 0.5 rad rotated by 0.25 targets
            // 0.75.
            this.RotateTo(this.Zoom_RotationOffset + angle, animationData);
        }
        public virtual void SetMaxZoom(int maxZoom)
        {
            // Only takes effect while SupportsZoomableControls is set; the MaxZoom setter still
            // applies its 1..10 clamp.
            if (this.SupportsZoomableControls)
            {
                this.MaxZoom = maxZoom;
            }
        }
        private float GetCalculateZoomToValue(float zoomTo)
        {
            // Without content info, the value passes through unchanged.
            if (this.LastKnownContentInfo != null)
            {//The current zoom level is at this scale, so when we calculate the next one this scale is already taken into account
                zoomTo /= this.LastKnownContentInfo.RenderScale;
            }
            return zoomTo;

        }
        public bool HandleNewCommand(ZoomCommands command, object data, ZoomAnimationData animationData)
        {
            // Routes a ZoomCommands value to the matching method and returns true once it runs.
            // Commands that carry data run only when the data has the expected type; the is checks
            // also reject null. ScaleToFit needs no data. A wrong payload or a command without a
            // case returns false and changes nothing.
            bool handled = false;
            switch (command)
            {
                case ZoomCommands.PanTo:
                    if (data != null && data is PositionAndFloorData)
                    {
                        PositionAndFloorData positionData = data as PositionAndFloorData;
                        this.PanTo(positionData.Position.X, positionData.Position.Y, positionData.Floor, animationData);
                        handled = true;
                    }
                    break;
                case ZoomCommands.PanToBreadCrumb:
                    if (data != null && data is int)
                    {
                        int intData = (int)data;
                        this.PanToBreadcrumb(intData, animationData);
                        handled = true;
                    }
                    break;
                case ZoomCommands.RotateBy:
                    if (data != null && data is float)
                    {
                        float floatData = (float)data;
                        this.RotateBy(floatData, animationData);
                        handled = true;
                    }
                    break;
                case ZoomCommands.RotateTo:
                    if (data != null && data is float)
                    {
                        float floatData = (float)data;
                        this.RotateTo(floatData, animationData);
                        handled = true;
                    }
                    break;
                case ZoomCommands.ScaleToFit:
                    this.ScaleToFit(animationData);
                    handled = true;
                    break;
                case ZoomCommands.SetMaxZoom:
                    if (data != null && data is int)
                    {
                        int intData = (int)data;
                        this.SetMaxZoom(intData);
                        handled = true;
                    }
                    break;
                case ZoomCommands.ZoomBy:
                    if (data != null && data is float)
                    {
                        float floatData = (float)data;
                        this.ZoomBy(floatData, animationData);
                        handled = true;
                    }
                    break;
                case ZoomCommands.ZoomTo:
                    if (data != null && data is float)
                    {
                        float floatData = (float)data;
                        this.ZoomTo(floatData, animationData);
                        handled = true;
                    }
                    break;
                case ZoomCommands.ZoomToBreadcrumb:
                    if (data != null && data is ScaledBreadcrumbData)
                    {
                        ScaledBreadcrumbData breadcrumbData = data as ScaledBreadcrumbData;
                        this.ZoomToBreadcrumb(breadcrumbData.Scale, breadcrumbData.BreadcrumbIndex, animationData);
                        handled = true;
                    }
                    break;
                case ZoomCommands.ZoomAboutPoint:
                    if (data != null && data is ScaledPositionAndFloorData)
                    {
                        ScaledPositionAndFloorData positionData = data as ScaledPositionAndFloorData;
                        this.ZoomAboutPoint(positionData.Scale, positionData.Position.X, positionData.Position.Y, positionData.Floor, animationData);
                        handled = true;
                    }
                    break;
                case ZoomCommands.ZoomToPoint:
                    if (data != null && data is ScaledPositionAndFloorData)
                    {
                        ScaledPositionAndFloorData positionData = data as ScaledPositionAndFloorData;
                        this.ZoomToPoint(positionData.Scale, positionData.Position.X, positionData.Position.Y, positionData.Floor, animationData);
                        handled = true;
                    }
                    break;
                case ZoomCommands.ZoomToRect:
                    if (data != null && data is RectangleAndFloorData)
                    {
                        RectangleAndFloorData rectData = data as RectangleAndFloorData;
                        this.ZoomToRect(rectData.Position.X, rectData.Position.Y, rectData.BottomRight.X, rectData.BottomRight.Y, rectData.Floor, animationData);
                        handled = true;
                    }
                    break;
            }
            return handled;
        }

        private void RecalculatePanelMatrix()
        {
            // Applied to a point in this order: subtract Origin plus the pan offset, rotate by
            // Rotation plus the rotation offset, scale by Scale times zoom, then add Position. XNA
            // multiplies row vectors, so the left matrix applies first. Example: Origin (400,
            // 300), no pan or rotation, zoom 2, Position (400, 300): panel point (500, 300) lands
            // at (600, 300).
            this.PanelMatrix = Matrix.CreateTranslation(new Vector3(-(_Origin.X + this.Zoom_OffsetOrigin.X), -(_Origin.Y + this.Zoom_OffsetOrigin.Y), 0));
            this.PanelMatrix *= Matrix.CreateRotationZ(_Rotation + this.Zoom_RotationOffset);
            this.PanelMatrix *= Matrix.CreateScale(_Scale.X * this.Zoom_Scale.X, _Scale.Y * this.Zoom_Scale.Y, 1);
            this.PanelMatrix *= Matrix.CreateTranslation(_Position.X, _Position.Y, 0);
            
            //Our Background position offset moves everything to where it needs to be after its scaled, so we need to calculate how much to offset it
            Vector2 translatePositionByScaledAmount = (this.Zoom_Scale - Vector2.One) * (this.Origin + this.Zoom_OffsetOrigin) / this.Zoom_Scale;
            this._Background_PositionOffset = this.Zoom_OffsetOrigin / this.Zoom_Scale + translatePositionByScaledAmount;
        }

        private Vector2 ConvertPositionToOriginOffset(int x, int y, Vector4 bounds)
        {
            // Maps a content point to a pan offset: scale by RenderScale, add RenderPosition,
            // subtract Origin. Example: RenderScale 0.5, RenderPosition (100, 0), Origin (400,
            // 300) and point (800, 600) give (100, 0).
            Vector2 picOffsetPos = this.LastKnownContentInfo != null ? this.LastKnownContentInfo.RenderPosition : Vector2.Zero;
            float scale = this.LastKnownContentInfo != null ? this.LastKnownContentInfo.RenderScale : 1;

            Vector2 scaledPos = new Vector2(x,y) * scale;
            return scaledPos - this.Origin + picOffsetPos;
        }
    }
}
