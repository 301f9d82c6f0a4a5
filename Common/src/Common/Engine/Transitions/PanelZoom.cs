/*
 * Animates a PanelScaler's zoom between two values over a duration. PanelZoomData carries the
 * start and end zoom along with the timing and easing. Setting valid data applies the start zoom.
 * Each InternalStep sets an eased zoom from elapsed ticks until the duration is reached. At that
 * point the transition is stopped with completion forced, which sets the end zoom.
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
    public class PanelZoomData : BaseTransitionData
    {
        /// <summary>
        /// Start Zoom
        /// </summary>
        public Single StartZoom { get; private set; }
        /// <summary>
        /// End Zoom
        /// </summary>
        public Single EndZoom { get; private set; }

        /// <summary>
        /// Both zoom values are absolute. The step derives the change as EndZoom minus StartZoom.
        /// </summary>
        public PanelZoomData(Single startzoom, Single endzoom, GameTime currentTime, Int32 durationMs, AnimationTypes easing)
            : base(currentTime, durationMs, easing)
        {
            StartZoom = startzoom;
            EndZoom = endzoom;
        }
    }

    public class PanelZoom : BaseTransition
    {
        /// <summary>
        /// Unique ID of this transition type
        /// </summary>
        public const String Unique_ID = "PANELZOOM";
        public override String GetTransitionTypeID() { return Unique_ID; }

        #region Constructors
        public PanelZoom(PanelScaler component, BaseTransition.TransitionCompleteDelegate completeDelegate) :
            base(component, completeDelegate)
        {
        }

        public PanelZoom(PanelScaler component, BaseTransition.TransitionCompleteDelegate completedDelegate, PanelZoomData data) : 
            base(component, completedDelegate, data)
        {
        }
        #endregion

        #region BaseTransition overloaded api
        /// <summary>
        /// Applies StartZoom immediately so the panel does not show its previous zoom before the
        /// first step.
        /// </summary>
        protected override void OnNewValidTransitionDataSet()
        {
            if (ValidTransition)
            {
                PanelZoomData data = Data as PanelZoomData;
                (this.TransitioningObject as PanelScaler).SetZoom(data.StartZoom);
            }
        }

        protected override Boolean InternalStep(GameTime gametime)
        {
            Boolean result = false;
            //need a valid game time and valid data   
            if (gametime != null && ValidTransition)
            {
                Int64 currentTimeDiff = gametime.TotalGameTime.Ticks - Data.StartTime; 
                // Also ends at once when DurationTicks is zero or negative, because the easing
                // curves divide elapsed time by it.
                if (currentTimeDiff >= Data.DurationTicks || Data.DurationTicks <= 0)
                {
                    //we are done
                    StopTransition(true, true);
                }
                else
                {
                    PanelZoomData panZoomData = Data as PanelZoomData;
                    // Worked case: zoom 1 to 2 with EaseIn at half the duration gives 1 + 1*0.25 =
                    // 1.25.
                    PanelScaler panel = this.TransitioningObject as PanelScaler;

                    //update the zoom
                    Single newZoom = EasingHelpFunctions.Transition(panZoomData.AnimationType, currentTimeDiff, panZoomData.StartZoom, panZoomData.EndZoom - panZoomData.StartZoom, Data.DurationTicks);
                    panel.SetZoom(newZoom);
                }
            }
            return result;
        }

        /// <summary>
        /// Stop transitioning and probably set facotry defaults on the transitioning object
        /// </summary>
        protected override void InternalStopTransition(Boolean forceCompleteTransition)
        {
            // Forcing completion sets EndZoom exactly, since the eased frames fall short of it.
            if (forceCompleteTransition && ValidTransition)
            {
                PanelZoomData panZoomData = Data as PanelZoomData;
                (this.TransitioningObject as PanelScaler).SetZoom(panZoomData.EndZoom);
            }
        }
        #endregion
    }
}
