using System;
using Microsoft.Xna.Framework;

using RENRORIX;
using RENRORIX.Contracts;

namespace Common.Engine.Transitions
{
    /// <summary>
    /// Overall data to send to the actual transition object
    /// </summary>
    public class PanelPanData : BaseTransitionData
    {
        /// <summary>
        /// Start origin
        /// </summary>
        public Vector2 StartOrigin { get; private set; }
        /// <summary>
        /// End origin
        /// </summary>
        public Vector2 EndOrigin { get; private set; }

        public PanelPanData(Vector2 startOrigin, Vector2 endOrigin, GameTime currentTime, Int32 durationMs, AnimationTypes easing)
            : base(currentTime, durationMs, easing)
        {
            StartOrigin = startOrigin;
            EndOrigin = endOrigin;
        }
    }

    /// <summary>
    /// Pans a PanelScaler's origin between two points. Both constructors only accept a PanelScaler,
    /// so the casts to PanelScaler below rely on that.
    /// </summary>
    public class PanelPan : BaseTransition
    {
        /// <summary>
        /// Unique ID of this transition type
        /// </summary>
        public const String Unique_ID = "PANELPAN";
        public override String GetTransitionTypeID() { return Unique_ID; }

        #region Constructors
        public PanelPan(PanelScaler component, BaseTransition.TransitionCompleteDelegate completeDelegate) :
            base(component, completeDelegate)
        {
        }

        public PanelPan(PanelScaler component, BaseTransition.TransitionCompleteDelegate completedDelegate, PanelPanData data) : 
            base(component, completedDelegate, data)
        {
        }
        #endregion

        #region BaseTransition overloaded api
        protected override void OnNewValidTransitionDataSet()
        {
            // The start origin is applied as soon as valid data arrives, so the first frame begins
            // at StartOrigin.
            if (ValidTransition)
            {
                PanelPanData data = Data as PanelPanData;
                (this.TransitioningObject as PanelScaler).SetPanOrigin(data.StartOrigin);
            }
        }

        protected override Boolean InternalStep(GameTime gametime)
        {
            Boolean result = false;
            //need a valid game time and valid data   
            if (gametime != null && ValidTransition)
            {
                Int64 currentTimeDiff = gametime.TotalGameTime.Ticks - Data.StartTime; 
                // A zero or negative duration finishes right away. This avoids dividing by zero in
                // the easing functions.
                if (currentTimeDiff >= Data.DurationTicks || Data.DurationTicks <= 0)
                {
                    //we are done
                    StopTransition(true, true);
                }
                else
                {
                    PanelPanData panPanData = Data as PanelPanData;
                    PanelScaler panel = this.TransitioningObject as PanelScaler;

                    //update the pan display 
                    Vector2 newPanOrigin = Vector2.Zero;

                    //this one uses start plus differences like Microsoft's Silverlight as apposed to updating every step
                    newPanOrigin.X = EasingHelpFunctions.Transition(panPanData.AnimationType, currentTimeDiff, panPanData.StartOrigin.X, panPanData.EndOrigin.X - panPanData.StartOrigin.X, Data.DurationTicks);
                    // Each axis is eased on its own from start plus the full difference. For
                    // example, start 100, end 300 at half time with Linear gives 200.
                    newPanOrigin.Y = EasingHelpFunctions.Transition(panPanData.AnimationType, currentTimeDiff, panPanData.StartOrigin.Y, panPanData.EndOrigin.Y - panPanData.StartOrigin.Y, Data.DurationTicks);
                    panel.SetPanOrigin(newPanOrigin);
                }
            }
            return result;
        }

        /// <summary>
        /// Stop transitioning and probably set facotry defaults on the transitioning object
        /// </summary>
        protected override void InternalStopTransition(Boolean forceCompleteTransition)
        {
            // A forced finish snaps to EndOrigin, because easing on the last partial frame rarely
            // lands exactly on it.
            if (forceCompleteTransition && ValidTransition)
            {
                PanelPanData panPanData = Data as PanelPanData;
                (this.TransitioningObject as PanelScaler).SetPanOrigin(panPanData.EndOrigin);
            }
        }
        #endregion
    }
}
