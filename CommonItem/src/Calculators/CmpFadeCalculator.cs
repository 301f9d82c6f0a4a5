/*
 * Fades a component in or out over the duration taken from the transition data. It reuses the
 * instant calculator's setup and Transition dispatch and replaces only the Show and Hide steps.
 */
using ContentManager.DataModel;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace CommonItem.Calculators
{
    public class CmpFadeCalculator : CmpInstantCalculator
    {
        public CmpFadeCalculator(IScreenComponent parentScreenCmp, TransitionData data, bool enteringTransitionGroup)
            : base(parentScreenCmp, data, enteringTransitionGroup)
        {
        }

        protected override void Show(IScreenComponent screenCmp, GameTime gametime)
        {
            // Alpha is forced to zero first, so the fade-in starts from fully transparent even if
            // the component was left visible.
            SetAlpha(screenCmp, HideAlphaByte);
            if (null != screenCmp.TransitionHelperInterface)
            {
                screenCmp.TransitionHelperInterface.FadeIn(gametime, CmpTransitionCalculator.ShowAlpha, _Duration);
            }
        }

        protected override void Hide(IScreenComponent screenCmp, GameTime gametime)
        {
            SetAlpha(screenCmp, ShowAlphaByte);
            if (null != screenCmp.TransitionHelperInterface)
            {
                screenCmp.TransitionHelperInterface.FadeOut(gametime, CmpTransitionCalculator.HideAlpha, _Duration);
            }
        }
    }
}
