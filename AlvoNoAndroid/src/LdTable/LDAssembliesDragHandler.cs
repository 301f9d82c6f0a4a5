/*
 * Turns drag, release and touch gestures on an assemblies panel into panel movement, either
 * snapping page by page or scrolling freely with a decaying fling. The constructor wires a set of
 * panel callbacks chosen by the paging type. Drag callbacks move the panel with rubber-band
 * damping past its edges and record deltas into a five-slot ring buffer; release callbacks read
 * that buffer to pick a target page or a fling velocity. Update must be called each frame to apply
 * and decay the fling, and FirstTouch lets a new touch stop a fling and swallow the tap that
 * follows it.
 */
using System;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using ContentManager.DataModel;
using RENRORIX;

namespace AlvoNo.LdTable
{
    public class LDAssembliesDragHandler : IDisposable
    {
        #region Constants

        /// <summary>
        /// Minimum length in pixels of the last drag delta for a release to count as a flick to the
        /// next or previous page, even when the drag covered less than half a page.
        /// </summary>
        private const int MinimumMagnitude = 5;
        /// <summary>
        /// Milliseconds a paged snap takes per full assembly width of distance; a 100 pixel offset
        /// on a 400 pixel assembly gives 250 ms.
        /// </summary>
        private const int TotalTransitionTime = 1000;
        private const float FloatingPointTolerance = 0.0001f;
        /// <summary>
        /// Size of the gesture ring buffer; the average always divides by this count, empty slots
        /// included.
        /// </summary>
        private const int MaxSamples = 5;
        /// <summary>
        /// How far in pixels the panel may be dragged past either edge; drag damping reaches zero
        /// at this distance.
        /// </summary>
        private const float MaxStretchViaDragPixels = 125f;
        /// <summary>
        /// Fixed duration used when snapping back from past an edge, regardless of distance.
        /// </summary>
        private const uint SnapBackMs = 300;
        /// <summary>
        /// Fling speed, in pixels per Update call, above which a new touch is consumed instead of
        /// passing on as a tap.
        /// </summary>
        private const int ScrollingInputFallThroughThreshold = 10;
        #endregion

        #region Fields

        protected LiveDataAssembliesPanel _AssembliesPanel;
        protected EventListContent.PagingType _PagingType;
        /// <summary>
        /// Ring buffer of recent drag samples written at _GestureSampleIndex; clearing zeroes the
        /// slots but leaves the index, so writing resumes at the next slot.
        /// </summary>
        private readonly GestureSample[] _GestureSamples = new GestureSample[MaxSamples];
        private int _GestureSampleIndex;
        /// <summary>
        /// Selects which axis KeepPanelViewable and the damping move; each paging type wires only
        /// one axis's drag handler, so at most one of these becomes true.
        /// </summary>
        private bool _DragVertical;
        private bool _DragHorizontal;
        /// <summary>
        /// Set when a first touch stopped a fast fling, so the touch gesture that follows is
        /// reported as handled.
        /// </summary>
        private bool _WasFirstTouch;
        /// <summary>
        /// Offset that Update adds to the panel position on each call after a continuous release;
        /// zero means no fling is running.
        /// </summary>
        private Vector2 _ContinuousScrollDragReleaseVelocity = new Vector2();
        /// <summary>
		/// Track whether user has dragged an assembly into the "stretch" zone this event.
		/// When they release, we will return to the zero - this is a flow that must behave somewhat differently from other drags, so we're keeping track.
        /// </summary>
        public bool DidUserDragAssemblyIntoStretchZone { get; private set; }
        private readonly int _AssemblySizeWidth;
        private readonly int _AssemblySizeHeight;

        /// <summary>
        /// Visible size of the panel, unlike Width and Height, which are the full content size; the
        /// scroll range runs from 0 down to -(content - visible).
        /// </summary>
        private float ViewableWidth { get { return _AssembliesPanel.Panel.Width; } }
        private float ViewableHeight { get { return _AssembliesPanel.Panel.Height; } }

        #endregion

        public LDAssembliesDragHandler(LiveDataAssembliesPanel liveDataAssembliesPanel, EventListContent.PagingType pagingType, int assemblyWidth, int assemblyHeight)
        {
            _AssembliesPanel = liveDataAssembliesPanel;
            _PagingType = pagingType;
            _AssemblySizeWidth = assemblyWidth;
            _AssemblySizeHeight = assemblyHeight;

            SetupCallbacks();
        }

        private void SetupCallbacks()
        {
            // Assigning null drops any handlers already on these three callbacks before the switch
            // adds new ones; paging types not listed, such as Story, leave them empty.
            _AssembliesPanel.OnHorizontalDragGesture = null;
            _AssembliesPanel.OnVerticalDragGesture = null;
            _AssembliesPanel.OnDragCompleteGesture = null;

            switch (_PagingType)
            {
                case EventListContent.PagingType.HorizontalStepped:
                    _AssembliesPanel.OnHorizontalDragGesture += OnTableHorizontalDrag;
                    _AssembliesPanel.OnVerticalDragGesture += OnUnhandledDragType;
                    _AssembliesPanel.OnDragCompleteGesture += OnDragCompleteHorizontal;
                    break;
                case EventListContent.PagingType.HorizontalContinuous:
                    _AssembliesPanel.OnHorizontalDragGesture += OnTableHorizontalDrag;
                    _AssembliesPanel.OnVerticalDragGesture += OnUnhandledDragType;
                    _AssembliesPanel.OnDragCompleteGesture += OnDragCompleteHorizontalContinuous;
                    // Only the continuous modes listen for touches, since only they start a fling
                    // that a touch has to stop.
                    _AssembliesPanel.OnTouchGesture += OnTableTouch;
                    _AssembliesPanel.OnFirstTouch += FirstTouch;
                    break;
                case EventListContent.PagingType.VerticalStepped:
                    _AssembliesPanel.OnVerticalDragGesture += OnTableVerticalDrag;
                    _AssembliesPanel.OnHorizontalDragGesture += OnUnhandledDragType;
                    _AssembliesPanel.OnDragCompleteGesture += OnDragCompleteVertical;
                    break;
                case EventListContent.PagingType.VerticalContinuous:
                    _AssembliesPanel.OnVerticalDragGesture += OnTableVerticalDrag;
                    _AssembliesPanel.OnHorizontalDragGesture += OnUnhandledDragType;
                    _AssembliesPanel.OnDragCompleteGesture += OnDragCompleteVerticalContinuous;
                    _AssembliesPanel.OnTouchGesture += OnTableTouch;
                    _AssembliesPanel.OnFirstTouch += FirstTouch;
                    break;
            }
        }

        #region Continuous Scrolling Gesture Control
        private void OnDragCompleteHorizontalContinuous(GestureSample g, ref bool handled)
        {
            handled = true;
            // Past the start edge: snap back over SnapBackMs to the CurrentPage offset and cancel
            // any fling.
            if (_AssembliesPanel.Position.X > 0)
            {
                float curr = -_AssemblySizeWidth * _AssembliesPanel.CurrentPage;
                _AssembliesPanel.TransHelper.SlideWindow(_AssembliesPanel.RENRORIXGameEngine.CurrentGameTime, new Vector2(curr, _AssembliesPanel.Position.Y),
                            _AssembliesPanel.Width, _AssembliesPanel.Height, SnapBackMs, false, AnimationTypes.Overshoot);
                _ContinuousScrollDragReleaseVelocity = Vector2.Zero;
            }
            else if (_AssembliesPanel.Position.X < -(_AssembliesPanel.Width - ViewableWidth))
            {
                _AssembliesPanel.TransHelper.SlideWindow(_AssembliesPanel.RENRORIXGameEngine.CurrentGameTime, 
                    new Vector2(Math.Min(0, -(_AssembliesPanel.Width - ViewableWidth)), _AssembliesPanel.Position.Y),
                            _AssembliesPanel.Width, _AssembliesPanel.Height, SnapBackMs, false, AnimationTypes.Overshoot);
                _ContinuousScrollDragReleaseVelocity = Vector2.Zero;
            }
            else
            {
                // Inside the range, the average of the buffered deltas becomes the fling velocity;
                // samples (10,0) and (20,0) with three empty slots give (6,0).
                _ContinuousScrollDragReleaseVelocity = GetAverageSampleDelta();
            }
            // Cleared after the average is read, so the next drag starts without stale deltas.
            ClearGestureSampleArray();
        }
        #endregion

        #region Paged Scrolling Gesture Control

        private void OnDragCompleteHorizontal(GestureSample g, ref bool handled)
        {
            handled = true;
            Vector2 lastVelocityVector;
            float magnitude;
            // The newest delta decides the flick direction; the buffer is cleared right after
            // because nothing below reads it.
            GetCompletedMovement(out lastVelocityVector, out magnitude);
            ClearGestureSampleArray();
            Vector2 finalPosition;
            // Offset of the current page; page 2 with 400 pixel assemblies is -800.
            float curr = -_AssemblySizeWidth * _AssembliesPanel.CurrentPage;
            //default duration for a snap.
            float duration = Math.Abs(_AssembliesPanel.Position.X - curr) * TotalTransitionTime / _AssemblySizeWidth;
            // Duration scales with the distance from the current page, not to the target: a drag
            // of 300 of 400 pixels gives 750 ms, even when moving on to the next page. Past either
            // edge, the panel returns to the current page in SnapBackMs instead. Otherwise it goes
            // to the next page when dragged left more than half a width, or any distance left with
            // a final delta pointing left and longer than MinimumMagnitude; the previous page
            // mirrors this.
            if (_AssembliesPanel.Position.X > 0 
                || _AssembliesPanel.Position.X < -(_AssembliesPanel.Width - ViewableWidth))
            {
                duration = SnapBackMs;
                finalPosition = new Vector2(curr, _AssembliesPanel.Position.Y);
            }
            else if (curr - _AssembliesPanel.Position.X > _AssemblySizeWidth / 2d 
                || (curr - _AssembliesPanel.Position.X > 0 && lastVelocityVector.X < 0 && magnitude > MinimumMagnitude))
            {
                //next please
                finalPosition = _AssembliesPanel.FindNextPagePosition(false, false, 1);
            }
            else if (_AssembliesPanel.Position.X - curr > _AssemblySizeWidth / 2d
                || (_AssembliesPanel.Position.X - curr > 0 && lastVelocityVector.X > 0 && magnitude > MinimumMagnitude))
            {
                //previous please
                finalPosition = _AssembliesPanel.FindPreviousPagePosition(false, false, -1);
            }
            else if (Math.Abs(_AssembliesPanel.Position.X - curr) > FloatingPointTolerance)
            {
                // Small drags snap back to the current page; the tolerance avoids animating when
                // the panel already sits on it.
                finalPosition = new Vector2(curr, _AssembliesPanel.Position.Y);
            }
            else
            {
                //they went back to where they started
                return;
            }
            // Reached by every branch except the early return; the duration is truncated to whole
            // milliseconds.
            _AssembliesPanel.TransHelper.SlideWindow(_AssembliesPanel.RENRORIXGameEngine.CurrentGameTime, finalPosition,
                    _AssembliesPanel.Width, _AssembliesPanel.Height, (uint)duration, false, AnimationTypes.Overshoot);
        }
        #endregion

        #region Continuous Scrolling Gesture Control
        /// <summary>
        /// Vertical mirror of OnDragCompleteHorizontalContinuous, using Y, heights and
        /// ViewableHeight.
        /// </summary>
        private void OnDragCompleteVerticalContinuous(GestureSample g, ref bool handled)
        {
            handled = true;
            if (_AssembliesPanel.Position.Y > 0)
            {
                float curr = -_AssemblySizeHeight * _AssembliesPanel.CurrentPage;
                _AssembliesPanel.TransHelper.SlideWindow(_AssembliesPanel.RENRORIXGameEngine.CurrentGameTime, new Vector2(_AssembliesPanel.Position.X, curr),
                            _AssembliesPanel.Width, _AssembliesPanel.Height, SnapBackMs, false, AnimationTypes.Overshoot);
                _ContinuousScrollDragReleaseVelocity = Vector2.Zero;
            }
            else if (_AssembliesPanel.Position.Y < -(_AssembliesPanel.Height - ViewableHeight))
            {
                _AssembliesPanel.TransHelper.SlideWindow(_AssembliesPanel.RENRORIXGameEngine.CurrentGameTime,
                    new Vector2(_AssembliesPanel.Position.X, Math.Min(0, -(_AssembliesPanel.Height - ViewableHeight))),
                            _AssembliesPanel.Width, _AssembliesPanel.Height, SnapBackMs, false, AnimationTypes.Overshoot);
                _ContinuousScrollDragReleaseVelocity = Vector2.Zero;
            }
            else
            {
                _ContinuousScrollDragReleaseVelocity = GetAverageSampleDelta();
            }
            ClearGestureSampleArray();
        }
        #endregion

        #region Paged Scrolling Gesture Control
        /// <summary>
        /// Vertical mirror of OnDragCompleteHorizontal; a drag upward (negative Y) past half a
        /// height, or a qualifying upward flick, goes to the next page.
        /// </summary>
        private void OnDragCompleteVertical(GestureSample g, ref bool handled)
        {
            handled = true;
            Vector2 lastVelocityVEctor;
            float magnitude;
            GetCompletedMovement(out lastVelocityVEctor, out magnitude);
            ClearGestureSampleArray();
            Vector2 finalPosition;
            float curr = -_AssemblySizeHeight * _AssembliesPanel.CurrentPage;
            //default duration for a snap.
            float duration = Math.Abs(_AssembliesPanel.Position.Y - curr) * TotalTransitionTime / _AssemblySizeHeight;
            if (_AssembliesPanel.Position.Y > 0
                || _AssembliesPanel.Position.Y < -(_AssembliesPanel.Height - ViewableHeight))
            {
                finalPosition = new Vector2(_AssembliesPanel.Position.X, curr);
                duration = SnapBackMs;
            }
            else if (curr - _AssembliesPanel.Position.Y > _AssemblySizeHeight / 2f
                 || (curr - _AssembliesPanel.Position.Y > 0 && lastVelocityVEctor.Y < 0 && magnitude > MinimumMagnitude))
            {
                //next please
                finalPosition = _AssembliesPanel.FindNextPagePosition(false, false, 1);
            }
            else if (_AssembliesPanel.Position.Y - curr > _AssemblySizeHeight / 2f
                || (_AssembliesPanel.Position.Y - curr > 0 && lastVelocityVEctor.Y > 0 && magnitude > MinimumMagnitude))
            {
                //previous please
                finalPosition = _AssembliesPanel.FindPreviousPagePosition(false, false, -1);
            }
            else if (Math.Abs(_AssembliesPanel.Position.Y - curr) > FloatingPointTolerance)
            {
                finalPosition = new Vector2(_AssembliesPanel.Position.X, curr);
            }
            else
            {
                //they went back to where they started
                return;
            }
            _AssembliesPanel.TransHelper.SlideWindow(_AssembliesPanel.RENRORIXGameEngine.CurrentGameTime, finalPosition,
                     _AssembliesPanel.Width, _AssembliesPanel.Height, (uint)duration, false, AnimationTypes.Overshoot);
        }
        #endregion

        /// <summary>
        /// Reads the delta of the newest sample in the circular array. The array always has
        /// MaxSamples entries, so the else branch never runs.
        /// </summary>
        private void GetCompletedMovement(out Vector2 lastVelocity, out float magnitude)
        {
            if (_GestureSamples != null && _GestureSamples.Length > 0)
            {
                // The newest slot is the one before the write index, wrapped: index 0 reads slot
                // 4, and index 3 reads slot 2.
                lastVelocity = _GestureSamples[(_GestureSampleIndex + MaxSamples - 1) % MaxSamples].Delta;
                // A delta of (3,4) gives a magnitude of 5, which does not exceed MinimumMagnitude,
                // so it is not a flick.
                magnitude = Vector2.Distance(Vector2.Zero, lastVelocity);
            }
            else
            {
                lastVelocity = Vector2.Zero;
                magnitude = 0;
            }
        }

        /// <summary>
        /// Resets the gesture array to default values, ready for the next drag.
        /// </summary>
        protected void ClearGestureSampleArray()
        {
            // Zeroes every slot so empty slots add nothing to later averages.
            Array.Clear(_GestureSamples, 0, _GestureSamples.Length);
        }

        /// <summary>
        /// Stores the gesture in a circular array of size MaxSamples.
        /// </summary>
        /// <param name="g"></param>
        protected void RecordGestureSample(GestureSample g)
        {
            // Once five samples exist, each write overwrites the oldest; the modulo keeps the
            // index in 0 to 4.
            _GestureSamples[_GestureSampleIndex] = g;
            _GestureSampleIndex++;
            _GestureSampleIndex %= MaxSamples;
        }

        protected Vector2 GetAverageSampleDelta()
        {
            Vector2 aggregateVelocity = new Vector2();
            // Divides by MaxSamples, not by the number of samples recorded, so drags shorter than
            // five samples yield a smaller velocity.
            for (int index = 0; index < MaxSamples; index++)
            {
                aggregateVelocity += _GestureSamples[index].Delta;
            }
            aggregateVelocity /= MaxSamples;
            return aggregateVelocity;
        }
        public void OnTableHorizontalDrag(GestureSample g, ref bool handled)
        {

            handled = true;
            _DragHorizontal = true;
            // A new drag stops any running fling so that Update does not move the panel against
            // the finger.
            _ContinuousScrollDragReleaseVelocity = Vector2.Zero;
            RecordGestureSample(g);
            // Cancels the running translate animation, such as a snap, before the drag sets
            // Position directly.
            _AssembliesPanel.TransHelper.ForceCancelTransitionImmediate("TRANSLATE", false);
            _AssembliesPanel.Position = KeepPanelViewable(g.Delta, isUserDragging: true);
        }

        public void OnUnhandledDragType(GestureSample g, ref bool handled)
        {
            // Cross-axis drags are reported as not handled by this table.
            handled = false;
        }

        public void OnTableVerticalDrag(GestureSample g, ref bool handled)
        {
            handled = true;
            _DragVertical = true;
            _ContinuousScrollDragReleaseVelocity = Vector2.Zero;
            RecordGestureSample(g);
            _AssembliesPanel.TransHelper.ForceCancelTransitionImmediate("TRANSLATE", false);
            _AssembliesPanel.Position = KeepPanelViewable(g.Delta, isUserDragging: true);
        }

		/// <summary>
		/// Calculates multiplier to modify drag sensitivity when drag goes into stretch zone.
		/// This applies a greater modifier the more the user has stretched the assembly,
		/// so they swipe a greater distance per pixel in the stretch zone than they do 
		/// before they reach the assembly's min/max position
		/// </summary>
		/// <returns></returns>
		private float CalculateDampenedDragVelocity()
        {
            // A weight of 1 means full drag speed inside the scroll range; past an edge it falls
            // linearly to 0 at MaxStretchViaDragPixels.
            float weight = 1f;
            if (_DragVertical)
            {
                if (_AssembliesPanel.Position.Y > 0)
                {
                    // Past the start edge: at Y = 50 the weight is 1 - 50/125 = 0.6.
                    weight = 1 - Math.Min(1, Math.Max(0, _AssembliesPanel.Position.Y / MaxStretchViaDragPixels));
                }
                else if (_AssembliesPanel.Position.Y < Math.Min(0, -(_AssembliesPanel.Height - ViewableHeight)))
                {
                    // Overshoot past the end edge: content 1000, view 400 and Y = -650 give 50
                    // pixels and a weight of 0.6; Max(0, …) keeps the end at 0 when the content
                    // fits the view.
                    weight = -(_AssembliesPanel.Position.Y + Math.Max(0, _AssembliesPanel.Height - ViewableHeight));
                    weight /= MaxStretchViaDragPixels;
                    weight = 1 - Math.Min(1, Math.Max(0, weight));
                }
            }

            // Evaluated after the vertical check, so it would replace the vertical weight if both
            // flags were set.
            if (_DragHorizontal)
            {
                if (_AssembliesPanel.Position.X > 0)
                {
                    weight = 1 - Math.Min(1, Math.Max(0, _AssembliesPanel.Position.X / MaxStretchViaDragPixels));
                }
                else if (_AssembliesPanel.Position.X < Math.Min(0, -(_AssembliesPanel.Width - ViewableWidth)))
                {
                    weight = -(_AssembliesPanel.Position.X + Math.Max(0, _AssembliesPanel.Width - ViewableWidth));
                    weight /= MaxStretchViaDragPixels;
                    weight = 1 - Math.Min(1, Math.Max(0, weight));
                }
            }
            return weight;
        }

        private Vector2 KeepPanelViewable(Vector2 delta, bool isUserDragging)
        {
            Vector2 newPoint = _AssembliesPanel.Position;
            Vector2 newDelta = delta;
            float overscrollAmount = 0;
            if (isUserDragging)
            {
                // A user drag may overshoot up to the stretch limit; a fling (isUserDragging
                // false) is clamped exactly at the edges.
                overscrollAmount = MaxStretchViaDragPixels;
                float weight = CalculateDampenedDragVelocity();
                newDelta = delta * weight;
                // Stays set until FirstTouch or ResetDragInStretchZoneBool clears it; any damping
                // during the drag sets it.
                DidUserDragAssemblyIntoStretchZone |= weight != 1;
            }

            if (_DragVertical)
            {
                newPoint.Y = _AssembliesPanel.Position.Y + newDelta.Y;
                if (newPoint.Y > overscrollAmount)
                {
                    newPoint.Y = overscrollAmount;
                }
                else
                {
                    // Lower clamp: content 1000, view 400 and overshoot 125 give min(-725, -125) =
                    // -725; content 300 in a 400 view gives min(-25, -125) = -125, so short
                    // content stretches as far as it does at the start.
                    float maxNegativeY = Math.Min(-(_AssembliesPanel.Height - ViewableHeight + overscrollAmount),
                        -overscrollAmount);
                    if (newPoint.Y < maxNegativeY)
                    {
                        newPoint.Y = maxNegativeY;
                    }
                }
            }
            if (_DragHorizontal)
            {
                newPoint.X = _AssembliesPanel.Position.X + newDelta.X;
                if (newPoint.X > overscrollAmount)
                {
                    newPoint.X = overscrollAmount;
                }
                else
                {
                    float maxNegativeX = Math.Min(-(_AssembliesPanel.Width - ViewableWidth + overscrollAmount),
                        -overscrollAmount);
                    if (newPoint.X < maxNegativeX)
                    {
                        newPoint.X = maxNegativeX;
                    }
                }
            }
            return newPoint;
        }

        public void Update(GameTime gameTime)
        {
            // Velocity is applied once per call and is not scaled by elapsed time, so the owner
            // must call this every frame.
            if (_ContinuousScrollDragReleaseVelocity != Vector2.Zero)
            {
                // No overshoot is allowed here, so the panel stops at an edge while the velocity
                // keeps decaying.
                _AssembliesPanel.Position = KeepPanelViewable(_ContinuousScrollDragReleaseVelocity, false);
                // Decay scales with frame time: a 16 ms frame keeps 0.93 of the velocity, while 33
                // ms would give 0.856 and is floored to 0.9.
                double weight = 1 - 0.07f * (gameTime.ElapsedGameTime.TotalMilliseconds / 16);
                if (weight < 0.9f)
                    weight = 0.9f;
                _ContinuousScrollDragReleaseVelocity *= (float)weight;
                // Below a quarter pixel per call the fling ends, and later Update calls do
                // nothing.
                if (_ContinuousScrollDragReleaseVelocity.Length() < 0.25f)
                {
                    _ContinuousScrollDragReleaseVelocity = Vector2.Zero;
                }
            }
        }

        private void FirstTouch(ref bool handled)
        {
            // Each first touch starts with fresh stretch-zone and tap-swallow state.
            _WasFirstTouch = false;
            DidUserDragAssemblyIntoStretchZone = false;

            if (_ContinuousScrollDragReleaseVelocity != Vector2.Zero)
            {
                //they were panning, we overrule
                if (_ContinuousScrollDragReleaseVelocity.Length() > ScrollingInputFallThroughThreshold)
                {
                    // Only a fling faster than 10 pixels per call swallows the touch; a slower
                    // fling is just stopped.
                    _WasFirstTouch = true;
                    //cancel input so the user catches the panning/dragging
                    handled = true;
                }
                // Any first touch stops the fling, fast or slow.
                _ContinuousScrollDragReleaseVelocity = Vector2.Zero;
            }
        }

        private void OnTableTouch(GestureSample gesture, ref bool handled)
        {
            handled = false;
            // Swallows only the one touch that follows a fling-stopping first touch, then clears
            // the flag.
            if (_WasFirstTouch)
            {
                handled = true;
            }
            _WasFirstTouch = false;
        }

        /// <summary>
        /// Lets the owner clear the stretch flag outside of a first touch.
        /// </summary>
        public void ResetDragInStretchZoneBool()
        {
            DidUserDragAssemblyIntoStretchZone = false;
        }

        public void Dispose()
        {
			// Assigning null removes every handler on these five callbacks, including any that
			// were not added by this class.
			if (_AssembliesPanel != null)
			{
				_AssembliesPanel.OnHorizontalDragGesture = null;
				_AssembliesPanel.OnVerticalDragGesture = null;
				_AssembliesPanel.OnDragCompleteGesture = null;
				_AssembliesPanel.OnTouchGesture = null;
			    _AssembliesPanel.OnFirstTouch = null;
			}
	        // Dropping the panel makes a repeated Dispose skip the unhooking block.
	        _AssembliesPanel = null;
        }
    }
}
