/*
 * Slides a component between its current rectangle and a rectangle one full width and/or height
 * away, in the direction named by the transition data. The constructor fills in both ends. The
 * component's current origin and size become the end point when entering, or the start point when
 * leaving, and the direction picks the other point. Transition then snaps the component to the
 * start, makes it opaque and visible, and asks its transition helper to slide it to the end over
 * _Duration.
 */
using ContentManager.DataModel;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace CommonItem.Calculators
{
    public class CmpSlideCalculator : CmpTransitionCalculator
    {
        protected Vector2 _StartLeftTop;
        protected int _StartingWidth;
        protected int _StartingHeight;

        protected Vector2 _EndLeftTop;
        protected int _EndingWidth;
        protected int _EndingHeight;

        public CmpSlideCalculator(IScreenComponent parentScreenCmp, TransitionData data, bool enteringTransitionGroup)
            : base(parentScreenCmp, data, enteringTransitionGroup)
        {
            // Both the parent and the data are needed; otherwise _Initialized stays false and
            // Transition does nothing.
            if (parentScreenCmp != null && data != null)
            {
                // The order of these two calls does not matter, since each writes the opposite
                // end. Either way both size pairs end up equal to the parent's size.
                CalcMoveToScreenPositions(parentScreenCmp, enteringTransitionGroup);
                CalcTransitionPositions(parentScreenCmp, data, enteringTransitionGroup);

                _Initialized = true;
            }
        }

        protected void CalcMoveToScreenPositions(IScreenComponent screenCmp, bool enteringGroup)
        {
            if (enteringGroup)
            {
                _EndLeftTop = new Vector2(screenCmp.Origin.X, screenCmp.Origin.Y);
                _EndingWidth = screenCmp.Width;
                _EndingHeight = screenCmp.Height;
            }
            else
            {
                _StartLeftTop = new Vector2(screenCmp.Origin.X, screenCmp.Origin.Y);
                _StartingWidth = screenCmp.Width;
                _StartingHeight = screenCmp.Height;
            }
        }

        private void CalcTransitionPositions(IScreenComponent screenCmp, TransitionData data, bool enteringGroup)
        {
            if (enteringGroup)
            {
                CalcTransitionEntering(screenCmp, data);
            }
            else
            {
                CalcTransitionLeaving(screenCmp, data);
            }

        }

        private void CalcTransitionEntering(IScreenComponent screenCmp, TransitionData data)
        {
            // Up is passed as the fallback direction. The offset places the start just off the
            // side opposite the named direction, so the move toward the origin follows that
            // direction. For Left, with width 200 and origin (100, 50), the start is (300, 50) and
            // the component travels left to (100, 50).
            var direction = data.Direction(TransitionDirection.Up);

            _StartingWidth = screenCmp.Width;
            _StartingHeight = screenCmp.Height;

            // A direction not matched below keeps this zero offset, so start and end coincide and
            // no movement is seen.
            Vector2 newStartLeftTop = new Vector2(0, 0);
            switch(direction)
            {
                case TransitionDirection.Left:
                    newStartLeftTop = new Vector2(screenCmp.Width, 0);
                    break;
                case TransitionDirection.UpperLeft:
                    newStartLeftTop = new Vector2(screenCmp.Width, screenCmp.Height);
                    break;
                case TransitionDirection.Up:
                    newStartLeftTop = new Vector2(0, screenCmp.Height);
                    break;
                case TransitionDirection.UpperRight:
                    newStartLeftTop = new Vector2(0 - screenCmp.Width, screenCmp.Height);
                    break;
                case TransitionDirection.Right:
                    newStartLeftTop = new Vector2(0 - screenCmp.Width, 0);
                    break;
                case TransitionDirection.LowerRight:
                    newStartLeftTop = new Vector2(0 - screenCmp.Width, 0 - screenCmp.Height);
                    break;
                case TransitionDirection.Down:
                    newStartLeftTop = new Vector2(0, 0 - screenCmp.Height);
                    break;
                case TransitionDirection.LowerLeft:
                    newStartLeftTop = new Vector2(screenCmp.Width, 0 - screenCmp.Height);
                    break;
            }

            // The offset is relative; adding the origin turns it into an absolute left-top.
            _StartLeftTop = new Vector2(newStartLeftTop.X + screenCmp.Origin.X, newStartLeftTop.Y + screenCmp.Origin.Y);
        }

        private void CalcTransitionLeaving(IScreenComponent screenCmp, TransitionData data)
        {
            // Mirrors the entering case: the end lies one width or height beyond the origin in the
            // named direction. For Left, with width 200 and origin (100, 50), the component leaves
            // toward (-100, 50).
            var direction = data.Direction(TransitionDirection.Up);

            _EndingWidth = screenCmp.Width;
            _EndingHeight = screenCmp.Height;

            Vector2 newEndLeftTop = new Vector2(0, 0);
            switch (direction)
            {
                case TransitionDirection.Left:
                    newEndLeftTop = new Vector2(0 - screenCmp.Width, 0);
                    break;
                case TransitionDirection.UpperLeft:
                    newEndLeftTop = new Vector2(0 - screenCmp.Width, 0 - screenCmp.Height);
                    break;
                case TransitionDirection.Up:
                    newEndLeftTop = new Vector2(0, 0 - screenCmp.Height);
                    break;
                case TransitionDirection.UpperRight:
                    newEndLeftTop = new Vector2(screenCmp.Width, 0 - screenCmp.Height);
                    break;
                case TransitionDirection.Right:
                    newEndLeftTop = new Vector2(screenCmp.Width, 0);
                    break;
                case TransitionDirection.LowerRight:
                    newEndLeftTop = new Vector2(screenCmp.Width, screenCmp.Height);
                    break;
                case TransitionDirection.Down:
                    newEndLeftTop = new Vector2(0, screenCmp.Height);
                    break;
                case TransitionDirection.LowerLeft:
                    newEndLeftTop = new Vector2(0 - screenCmp.Width, screenCmp.Height);
                    break;
            }

            _EndLeftTop = new Vector2(newEndLeftTop.X + screenCmp.Origin.X, newEndLeftTop.Y + screenCmp.Origin.Y);
        }

        /// <summary>
        /// Each call first snaps back to the start, so running the transition again replays it from
        /// the beginning rather than from wherever the last slide stopped.
        /// </summary>
        public override void Transition(IScreenComponent screenCmp, GameTime gametime)
        {
            if (_Initialized && screenCmp != null)
            {
                //set/reset screenCmp back to its start
                screenCmp.Position = _StartLeftTop;
                screenCmp.Width = _StartingWidth;
                screenCmp.Height = _StartingHeight;

                // Full alpha and visibility are set so the slide can be seen even if an earlier
                // transition left the component transparent or hidden.
                SetAlpha(screenCmp, ShowAlphaByte);
                screenCmp.Visible = true;
                Vector2 endLeftTop = _EndLeftTop;
                if (null != screenCmp.TransitionHelperInterface)
                {
                    screenCmp.TransitionHelperInterface.SlideWindow(gametime, endLeftTop, _EndingWidth, _EndingHeight, _Duration, false, AnimationTypes.Fast);
                } 

            }
        }
    }
}
