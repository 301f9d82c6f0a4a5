/*
 * Base for component transition effects. The constructor stores the parent component, the entering
 * flag and a duration in milliseconds, and subclasses use these in their Transition overrides.
 * SetAlpha changes only the alpha channel of a component's color.
 */
using ContentManager.DataModel;
using RENRORIX.Contracts;
using System;
using Microsoft.Xna.Framework;


namespace CommonItem.Calculators
{
    public abstract class CmpTransitionCalculator
    {
        public abstract void Transition(IScreenComponent screenCmp, GameTime gametime);

        protected const float ShowAlpha = 255.0f;
        protected const float HideAlpha = 0.0f;
        protected const byte ShowAlphaByte = 255;
        protected const byte HideAlphaByte = 0;
        /// <summary>
        /// Stays at 4000 ms when no transition data is given; otherwise it is replaced from the
        /// data.
        /// </summary>
        protected uint _Duration = 4000;
        protected static TimeSpan _SDefaultTimeSpan = new TimeSpan(0, 0, 1);
        protected bool _Initialized = false;
        protected bool _EnteringTransition = false;
        protected IScreenComponent _ParentScreenCmp;

        protected CmpTransitionCalculator(IScreenComponent parentScreenCmp, TransitionData data, bool enteringTransitionGroup)
        {
            _ParentScreenCmp = parentScreenCmp;
            CalculateDuration(data);
            _EnteringTransition = enteringTransitionGroup;
        }

        private void CalculateDuration(TransitionData data)
        {
            if (data != null)
            {
                TimeSpan ts = data.Duration(_SDefaultTimeSpan);
                // The data is given a one-second default, and the cast drops fractional
                // milliseconds, so 1500.7 ms becomes 1500.
                _Duration = (uint)(ts.TotalMilliseconds);
            }
        }

        public void SetAlpha(IScreenComponent screenCmp, byte value)
        {
            if (null != screenCmp)
            {
                // Color is a struct, so it is copied, changed and assigned back; setting A on the
                // property's result directly would not compile.
                Color color = screenCmp.ScreenComponentColor;
                color.A = value;
                screenCmp.ScreenComponentColor = color;
            }
        }
    }
}
