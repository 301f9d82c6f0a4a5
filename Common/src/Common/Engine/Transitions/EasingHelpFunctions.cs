/*
 * Maps elapsed time onto a value that moves from a start value toward start plus a change, along
 * one of the AnimationTypes curves. The panel and translate transitions call Transition once per
 * frame for each animated number. Each curve divides elapsed time by duration, so progress 0 gives
 * startValue and progress 1 gives startValue plus changeInValue.
 */
using System;
using Microsoft.Xna.Framework;

using RENRORIX.Contracts;

namespace Common.Engine.Transitions
{
    public static class EasingHelpFunctions
    {
        public static Single Transition(AnimationTypes type, Single currentTime, Single startValue, Single changeInValue, Int64 duration)
        {
            // An AnimationTypes value with no case below leaves the result at startValue, so the
            // property holds still until the caller ends the transition.
            Single retVal = startValue;
            switch (type)
            {
                case AnimationTypes.EaseIn:
                    {
                        retVal = EaseIn(currentTime, startValue, changeInValue, duration);
                        break;
                    }
                case AnimationTypes.EaseOut:
                    {
                        retVal = EaseOut(currentTime, startValue, changeInValue, duration);
                        break;
                    }
                case AnimationTypes.EaseInAndOut:
                    {
                        retVal = EaseInAndOut(currentTime, startValue, changeInValue, duration);
                        break;
                    }
                case AnimationTypes.Linear:
                    {
                        retVal = Linear(currentTime, startValue, changeInValue, duration);
                        break;
                    }
                case AnimationTypes.SmoothStep:
                    {
                        retVal = SmoothStep(currentTime, startValue, changeInValue, duration);
                        break;
                    }
            }
            return retVal;
        }

        #region Interpolation functions
        /// <summary>
        /// Quadratic ease-in: start 0, change 100, time 5 of 10 gives progress 0.5 and 100*0.25 =
        /// 25, so motion starts slowly.
        /// </summary>
        public static Single EaseIn(Single currentTime, Single startValue, Single changeInValue, Int64 duration)
        {
            currentTime /= duration;
            return changeInValue * currentTime * currentTime + startValue;
        }

        /// <summary>
        /// Mirror of EaseIn: progress 0.5 gives -100*0.5*(0.5-2) = 75 for start 0 and change 100.
        /// </summary>
        public static Single EaseOut(Single currentTime, Single startValue, Single changeInValue, Int64 duration)
        {
            currentTime /= duration;
            return -changeInValue * currentTime * (currentTime - 2) + startValue;
        }

        public static Single EaseInAndOut(Single currentTime, Single startValue, Single changeInValue, Int64 duration)
        {
            // Each half of the curve runs from 0 to 1 over half the duration.
            currentTime /= duration / 2f;
            // The first half covers half the change quadratically: time 2.5 of 10 gives 0.5 and
            // 50*0.25 = 12.5.
            if (currentTime < 1) return changeInValue / 2 * currentTime * currentTime + startValue;
            // The second half shifts progress back into 0..1 and eases out: time 7.5 of 10 gives
            // 1.5, then 0.5, and -50*(0.5*-1.5-1) = 87.5.
            currentTime--;
            return -changeInValue / 2 * (currentTime * (currentTime - 2) - 1) + startValue;
        }

        public static Single Linear(Single currentTime, Single startValue, Single changeInValue, Int64 duration)
        {
            currentTime /= duration;
            return startValue + currentTime * changeInValue;
        }

        /// <summary>
        /// MathHelper.SmoothStep clamps progress to 0..1, while the curves above extrapolate past
        /// the duration.
        /// </summary>
        public static Single SmoothStep(Single currentTime, Single startValue, Single changeInValue, Int64 duration)
        {
            Single newVal = currentTime / duration;
            return MathHelper.SmoothStep(startValue, startValue + changeInValue, newVal);
        }
        #endregion
    }
}
