using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using log4net;
using Common;
using Common.Engine;
using RENRORIX.Contracts;
using System.Collections;

namespace RENRORIX
{
    /// <summary>
    /// Base ScreenComponent class defining behavior for all 2D and 3D components.  All specifically types of components derive from this class.  These types of components are supported:
    /// * 2D components for visible game elements (buttons, images, menus, blocks, etc)
    /// * Map components for map/campaign-level behavior
    /// * Game components for some types of game-like play behavior (optionally driven by script) that does not involve game physics.  For Example Puzzle games (e.g. tangram, etc), and simple game-related behavior (e.g. card game components, ramping events)
    /// </summary>
    public abstract class ScreenComponent : GameComponent, IScreenComponent
    {
        #region MosaicCore3.Common.Core.Screens.ScreenComponent Additions

        #region Delegates

        public delegate void PlayBehaviorDelegate();

        public delegate void TriggeredBehaviorDelegate(string eventName, string invokecondition);

        public delegate void TouchGestureDelegate(GestureSample gesture, ref bool handled);

        public delegate void FlickGestureDelegate(GestureSample gesture, ref bool handled);

        public delegate void OtherGestureDelegate(GestureSample gesture, ref bool handled);

        public delegate void HorizontalDragGestureDelegate(GestureSample gesture, ref bool handled);

        public delegate void VerticalDragGestureDelegate(GestureSample gesture, ref bool handled);

        public delegate void FreeDragGestureDelegate(GestureSample gesture, ref bool handled);

        public delegate void DragCompleteGestureDelegate(GestureSample gesture, ref bool handled);

        public delegate void FirstTouchDelegate(ref bool handled);

        public delegate void ParentRemovedDelegate();
        #endregion

        #region Fields

        public PlayBehaviorDelegate OnPlayBehavior;
        public TriggeredBehaviorDelegate OnTriggeredBehavior;
        public FirstTouchDelegate OnFirstTouch;
        public TouchGestureDelegate OnTouchGesture;
        public FlickGestureDelegate OnFlickGesture;
        public OtherGestureDelegate OnOtherGesture;
        public HorizontalDragGestureDelegate OnHorizontalDragGesture;
        public VerticalDragGestureDelegate OnVerticalDragGesture;
        public FreeDragGestureDelegate OnFreeDragGesture;
        public DragCompleteGestureDelegate OnDragCompleteGesture;

        // The current gesture samples that were gotten in HandleInput phase
        private GestureSample[] _GestureSamples;
        private bool _FirstDragSample = true;

        // Whether or not the drag started in the bounds of this component
        private static bool _DraggingHorizontal = false;
        private static bool _DraggingVertical = false;
        private bool _DragStartedInBounds = false;

        // Whether or not this object ran its play behavior.
        private bool _RanPlayBehavior = false;

        // static variables used to only allow one component in a given screen to respond
        // to certain events. Is reset with each call to Input(), which is when gestures
        // are collected globally.
        private static bool _FirstTouchHandled = false;

        public bool BlockVerticalDragGestures = false;
        public bool BlockHorizontalDragGestures = false;
        private bool _DragHandled = false;

        protected bool _IgnoreInteractivity = false;

        // Object identification number using the same count as the static object counter
        protected int _ObjectID;

        public const string TRIGGERONBACKBUTTONVARIABLE = "_TRIGGERONBACKBUTTON";

        public const string BLOCK_VERTICAL_INPUT_VARIABLE = "_BLOCK_VERTICAL_DRAG_INPUTS";

        public const string BLOCK_HORIZONTAL_INPUT_VARIABLE = "_BLOCK_HORIZONTAL_DRAG_INPUTS";

        // StatusCode of a web component once its address is set, and while its browser closes.
        public const int WebStatusCode_Ready = (int)Common.WebComponent.POPStatusCodes.URLSet;
        public const int WebStatusCode_Done = (int)Common.WebComponent.POPStatusCodes.BrowserClosing;

        #endregion

        #region Properties

        public virtual bool IgnoreInteractivity
        {
            get { return _IgnoreInteractivity; }
            set
            {
                if(value != _IgnoreInteractivity)
                {
                    _IgnoreInteractivity = value;
                    if(!_IgnoreInteractivity)
                    {
                        TriggerPlayBehavior();
                    }
                }
            }
        }

        /// <summary>
        /// This was moved to RENRORIX in order to manage a static resource.
        /// </summary>
        public static void ClearTouchTriggers()
        {
            _WasGestureHandled = false;
            _FirstTouchHandled = false;
        }

        #endregion

        #endregion

        #region Gesture Handling

        /// <summary>
        /// Gets gesture input during the Input phase of the game's interaction loop.
        /// We don't want to actually handle the gestures until Update, which is why this only gets them.
        /// </summary>
        protected virtual void GetGestureInput()
        {
            if (!IgnoreInteractivity)
            {
                _GestureSamples = _Engine?.InputMgr.GetNewGestures();
            }
        }

        /// <summary>
        /// Goes through the available registered gesture handlers and
        /// checks to see if any format one of the gestures currently processed.
        /// </summary>
        protected virtual void ProcessGestures(GameTime gameTime)
        {
            // The first-touch check reads the raw mouse press rather than a gesture sample, so it
            // fires on the press itself before any Tap gesture is produced. The synthetic sample
            // only carries a position so GestureWasInBounds can be reused.
            if (OnFirstTouch != null && !IgnoreInteractivity && !_FirstTouchHandled && _Engine.InputMgr.IsNewLeftMousePress())
            {
                MouseState state = _Engine.InputMgr.CurrentRawMouseState;
                var newGesture = new GestureSample(GestureType.None, TimeSpan.Zero, new Vector2(state.X, state.Y), Vector2.Zero, Vector2.Zero, Vector2.Zero);
                if (GestureWasInBounds(newGesture))
                {
                    bool touchHandled = false;
                    OnFirstTouch(ref touchHandled);
                    // Once any component reports the first touch as handled, no other component
                    // responds to it until ClearTouchTriggers resets the static flag.
                    _FirstTouchHandled |= touchHandled;
                }
            }

            if (_GestureSamples != null && _GestureSamples.Length > 0 && !IgnoreInteractivity)
            {
                // Cycle through all of the gestures and determine if this component should handle them
                for (int i = 0; i < _GestureSamples.Length; i++)
                {
                    // put arbitrary code here to avoid an unhandled exception from crashing the game.
                    try
                    {
                        bool handled = false;
                        GestureSample gesture = _GestureSamples[i];
                        switch (gesture.GestureType)
                        {
                            case GestureType.Tap:
                                if (OnTouchGesture != null)
                                {
                                    handled = ProcessTouchGesture(gesture);
                                }
                                break;
                            case GestureType.Flick:
                                if (OnFlickGesture != null)
                                {
                                    handled = ProcessFlickGesture(gesture);
                                }
                                break;
                            case GestureType.FreeDrag:
                            case GestureType.VerticalDrag:
                            case GestureType.HorizontalDrag:
                                // Drag gestures go to ProcessDragGesture even when no drag
                                // delegate is set, because the block flags alone can claim a drag.
                                handled = ProcessDragGesture(gesture);
                                break;
                            case GestureType.DragComplete:
                                // A drag completing ends the drag for this component, so the next
                                // drag sample is treated as a first sample and its start is tested
                                // against the bounds again.
                                _DragStartedInBounds = false;
                                _FirstDragSample = true;
                                if (OnDragCompleteGesture != null)
                                {
                                    handled = ProcessDragCompleteGesture(gesture);
                                }
                                else if (_DragHandled)
                                {
                                    // A drag claimed without a complete handler releases the
                                    // static direction locks as well, so the next drag can go
                                    // either way.
                                    _DraggingHorizontal = false;
                                    _DraggingVertical = false;
                                }
                                // This is cleared after ProcessDragCompleteGesture has read it, so
                                // the complete handler only fires for drags this component
                                // claimed.
                                _DragHandled = false;
                                break;
                            default:
                                if (OnOtherGesture != null)
                                {
                                    handled = ProcessOtherGesture(gesture);
                                }
                                break;
                        }

                        if (handled)
                        {
                            // Any handled gesture restarts the duration timers, so a component
                            // that is being interacted with does not time out.
                            ResetContentTiming();
                            Parent?.OnChildComponentProcessedAnyGesture(this);
                        }

                    }
                    catch (Exception e)
                    {
                        _Log.Debug(string.Format("Unhandled exception trying to process Gesture Delegates in {0}", GetType().Name), e);
                    }
                }

                // Setting the samples to null means each batch from GetGestureInput is processed
                // once, even if Update runs again before the next Input.
                _GestureSamples = null; // Consume the gestures.
            }
        }


        // Static Boolean recorded whether or not a first touch has occured that shouldn't be handled again.
        // Touches are communicated through the TouchGestures, so only the first of the children of a particular
        // touch action will be touched.
        protected static bool _WasGestureHandled { get; private set; } = false;

        /// <summary>
        /// Standard Touch handler that checks bounds and invokes touch listeners.
        /// Override for more specific behavior.
        /// </summary>
        /// <param name="gesture">The touch gesture sample containing a position.</param>
        /// <returns>Whether or not the gesture was handled.</returns>
        protected virtual bool ProcessTouchGesture(GestureSample gesture)
        {
            if (!_WasGestureHandled)
            {
                if (GestureWasInBounds(gesture))
                {
                    // Starts as true, so a subscriber that leaves the flag untouched counts as
                    // having handled the tap and blocks the remaining components.
                    bool touchHandled = true; // only handles as good as its outcome on the subscriber method
                    OnTouchGesture(gesture, ref touchHandled);
                    _WasGestureHandled |= touchHandled;
                    return touchHandled;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets some drags and sends them to individualized handling - Free/Horizontal/Vertical.
        /// </summary>
        /// <param name="gesture"></param>
        /// <returns></returns>
		protected virtual bool ProcessDragGesture(GestureSample gesture)
        {
            bool elementHandled = false;
            bool dragHandled = false;
            bool freeDragHandled = false;
            bool horizontalDragBlocked = BlockHorizontalDragGestures;
            bool verticalDragBlocked = BlockVerticalDragGestures;

            // Whether a drag belongs to this component is decided by the position of its first
            // sample only. Later samples are accepted even after they leave the bounds.
            if (_FirstDragSample && GestureWasInBounds(gesture))
            {
                _DragStartedInBounds = true;
            }
            _FirstDragSample = false;

            if (!_WasGestureHandled && _DragStartedInBounds)
            {
                if (_Engine.InputMgr.IsNewTouchPress() || _Engine.InputMgr.IsNewLeftMousePress())
                {
                    _DragStartedInBounds = true;
                }
                if (OnFreeDragGesture != null)
                {
                    dragHandled = true;
                    freeDragHandled = ProcessFreeDragGesture(gesture);
                    // Either block flag makes the free drag count as handled, which skips the
                    // horizontal and vertical tests below.
                    freeDragHandled = freeDragHandled || BlockVerticalDragGestures || BlockHorizontalDragGestures;
                    elementHandled = elementHandled || !freeDragHandled;
                }

                if (!freeDragHandled) // only test horizontal/vertical if the free delegate exists.
                {
                    // Equal absolute deltas count as horizontal. For example Delta (3, -3) is
                    // horizontal and Delta (2, 5) is vertical.
                    bool isHorizontalDrag = Math.Abs(gesture.Delta.X) >= Math.Abs(gesture.Delta.Y);
                    // Horizontal Drag Gestures. Also works with controllers if signaled by specifying HorizontalDragSpeed in the tap element
                    if (OnHorizontalDragGesture != null)
                    {
                        // ignore gestures with equal deltas.
                        if (gesture.Delta.X != 0f && isHorizontalDrag)
                        {
                            dragHandled = true;
                            // The vertical part of the delta is zeroed so the handler sees only
                            // horizontal movement. Delta (4, 1) becomes (4, 0).
                            GestureSample horizontalDragGesture = new GestureSample(GestureType.HorizontalDrag, gesture.Timestamp, gesture.Position, gesture.Position2, new Vector2(gesture.Delta.X, 0), Vector2.Zero);
                            horizontalDragBlocked = horizontalDragBlocked || ProcessHorizontalDragGesture(horizontalDragGesture);
                            elementHandled = elementHandled || !horizontalDragBlocked;
                        }
                    }
                    else if (BlockHorizontalDragGestures && gesture.Delta.X != 0f && isHorizontalDrag)
                    {
                        dragHandled = true;
                        horizontalDragBlocked = true;
                    }
                    if (OnVerticalDragGesture != null)
                    {
                        // The integer cast ignores vertical deltas smaller than one pixel, such as
                        // 0.6.
                        if ((int)gesture.Delta.Y != 0 && !isHorizontalDrag)
                        {
                            dragHandled = true;
                            // The horizontal part of the delta is zeroed. Delta (1, -7) becomes
                            // (0, -7).
                            GestureSample verticalDragGesture = new GestureSample(GestureType.HorizontalDrag, gesture.Timestamp, gesture.Position, gesture.Position2, new Vector2(0, gesture.Delta.Y), Vector2.Zero);
                            verticalDragBlocked = verticalDragBlocked || ProcessVerticalDragGesture(verticalDragGesture);
                            elementHandled = elementHandled || !verticalDragBlocked;
                        }
                    }
                    else if (BlockVerticalDragGestures && gesture.Delta.Y != 0f && !isHorizontalDrag)
                    {
                        dragHandled = true;
                        verticalDragBlocked = true;
                    }
                }
            }
            if (elementHandled)
            {
                if (freeDragHandled || horizontalDragBlocked || verticalDragBlocked)
                {
                    _DragHandled = true;
                    _WasGestureHandled = true;
                }
                return false;
            }
            else if (dragHandled)
            {
                _DragHandled = true;
                _WasGestureHandled = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calls the OnFreeDragGesture method and provides the GestureSample.
        /// Override this for specific behavior.
        /// </summary>
        /// <param name="gesture"></param>
        /// <returns></returns>
        protected virtual bool ProcessFreeDragGesture(GestureSample gesture)
        {
            bool dragHandled = false;
            OnFreeDragGesture(gesture, ref dragHandled);
            return dragHandled;
        }

        protected virtual bool ProcessDragCompleteGesture(GestureSample gesture)
        {
            bool handled = false;
            // The complete handler only runs for a drag this component claimed. It also releases
            // the static direction locks so the next drag can go either way.
            if (_DragHandled)
            {
                _DraggingHorizontal = false;
                _DraggingVertical = false;
                OnDragCompleteGesture(gesture, ref handled);
            }
            return handled;
        }

        /// <summary>
        /// Standard Flick handler that checks bounds and invokes flick listeners.
        /// Override for more specific behavior.
        /// </summary>
        /// <param name="gesture">The flick gesture sample containing position and delta information.</param>
        /// <returns>Whether or not the gesture was handled.</returns>
        protected virtual bool ProcessFlickGesture(GestureSample gesture)
        {
            if (!_WasGestureHandled)
            {
                if (GestureWasInBounds(gesture))
                {
                    // Unlike taps, a flick starts as unhandled and never sets _WasGestureHandled,
                    // so several components can react to the same flick.
                    bool flickHandled = false;
                    OnFlickGesture(gesture, ref flickHandled);
                    return flickHandled;
                }
            }
            return false;
        }

        /// <summary>
        /// Standard other gesture handler that checks bounds and invokes appropriate input listeners.
        /// Override for more specific behavior.
        /// </summary>
        /// <param name="gesture">The specific gesture sample.</param>
        /// <returns>Whether or not the gesture was handled.</returns>
        protected virtual bool ProcessOtherGesture(GestureSample gesture)
        {
            if (!_WasGestureHandled)
            {
                if (GestureWasInBounds(gesture))
                {
                    bool otherHandled = true; // only handles as good as its outcome on the subscriber method
                    OnOtherGesture(gesture, ref otherHandled);
                    _WasGestureHandled |= otherHandled;
                    return otherHandled;
                }
            }
            return false;
        }

        protected virtual bool ProcessHorizontalDragGesture(GestureSample gesture)
        {
            // Returns true without calling the handler while a vertical drag owns the static lock,
            // so the horizontal drag still counts as blocked.
            bool dragHandled = true;
            if (!_DraggingVertical)
            {
                OnHorizontalDragGesture(gesture, ref dragHandled);
                // The static lock holds until DragComplete, so once a drag is claimed as
                // horizontal, vertical handlers on every component are skipped.
                _DraggingHorizontal = dragHandled;
            }
            return dragHandled;
        }

        protected virtual bool ProcessVerticalDragGesture(GestureSample gesture)
        {
            bool dragHandled = true;
            if (!_DraggingHorizontal)
            {
                OnVerticalDragGesture(gesture, ref dragHandled);
                _DraggingVertical = dragHandled;
            }
            return dragHandled;
        }

        // Goes up the component tree checking if the Gesture component is in the bounds of 
        // each registered component.
        private bool GestureWasInBounds(GestureSample gesture)
        {
            // ignore all the bounds below the hierarchy of the tap layer
            GameScreen parent = Parent;
            bool parentBoundsOk = true;
            while(parent != null && parent != null && parentBoundsOk != false)
            {
                // Each parent rectangle is offset by its own origin. For example Position (100,
                // 50) with Origin (20, 10) gives Left 80 and Top 40.
                Rectangle parentBoundRect = new Rectangle((int)(parent.Position.X - parent.Origin.X),
                    (int)(parent.Position.Y - parent.Origin.Y), parent.Width, parent.Height);
                Vector2 parentGesturePosition = _Engine.InputMgr.GetRelativeCoordinates((IScreen)parent, gesture.Position);

                if (parentGesturePosition.X < parentBoundRect.Left || parentGesturePosition.X > parentBoundRect.Right ||
                    parentGesturePosition.Y < parentBoundRect.Top || parentGesturePosition.Y > parentBoundRect.Bottom)
                {
                    parentBoundsOk = false;
                    break;
                }
                // move up the heirarchy looking for the tap area
                parent = parent.Parent;

                // This case occurs when the component's parent is the TestScreen or an IScreen at some part of the heirarchy, which should occur on the backdrop menu layer.
                if(parent != null && parent.Width == 0 && parent.Height == 0)
                {
                    // This can be hit to quickly break the loop to save time.
                    parent = null;
                }
            }

            // Now check if child terrain is in bounds of the tap area
            bool tapInBounds = false;
            if(parentBoundsOk)
            {
                Rectangle bounds = new Rectangle((int)(Position.X - Origin.X), (int)(Position.Y - Origin.Y), Width, Height);
                Vector2 gesturePosition = _Engine.InputMgr.GetRelativeCoordinates(this, gesture.Position);
                if(gesturePosition.X >= bounds.Left && gesturePosition.X <= bounds.Right && gesturePosition.Y >= bounds.Top && gesturePosition.Y <= bounds.Bottom)
                {
                    tapInBounds = true;
                }
            }

            return tapInBounds;
        }




        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// Triggers the play behavior if the OnPlayBehavior is not null.
        /// </summary>
        public void TriggerPlayBehavior()
        {
            if (OnPlayBehavior != null && !_RanPlayBehavior && !IgnoreInteractivity)
            {
                // Runs at most once until PlayTriggersUpdated clears the flag. Setting
                // IgnoreInteractivity back to false calls this again, but it only runs if the flag
                // was cleared.
                _RanPlayBehavior = true;
                OnPlayBehavior.Invoke();
            }
        }

        /// <summary>
        /// Triggers any behaviors containing the triggeredEvent <paramref name="eventName"/>.
        /// </summary>
        public void TriggerNewBehavior(string eventName, string invokecondition)
        {
            if (OnTriggeredBehavior != null && !IgnoreInteractivity)
            {
                OnTriggeredBehavior.Invoke(eventName, invokecondition);
            }
        }

        /// <summary>
        /// Resets the trigger state for every component in this screen.
        /// </summary>
        public void PlayTriggersUpdated()
        {
            _RanPlayBehavior = false;
        }

        /// <summary>
        /// Whether or not this screen component can be pinched or zoomed by an infinite dragging script.
        /// </summary>
        public virtual bool CanPinchAndZoom { get; set; }

        public virtual PanelScaler Panel { get { return _Panel; } }
        public RENRORIXGameEngine Engine { get { return _Engine; } }
        public virtual Vector2 Position { get { return _Position; } set { _Position = value; } }
        public virtual Vector2 Origin { get { return _Origin; } set { _Origin = value; } }
        public virtual Vector2 RelativeOrigin { get { return _Origin * Scale; } set { _Origin = value / Scale; } }
        public virtual float Rotation { get { return _Rotation; } set { _Rotation = value; } }
        public virtual Vector2 Scale { get { return _Scale; } set { _Scale = value; } }
        public virtual float Depth
        {
            get { return _Depth; }
            set
            {
                _Depth = value;
                // Out-of-range values are clamped into 0 to 1 rather than rejected. For example
                // 1.5 is stored as 1.
                if (value < 0f)
                {
                    _Log.Debug(string.Format("Valid range for Depth is 0.0 - 1.0, changing set value: {0}, to 0", value));
                    _Depth = 0f;
                }
                else if (value > 1f)
                {
                    _Log.Debug(string.Format("Valid range for Depth is 0.0 - 1.0, changing set value: {0}, to 1", value));
                    _Depth = 1f;
                }
            }
        }
        /// <summary>
        /// This is a non-short-circuit AND, so TransHelper is read even when _Done is false. It
        /// throws if TransHelper has been set to null, for example after Dispose.
        /// </summary>
        public override bool Done { get { return _Done & TransHelper.Done; } }
        /// <summary>
        /// True if all Transitions are complete.
        /// </summary>
        public override bool DoneTransition
        {
            get { return TransHelper.Done; }
        }
        public virtual int Width { get { return _Width; } set { _Width = value; } }
        public virtual int Height { get { return _Height; } set { _Height = value; } }
        // Color of the object.  May be replaced with fade in shading.
        public virtual Color ScreenComponentColor { get; set; }

        public virtual ZalvaTroEffectHelper EffectHelper { get { return _ZalvaTroEffectHelper; } }

        public virtual TransitionHelper TransHelper { get { return _TransHelper; } set { _TransHelper = value; } }

        // Added to fulfill GameComponent interface requirements, but ScreenComponent wraps ITransitionHelper
        public ITransitionHelper TransitionHelperInterface
        {
            get { return _TransHelper; }
        }

        public bool InteractivityOnHardwareBackButton { get; set; }

        /// <summary>
        /// Whenever true, uses elapsed time or counted updates to determine the duration of the component instead of content-loading game time.
        /// </summary>
        public virtual bool ExactDuration { get { return _ExactDuration; } set { _ExactDuration = value; } }

        /// <summary>
        /// The time (TotalGameTime) that the component started to count durations.
        /// </summary>
        public TimeSpan ExactDurationStartTime { get { return _ExactDurationStartTime; } }

        /// <summary>
        /// Resets the ExactDurationStartTime to the current engine time.
        /// </summary>
        public void ResetExactDurationStartTime()
        {
            if (_Engine != null)
                _ExactDurationStartTime = _Engine.CurrentGameTime.TotalGameTime;
            else
            {
                _ExactDurationStartTime = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Duration data driven by xml interactivity scripts.
        /// </summary>
        public virtual string DurationVariable { get { return _DurationVariable; } set { _DurationVariable = value; } }

        /// <summary>
        /// Duration data driven by xml interactivity scripts.
        /// </summary>
        public virtual double Duration { get { return _Duration; } set { _Duration = value; } }

        /// <summary>
        /// Determines if the component done, based on derrived class specific information.  However for any component, Done is equal to CheckDone() when the duration has elapsed.
        /// </summary>
        protected virtual void CheckDone()
        {
        }


        /// <summary>
        /// The current Duration timespan as influenced by physics speed during Component Content Loading.
        /// Cannot be a negative value.
        /// </summary>
        public virtual double EffectiveDuration
        {
            get { return _EffectiveDuration; }
            set
            {
                // Negative values become 0, so a duration is never below 0.
                if (value <= 0)
                {
                    _EffectiveDuration = 0;
                    return;
                }
                _EffectiveDuration = value;
            }
        }

        /// <summary>
        /// Returns true whenever EffectiveDuration is greater than 0.1.
        /// </summary>
        public bool IsValidEffectiveDuration()
        {
            // A duration is only valid when it is above 0.1. The default of 0 is never valid.
            return EffectiveDuration > .1;
        }

        #endregion

        //Pertaining to Components coded in C#
        protected ZalvaTroEffectHelper _ZalvaTroEffectHelper;

        protected TransitionHelper _TransHelper;
        protected PanelScaler _Panel;
        protected Vector2 _Position;
        protected Vector2 _Scale = Vector2.One;
        protected Vector2 _Origin;
        protected float _Rotation;
        protected float _Depth = .99f;
        protected bool _Done;
        protected int _Width;
        protected int _Height;

        protected bool _ContentNotLoaded = true;

        protected bool _ExactDuration = false;
        protected TimeSpan _ExactDurationStartTime;
        protected string _DurationVariable;
        protected double _Duration;

        protected TimeSpan _ActualContentStartTime;

        private double _EffectiveDuration;
        public const double MinContentLoadTime = 30000;
        public const double InvalidDoneContentTime = 0;

        protected ParentRemovedDelegate ParentRemoved;

        #region ScreenComponent Constructors

        public ScreenComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager)
        {
            SetupScreenComponent(panel);

            if (_Engine != null)
            {
                _ExactDurationStartTime = _Engine.CurrentGameTime.TotalGameTime;
                _ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
                _ZalvaTroEffectHelper = new ZalvaTroEffectHelper(_Engine);
            }
            // The lock keeps the increment and the read together, so two components built at the
            // same time cannot get the same ID. IDs start at 1.
            lock (_Lock)
            {
                ++_ObjectCounter;
                _ObjectID = _ObjectCounter;
            }
        }

        #endregion

        public int ObjectID
        {
            get
            {
                return _ObjectID;
            }
        }

        protected static int _ObjectCounter = 0;

        protected static object _Lock = new object();



        #region Public Methods

        public virtual void SetupScreenComponent(PanelScaler panel)
        {
            ScreenComponentColor = Color.White;
            _TransHelper = new TransitionHelper(this);
            _Scale = Vector2.One;
            _Panel = panel;
            // A null panel falls back to the parent's scaler. The cast gives null if that scaler
            // is not a PanelScaler.
            if (panel == null && Parent != null)
            {
                _Panel = Parent.Scaler as PanelScaler;
            }
        }

        public override void Input()
        {
            // Input only collects the gestures. ProcessGestures in Update consumes them, so Input
            // must run before Update for gestures to be seen.
            GetGestureInput();
            base.Input();
        }

        public override void Update(GameTime gameTime)
        {
            // A hack to make back button clicks count as gestures
            if (InteractivityOnHardwareBackButton && OnTouchGesture != null &&
                _Engine.InputMgr.IsNewButtonPress(Buttons.Back, PlayerIndex.One) &&
                !_Engine.InputMgr.WasButtonInputProcessed(Buttons.Back))
            {
                bool handled = false;
                // The back button is sent to the tap handler as a tap just inside Position, offset
                // by one pixel. No bounds check is made.
                OnTouchGesture(new GestureSample(GestureType.Tap, _Engine.CurrentGameTime.ElapsedGameTime, Position + Vector2.One, Vector2.Zero, Vector2.Zero, Vector2.Zero), ref handled);
                if(handled)
                {
                    // The button is only marked as processed when a handler accepts it, so other
                    // components can still respond until one does.
                    _Engine.InputMgr.SetButtonInputProcessed(Buttons.Back);
                }
            }

            if (_TransHelper != null)
                _TransHelper.Update(gameTime);

            ProcessGestures(gameTime);

            base.Update(gameTime);
        }

        protected virtual void OnComponentStop()
        {
            if (_Done)
            {
                // Components report through the invoke condition whether they stopped because
                // their duration completed.
                TriggerNewBehavior("StopTriggerEvent", "DurationComplete");
            }
            else
            {
                TriggerNewBehavior("StopTriggerEvent", string.Empty);
            }
        }

        public override void Dispose()
        {
            // The stop event goes out before the delegates are cleared, because clearing
            // OnTriggeredBehavior first would silence it.
            OnComponentStop();
            Parent?.DeleteParentRemovedHandler(OnParentRemoved);
            ParentRemoved?.Invoke();
            ParentRemoved = null;
            OnTouchGesture = null;
            OnFlickGesture = null;
            OnOtherGesture = null;
            OnDragCompleteGesture = null;
            OnFirstTouch = null;
            OnPlayBehavior = null;
            OnTriggeredBehavior = null;
            OnHorizontalDragGesture = null;
            OnVerticalDragGesture = null;
            OnFreeDragGesture = null;
            RemoveComponent();
            if (_TransHelper != null)
            {
                _TransHelper.Dispose();
                _TransHelper = null;
            }
            if (_Panel != null)
            {
                _Panel = null;
            }
            base.Dispose();
        }

        public override void RemoveComponent()
        {
            Parent?.DeleteParentRemovedHandler(OnParentRemoved);
            ParentRemoved?.Invoke();
            ParentRemoved = null;
            base.RemoveComponent();
        }

        public override void ResetContent()
        {
            ResetContentTiming();
            _ContentNotLoaded = true;
            base.ResetContent();
        }

        public virtual void ResetContentTiming()
        {
            ResetExactDurationStartTime();
            // This reads _Engine with no null check, unlike ResetExactDurationStartTime, so it
            // needs a component that has an engine.
            _ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
            _Done = false;
        }

        protected virtual void LoadingContent()
        {
            // Only the first load after a reset records the content start time, and never when
            // ExactDuration is on.
            if (_ContentNotLoaded && !ExactDuration)
            {
                _ContentNotLoaded = false;
                _ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
            }
        }

        /// <summary>
        /// Sets the dictionary of data that the named effect contains.
        /// This is intended to be used to simplify data-driven effect creation.
        /// </summary>
        public virtual void SetEffectData(string name, IDictionary<string, string> effectDictionary)
        {
            // do nothing in the base version
        }

        protected virtual bool HasActualContentTimeElapsed(double compareDuration)
        {
            if (_Engine == null) return false;
            // Durations are compared in milliseconds. Time exactly equal to compareDuration has
            // not elapsed yet.
            return ((_Engine.CurrentGameTime.TotalGameTime - _ActualContentStartTime).TotalMilliseconds > compareDuration);
        }

        protected virtual bool HasExactContentTimeElapsed(double compareDuration)
        {
            if (_Engine == null) return false;
            return ((_Engine.CurrentGameTime.TotalGameTime - _ExactDurationStartTime).TotalMilliseconds > compareDuration);
        }



        protected virtual void OnParentRemoved()
        {

        }

        public void AddParentRemovedHandler(ParentRemovedDelegate parentRemovedDelegate)
        {
            ParentRemoved += parentRemovedDelegate;
        }

        public void DeleteParentRemovedHandler(ParentRemovedDelegate parentRemovedDelegate)
        {
            ParentRemoved -= parentRemovedDelegate;
        }

        #endregion
    }
}
