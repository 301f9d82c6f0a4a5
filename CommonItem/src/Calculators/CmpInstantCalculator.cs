/*
 * Shows or hides a component almost at once. The constructor records the parent's origin and size.
 * Transition restores them and calls Show when entering, or calls Hide when leaving. Both steps
 * hand a 40 ms fade to the component's transition helper, and subclasses override Show and Hide to
 * change the effect.
 */
using ContentManager.DataModel;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace CommonItem.Calculators
{
    public class CmpInstantCalculator : CmpTransitionCalculator
    {
        protected Vector2 _StartLeftTop;
        protected int _StartingWidth;
        protected int _StartingHeight;

        /// <summary>
        /// Fade length in milliseconds that Show and Hide use here instead of _Duration, so a
        /// calculator built without transition data still finishes quickly.
        /// </summary>
        protected uint _InstantDuration = 40;

        public CmpInstantCalculator(IScreenComponent parentScreenCmp, bool enteringGroup)
            : this(parentScreenCmp, null, enteringGroup)
        { }

        public CmpInstantCalculator(IScreenComponent parentScreenCmp, TransitionData data, bool enteringTransitionGroup) : base(parentScreenCmp, data, enteringTransitionGroup)
        {
            // With a null parent nothing is recorded and _Initialized stays false, so Transition
            // does nothing.
            if (_ParentScreenCmp != null)
            {
                _EnteringTransition = enteringTransitionGroup;

                _StartLeftTop = new Vector2(parentScreenCmp.Origin.X, parentScreenCmp.Origin.Y);
                _StartingWidth = _ParentScreenCmp.Width;
                _StartingHeight = _ParentScreenCmp.Height;
                _Initialized = true;
            }
        }

        public override void Transition(IScreenComponent screenCmp, GameTime gametime)
        {
            if (_Initialized && screenCmp != null)
            {
                if (_EnteringTransition)
                {
                    // Position and size are reset first, which undoes any earlier move or resize
                    // before the component is shown again.
                    screenCmp.Position = _StartLeftTop;
                    screenCmp.Width = _StartingWidth;
                    screenCmp.Height = _StartingHeight;
                    Show(screenCmp, gametime);
                }
                else
                {
                    Hide(screenCmp, gametime);
                }
            }
        }

        protected virtual void Show(IScreenComponent screenCmp, GameTime gametime)
        {
            screenCmp.Visible = true;
            SetAlpha(screenCmp, ShowAlphaByte);

            if (null != screenCmp.TransitionHelperInterface)
            {
                screenCmp.TransitionHelperInterface.FadeIn(gametime, CmpTransitionCalculator.ShowAlpha, _InstantDuration);
            }
        }

        protected virtual void Hide(IScreenComponent screenCmp, GameTime gametime)
        {
            // Alpha is set fully opaque before the fade-out, so the fade begins from a visible
            // state.
            SetAlpha(screenCmp, ShowAlphaByte);
            if (null != screenCmp.TransitionHelperInterface)
            {
                screenCmp.TransitionHelperInterface.FadeOut(gametime, CmpTransitionCalculator.HideAlpha, _InstantDuration);
            }
        }
    }
}
