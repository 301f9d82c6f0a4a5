/*
 * Rotates a ScreenComponent from a start angle by a relative amount over a duration. RotateData
 * stores the amount rather than an end angle, so the target is start plus amount. Setting valid
 * data snaps the component to the start angle. Each step eases toward the target until the
 * duration ends, and then completion is forced.
 */
using System;
using Microsoft.Xna.Framework;

using RENRORIX;
using RENRORIX.Contracts;

namespace Common.Engine.Transitions
{
    /// <summary>
    /// Overall data to send to the actual transition object
    /// </summary>
    public class RotateData : BaseTransitionData
    {
        /// <summary>
        /// Start angle to rotate
        /// </summary>
        public Single RotateStartAngle { get; private set; }
        /// <summary>
        /// Amount to rotate
        /// </summary>
        public Single RotateAngleAmount { get; private set; }

        /// <summary>
        /// amount is relative to startAngle; for example start 1.0 and amount 0.5 end at 1.5.
        /// </summary>
        public RotateData(Single startAngle, Single amount, GameTime currentTime, Int32 durationMs, AnimationTypes easing)
            : base(currentTime, durationMs, easing)
        {
            RotateStartAngle = startAngle;
            RotateAngleAmount = amount;
        }
    }

    public class Rotate : BaseTransition
    {
        /// <summary>
        /// Unique ID of this transition type
        /// </summary>
        public const String Unique_ID = "ROTATE";
        public override String GetTransitionTypeID() { return Unique_ID; }

        #region Constructors
        public Rotate(ScreenComponent component, BaseTransition.TransitionCompleteDelegate completeDelegate) :
            base(component, completeDelegate)
        {
        }

        public Rotate(ScreenComponent component, BaseTransition.TransitionCompleteDelegate completedDelegate, RotateData data) : 
            base(component, completedDelegate, data)
        {
        }
        #endregion

        #region BaseTransition overloaded api
        protected override void OnNewValidTransitionDataSet()
        {
            if (ValidTransition)
            {
                RotateData data = Data as RotateData;
                // Applies the start angle as soon as valid data is set, so rotation begins from a
                // known value.
                this.TransitioningObject.Rotation = data.RotateStartAngle;
            }
        }

        /// <summary>
        /// Unlike the other transitions here, a null game time or invalid data also stops this
        /// transition, with the second argument false.
        /// </summary>
        protected override Boolean InternalStep(GameTime gametime)
        {
            Boolean result = false;
            //need a valid game time and valid data   
            if (gametime != null && ValidTransition)
            {
                RotateData data = Data as RotateData;
                Int64 currentTimeDiff = gametime.TotalGameTime.Ticks - Data.StartTime; 
                // Only elapsed time is checked here; there is no separate test for a zero or
                // negative duration.
                if (currentTimeDiff >= Data.DurationTicks)
                {
                    //we are done
                    StopTransition(true, true);
                }
                else
                {
                    // The amount is passed directly as the change. With start 0, amount 1.0 and
                    // EaseOut at half the duration, the result is 0.75.
                    Single newRotation = EasingHelpFunctions.Transition(Data.AnimationType, currentTimeDiff, data.RotateStartAngle, data.RotateAngleAmount, Data.DurationTicks);
                    this.TransitioningObject.Rotation = newRotation;
                }
            }
            else
            {
                //invalidate the transition
                StopTransition(true, false);
            }
            return result;
        }

        /// <summary>
        /// Stop transitioning and probably set facotry defaults on the transitioning object
        /// </summary>
        protected override void InternalStopTransition(Boolean forceCompleteTransition)
        {
            if (forceCompleteTransition && ValidTransition)
            {
                RotateData data = Data as RotateData;
                // Completion sets start plus amount, which is the only place the final angle is
                // formed.
                this.TransitioningObject.Rotation = data.RotateStartAngle + data.RotateAngleAmount;
            }
        }
        #endregion
    }
}
