using System;
using Microsoft.Xna.Framework;

using RENRORIX;
using RENRORIX.Contracts;

namespace Common.Engine.Transitions
{
    /// <summary>
    /// Overall data to send to the actual transition object
    /// </summary>
    public class FadeData : BaseTransitionData
    {
        /// <summary>
        /// Color to start with
        /// </summary>
        public Color StartColor { get; private set; }
        /// <summary>
        /// Color to end with
        /// </summary>
        public Color EndColor { get; private set; }

        /// <summary>
        /// durationMs and easing are handed to the base data. The base data supplies StartTime,
        /// DurationTicks and AnimationType.
        /// </summary>
        public FadeData(Color startColor, Color endColor, GameTime currentTime, Int32 durationMs, AnimationTypes easing)
            : base(currentTime, durationMs, easing)
        {
            StartColor = startColor;
            EndColor = endColor;
        }
    }

    /// <summary>
    /// Animates ScreenComponentColor from StartColor to EndColor. This uses a fixed smooth-step
    /// curve, so the easing in the data is not used here.
    /// </summary>
    public class Fade : BaseTransition
    {
        /// <summary>
        /// Unique ID of this transition type
        /// </summary>
        public const String Unique_ID = "FADE";
        public override String GetTransitionTypeID() { return Unique_ID; }

        #region Constructors
        public Fade(ScreenComponent component, BaseTransition.TransitionCompleteDelegate completeDelegate) :
            base(component, completeDelegate)
        {
        }

        public Fade(ScreenComponent component, BaseTransition.TransitionCompleteDelegate completedDelegate, FadeData data) : 
            base(component, completedDelegate, data)
        {
        }
        #endregion

        #region BaseTransition overloaded api
        protected override void OnNewValidTransitionDataSet()
        {
            // Snaps the component to StartColor at once, so the first drawn frame does not show
            // the old color.
            if (ValidTransition)
            {
                FadeData data = Data as FadeData;
                this.TransitioningObject.ScreenComponentColor = data.StartColor;
            }
        }

        protected override Boolean InternalStep(GameTime gametime)
        {
            Boolean result = false;
            //need a valid game time and valid data   
            if (gametime != null && ValidTransition)
            {
                FadeData data = Data as FadeData;
                Int64 currentTimeDiff = gametime.TotalGameTime.Ticks - Data.StartTime; 
                // Stops early once the color already equals EndColor, as well as when the time is
                // up. StopTransition(true, true) then forces EndColor.
                if (currentTimeDiff >= Data.DurationTicks || this.TransitioningObject.ScreenComponentColor == data.EndColor)
                {
                    //we are done
                    StopTransition(true, true);
                }
                else
                {
                    //deploy smooth step to approximate near the edges
                    Single newLerpVal = MathHelper.SmoothStep(0.0f, 1.0f, (Single)currentTimeDiff / (Single)Data.DurationTicks);
                    // Colors are lerped per channel from the fixed start and end colors, not from
                    // the previous frame. Missed frames therefore cause no drift.
                    this.TransitioningObject.ScreenComponentColor = Color.Lerp(data.StartColor, data.EndColor, newLerpVal);
                }
            }
            return result;
        }

        /// <summary>
        /// Stop transitioning and probably set facotry defaults on the transitioning object
        /// </summary>
        protected override void InternalStopTransition(Boolean forceCompleteTransition)
        {
            // Only a forced completion writes EndColor. A plain stop leaves the color wherever the
            // last step put it.
            if (forceCompleteTransition && ValidTransition)
            {
                FadeData data = Data as FadeData;
                this.TransitioningObject.ScreenComponentColor = data.EndColor;
            }
        }
        #endregion
    }
}
