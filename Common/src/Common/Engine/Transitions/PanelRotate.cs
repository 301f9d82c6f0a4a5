/*
 * Animates a PanelScaler's rotation from a start angle to an end angle over a duration. The caller
 * builds PanelRotateData with both angles, the current game time, a length in milliseconds and an
 * easing type. Setting valid data snaps the panel to the start angle. Each InternalStep turns
 * elapsed ticks into an eased angle, and reaching the duration forces the panel onto the end
 * angle.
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
    public class PanelRotateData : BaseTransitionData
    {
        /// <summary>
        /// Start rotation
        /// </summary>
        public Single StartRotation { get; private set; }
        /// <summary>
        /// End rotation
        /// </summary>
        public Single EndRotation { get; private set; }

        /// <summary>
        /// Holds absolute start and end angles. The step derives the change as their difference.
        /// </summary>
        public PanelRotateData(Single startRotation, Single endRotation, GameTime currentTime, Int32 durationMs, AnimationTypes easing)
            : base(currentTime, durationMs, easing)
        {
            StartRotation = startRotation;
            EndRotation = endRotation;
        }
    }

    public class PanelRotate : BaseTransition
    {
        /// <summary>
        /// Unique ID of this transition type
        /// </summary>
        public const String Unique_ID = "PANELROTATE";
        public override String GetTransitionTypeID() { return Unique_ID; }

        #region Constructors
        public PanelRotate(PanelScaler component, BaseTransition.TransitionCompleteDelegate completeDelegate) :
            base(component, completeDelegate)
        {
        }

        public PanelRotate(PanelScaler component, BaseTransition.TransitionCompleteDelegate completedDelegate, PanelRotateData data) : 
            base(component, completedDelegate, data)
        {
        }
        #endregion

        #region BaseTransition overloaded api
        /// <summary>
        /// Puts the panel on the start angle as soon as valid data arrives, so the first drawn
        /// frame does not show the old rotation.
        /// </summary>
        protected override void OnNewValidTransitionDataSet()
        {
            if (ValidTransition)
            {
                PanelRotateData data = Data as PanelRotateData;
                (this.TransitioningObject as PanelScaler).SetRotation(data.StartRotation);
            }
        }

        protected override Boolean InternalStep(GameTime gametime)
        {
            Boolean result = false;
            //need a valid game time and valid data   
            if (gametime != null && ValidTransition)
            {
                // Elapsed time since the data's StartTime, in TotalGameTime ticks, compared with
                // DurationTicks.
                Int64 currentTimeDiff = gametime.TotalGameTime.Ticks - Data.StartTime; 
                // A duration of zero or less finishes at once instead of reaching the easing
                // functions, which divide by the duration.
                if (currentTimeDiff >= Data.DurationTicks || Data.DurationTicks <= 0)
                {
                    //we are done
                    StopTransition(true, true);
                }
                else
                {
                    PanelRotateData panRotateData = Data as PanelRotateData;
                    // The change passed below is End minus Start, so rotation 0 to 3.14 with
                    // Linear at half the duration gives 1.57.
                    PanelScaler panel = this.TransitioningObject as PanelScaler;

                    //update the rotation (in radians)
                    Single newRotation = EasingHelpFunctions.Transition(panRotateData.AnimationType, currentTimeDiff, panRotateData.StartRotation, panRotateData.EndRotation - panRotateData.StartRotation, Data.DurationTicks);
                    panel.SetRotation(newRotation);
                }
            }
            return result;
        }

        /// <summary>
        /// Stop transitioning and probably set facotry defaults on the transitioning object
        /// </summary>
        protected override void InternalStopTransition(Boolean forceCompleteTransition)
        {
            // Forced completion lands exactly on EndRotation, because the last eased frame usually
            // stops just short of it.
            if (forceCompleteTransition && ValidTransition)
            {
                PanelRotateData panRotateData = Data as PanelRotateData;
                (this.TransitioningObject as PanelScaler).SetRotation(panRotateData.EndRotation);
            }
        }
        #endregion
    }
}
