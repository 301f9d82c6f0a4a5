/*
 * Picks a calculator from the transition data's name. SLIDE and FADE give their own calculators,
 * and anything else, including null data or an empty name, falls back to an instant calculator. A
 * null parent yields null.
 */
using ContentManager.DataModel;
using RENRORIX.Contracts;

namespace CommonItem.Calculators
{
    public class CmpTransitionCalculatorFactory
    {
        public static CmpTransitionCalculator CreateCalculator(IScreenComponent screenCmpParent,
                                                               TransitionData data,
                                                               bool enteringGroup)
        {
            CmpTransitionCalculator calc = null;

            if (screenCmpParent == null)
            {
                return null;
            }

            if (data != null)
            {
                string type = data.Name;
                if (!string.IsNullOrEmpty(type))
                {
                    // Upper-casing lets names like "slide" or "Fade" match the cases below.
                    type = type.ToUpper();
                    switch (type)
                    {
                        case "SLIDE":
                            calc = new CmpSlideCalculator(screenCmpParent, data, enteringGroup);
                            break;

                        case "FADE":
                            calc = new CmpFadeCalculator(screenCmpParent, data, enteringGroup);
                            break;
                    }
                }
            }
            if (calc == null)
            {
                // The fallback is built without the data, so its _Duration keeps the base default;
                // the instant Show and Hide use their own 40 ms anyway.
                calc = new CmpInstantCalculator(screenCmpParent, enteringGroup);
            }
            return calc;
        }
    }
}
