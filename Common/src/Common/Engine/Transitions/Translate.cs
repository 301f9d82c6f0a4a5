/*
 * Moves and resizes a ScreenComponent together: position, width and height each ease from a start
 * value to an end value over one shared duration and easing type. Setting valid data applies all
 * three start values. Each step computes the four numbers separately through EasingHelpFunctions
 * and writes them to the component. When the duration ends, or if it is zero or less, completion
 * is forced and the component takes the exact end position and size.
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
    public class TranslateData : BaseTransitionData
    {
        /// <summary>
        /// Start position
        /// </summary>
        public Vector2 StartPosition { get; private set; }
        /// <summary>
        /// End position
        /// </summary>
        public Vector2 EndPosition { get; private set; }
        /// <summary>
        /// Start width
        /// </summary>
        public Int32 StartWidth { get; private set; }
        /// <summary>
        /// End width
        /// </summary>
        public Int32 EndWidth { get; private set; }
        /// <summary>
        /// Start height
        /// </summary>
        public Int32 StartHeight { get; private set; }
        /// <summary>
        /// End height
        /// </summary>
        public Int32 EndHeight { get; private set; }

        /// <summary>
        /// All start and end values are absolute. Width and height are whole numbers, while
        /// position uses floats.
        /// </summary>
        public TranslateData(Vector2 startPosition, Vector2 endposition, Int32 startWidth, Int32 endWidth, Int32 startHeight, Int32 endHeight, GameTime currentTime, Int32 durationMs, AnimationTypes easing)
            : base(currentTime, durationMs, easing)
        {
            StartPosition = startPosition;
            EndPosition = endposition;
            StartWidth = startWidth;
            EndWidth = endWidth;
            StartHeight = startHeight;
            EndHeight = endHeight;
        }
    }

    public class Translate : BaseTransition
    {
        /// <summary>
        /// Unique ID of this transition type
        /// </summary>
        public const String Unique_ID = "TRANSLATE";
        public override String GetTransitionTypeID() { return Unique_ID; }

        #region Constructors
        public Translate(ScreenComponent component, BaseTransition.TransitionCompleteDelegate completeDelegate) :
            base(component, completeDelegate)
        {
        }

        public Translate(ScreenComponent component, BaseTransition.TransitionCompleteDelegate completedDelegate, TranslateData data) : 
            base(component, completedDelegate, data)
        {
        }
        #endregion

        #region BaseTransition overloaded api
        /// <summary>
        /// Sets the start position and size together, so the component does not show its old layout
        /// before the first step.
        /// </summary>
        protected override void OnNewValidTransitionDataSet()
        {
            if (ValidTransition)
            {
                TranslateData data = Data as TranslateData;
                this.TransitioningObject.Position = data.StartPosition;
                this.TransitioningObject.Width = data.StartWidth;
                this.TransitioningObject.Height = data.StartHeight;
            }
        }

        protected override Boolean InternalStep(GameTime gametime)
        {
            Boolean result = false;
            //need a valid game time and valid data   
            if (gametime != null && ValidTransition)
            {
                Int64 currentTimeDiff = gametime.TotalGameTime.Ticks - Data.StartTime; 
                // A zero or negative duration finishes at once, keeping the easing functions from
                // dividing by it.
                if (currentTimeDiff >= Data.DurationTicks || Data.DurationTicks <= 0)
                {
                    //we are done
                    StopTransition(true, true);
                }
                else
                {
                    TranslateData translateData = Data as TranslateData;
                    Vector2 newPosition = new Vector2();
                    // Point serves only as a pair of integers here: X holds the width and Y holds
                    // the height.
                    Point newSize = new Point();

                    //this one uses start plus differences like Microsoft's Silverlight as apposed to updating every step
                    newPosition.X = EasingHelpFunctions.Transition(Data.AnimationType, currentTimeDiff, translateData.StartPosition.X, translateData.EndPosition.X - translateData.StartPosition.X, Data.DurationTicks);
                    // Each axis eases independently with its own change. For example, Y from 100
                    // to 300 with Linear at a quarter of the duration gives 150.
                    newPosition.Y = EasingHelpFunctions.Transition(Data.AnimationType, currentTimeDiff, translateData.StartPosition.Y, translateData.EndPosition.Y - translateData.StartPosition.Y, Data.DurationTicks);

                    // The cast to Int32 truncates toward zero: width 100 to 200 with Linear at one
                    // third gives 133.33, which becomes 133. Sizes can therefore sit slightly
                    // short until completion sets EndWidth.
                    newSize.X = (Int32)EasingHelpFunctions.Transition(Data.AnimationType, currentTimeDiff, translateData.StartWidth, translateData.EndWidth - translateData.StartWidth, Data.DurationTicks);
                    newSize.Y = (Int32)EasingHelpFunctions.Transition(Data.AnimationType, currentTimeDiff, translateData.StartHeight, translateData.EndHeight - translateData.StartHeight, Data.DurationTicks);

                    // Position and size are written in the same step, so the component never shows
                    // a new position with an old size.
                    this.TransitioningObject.Position = newPosition;
                    this.TransitioningObject.Width = newSize.X;
                    this.TransitioningObject.Height = newSize.Y;
                }
            }
            return result;
        }

        /// <summary>
        /// Stop transitioning and probably set facotry defaults on the transitioning object
        /// </summary>
        protected override void InternalStopTransition(Boolean forceCompleteTransition)
        {
            // Forced completion writes the exact end values, removing any truncation or easing
            // shortfall from the last frame.
            if (forceCompleteTransition && ValidTransition)
            {
                TranslateData data = Data as TranslateData;
                this.TransitioningObject.Position = data.EndPosition;
                this.TransitioningObject.Width = data.EndWidth;
                this.TransitioningObject.Height = data.EndHeight;
            }
        }
        #endregion
    }
}
