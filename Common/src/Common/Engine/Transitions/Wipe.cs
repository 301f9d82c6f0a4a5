/*
 * Fades a ScreenComponent's alpha in or out over a duration, keeping its red, green and blue
 * channels. WipeData's WipeOn flag picks the direction: true raises alpha toward 255 and false
 * lowers it toward 0. Each step reads the component's current color, replaces only the alpha, and
 * writes the color back. When the duration ends, completion is forced and alpha is set exactly to
 * 0 or 255.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX;
using RENRORIX.Contracts;

namespace Common.Engine.Transitions
{
    /// <summary>
    /// Overall data to send to the actual transition object
    /// </summary>
    public class WipeData : BaseTransitionData
    {
        /// <summary>
        /// Which Wipe direction
        /// </summary>
        public Single Direction { get; private set; }
        /// <summary>
        /// Wipe on or off
        /// </summary>
        public Boolean WipeOn { get; private set; }

        /// <summary>
        /// wipeOnOff becomes WipeOn: true for fading in, false for fading out.
        /// </summary>
        public WipeData(Single direction, Boolean wipeOnOff, GameTime currentTime, Int32 durationMs, AnimationTypes easing)
            : base(currentTime, durationMs, easing)
        {
            Direction = direction;
            WipeOn = wipeOnOff;
        }
    }

    public class Wipe : BaseTransition
    {
        /// <summary>
        /// Unique ID of this transition type
        /// </summary>
        public const String Unique_ID = "WIPE";
        public override String GetTransitionTypeID() { return Unique_ID; }

        #region Constructors
        public Wipe(ScreenComponent component, BaseTransition.TransitionCompleteDelegate completeDelegate) :
            base(component, completeDelegate)
        {
        }

        public Wipe(ScreenComponent component, BaseTransition.TransitionCompleteDelegate completedDelegate, WipeData data) : 
            base(component, completedDelegate, data)
        {
        }
        #endregion

        #region BaseTransition overloaded api
        /// <summary>
        /// Nothing is set when data arrives. The component keeps its current alpha until the first
        /// step overwrites it.
        /// </summary>
        protected override void OnNewValidTransitionDataSet()
        {
           
        }

        protected override Boolean InternalStep(GameTime gametime)
        {
            Boolean result = false;
            //need a valid game time and valid data   
            if (gametime != null && ValidTransition)
            {
                Int64 currentTimeDiff = gametime.TotalGameTime.Ticks - Data.StartTime; 
                // The fade uses MathHelper.SmoothStep directly, so the easing type passed into
                // WipeData does not affect the alpha curve.
                if (currentTimeDiff >= Data.DurationTicks)
                {
                    //we are done
                    StopTransition(true, true);
                }
                else
                {
                    if ((Data as WipeData).WipeOn == false)
                    {
                        //wipe off
                        Color col = this.TransitioningObject.ScreenComponentColor;
                        // Fading out at half the duration gives SmoothStep(255, 0, 0.5) = 127.5.
                        // The Byte cast truncates that to 127.
                        col.A = (Byte)MathHelper.SmoothStep(255.0f, 0, (Single)currentTimeDiff / (Single)Data.DurationTicks);
                        this.TransitioningObject.ScreenComponentColor = col;
                    }
                    else
                    {
                        //wipe on
                        Color col = this.TransitioningObject.ScreenComponentColor;
                        // Fading in follows the same cubic curve in reverse. A quarter of the way
                        // through gives about 39.8, which becomes 39.
                        col.A = (Byte)MathHelper.SmoothStep(0, 255.0f, (Single)currentTimeDiff / (Single)Data.DurationTicks);
                        this.TransitioningObject.ScreenComponentColor = col;
                    }
                }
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
                if ((Data as WipeData).WipeOn == false)
                {
                    //wipe off
                    Color col = this.TransitioningObject.ScreenComponentColor;
                    // Completion sets the exact final alpha, which the truncating byte casts above
                    // may not reach.
                    col.A = 0;
                    this.TransitioningObject.ScreenComponentColor = col;
                }
                else
                {
                    //wipe on
                    Color col = this.TransitioningObject.ScreenComponentColor;
                    col.A = 255;
                    this.TransitioningObject.ScreenComponentColor = col;
                }
            }
        }
        #endregion
    }
}
