/*
 * Invisible screen component that turns script requests into the colors sent to the display. Every
 * assignment to ScreenComponentColor is forwarded to the state machine. SetColor and TurnOff act
 * at once, while FadeColor and CycleColors only choose a state that Update, called each frame,
 * advances through TransHelper fades. OnFadeComplete, registered in Init, moves a finished fade to
 * Static or to the hold phase of a cycle. Every request apart from one with too few cycle colors
 * cancels running transitions first.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Common.Engine.Transitions;

using RENRORIX.Contracts;

using DisplayPhilips.Communication;


namespace DisplayPhilips.Item
{
    public class PhilipsComponent : RENRORIX.ScreenComponent
    {
        /// <summary>
        /// In Static, Update does nothing. The Fade and Cycle states form the two transition
        /// sequences advanced by Update and OnFadeComplete.
        /// </summary>
        protected enum ColorAdjutmentState 
        {
            Static,
            FadeInitialize,
            FadeTransition,
            CycleNextColor,
            CycleTransition,
            CycleHoldStart,
            CycleHold
        }

        private readonly PhilipsStateMachine _Machine;
        protected ColorAdjutmentState _ColorState;

        protected List<Color> _Colors;
        /// <summary>
        /// Starting at -1 lets the first CycleNextColor increment to index 0.
        /// </summary>
        protected const int ResetIndex = -1;
        protected int _CurrentIndex = ResetIndex;
        protected uint _TransitionTime;
        protected uint _HoldTime;
        protected TimeSpan _HoldStartTime;

        /// <summary>
        /// Cycles whose transition and hold times are both below this many milliseconds are
        /// replaced by a static color.
        /// </summary>
        protected uint MinCycleTimeMs = 50;


        public PhilipsComponent(IGameScreen parentScreen, 
                                IMCPContentMgr contentManager, 
                                RENRORIX.PanelScaler panel, 
                                PhilipsStateMachine machine)
            : base(parentScreen, contentManager, panel)
        {
            _Machine = machine;
        }

        /// <summary>
        /// Starts at black, which also sends black to the machine, and registers the completion
        /// listener that Dispose removes.
        /// </summary>
        public void Init()
        {
            ScreenComponentColor = Color.Black;
            TransHelper.AddExternalTransitionCompletedListener(OnFadeComplete);
            Initialized = true;
        }

        /// <summary>
        /// Always reports invisible and ignores assignments, so the component never draws.
        /// </summary>
        public override bool Visible
        {
            get {  return false; }
            set { }
        }

        public override Color ScreenComponentColor
        {
            get
            {
                return base.ScreenComponentColor;
            }

            set
            {
                // Forwarding here means any color change, whatever its source, reaches the
                // display.
                _Machine?.SetColor(value);
                base.ScreenComponentColor = value;
            }
        }

        public void SetColor(Color cr)
        {
            TransHelper.CancelTransitions();
            SetState(ColorAdjutmentState.Static);    

            ScreenComponentColor = cr;
        }

        /// <summary>
        /// Stores the target as a one-element list; the fade itself starts on the next Update, in
        /// FadeInitialize.
        /// </summary>
        public void FadeColor(uint transitionTime, Color newColor)
        {
            TransHelper.CancelTransitions();
            _TransitionTime = transitionTime;
            _Colors = new List<Color> { newColor };
            _CurrentIndex = ResetIndex;
            SetState(ColorAdjutmentState.FadeInitialize);
        }
        
        public void CycleColors(uint transitionTime, uint holdTime, List<Color> newColors)
        {
            // Fewer than two colors leaves the current state untouched and cancels nothing.
            if ((newColors == null) || (newColors.Count < 2))
            {
                return;
            }

            TransHelper.CancelTransitions();
            _TransitionTime = transitionTime;
            _HoldTime = holdTime;

            // For example, a 20 ms transition with a 30 ms hold shows the last color statically;
            // if either time is 50 ms or more, the cycle runs.
            if ((transitionTime < MinCycleTimeMs) && (holdTime < MinCycleTimeMs))
            {
                SetColor(newColors[(newColors.Count - 1)]);
                return;
            }
    
            _Colors = newColors;
            _CurrentIndex = ResetIndex;
            SetState(ColorAdjutmentState.CycleNextColor);
        }
        
        public void TurnOff()
        {
            TransHelper.CancelTransitions();
            SetState(ColorAdjutmentState.Static);
            _Machine?.TurnOff();
        }
        
        protected void SetState(ColorAdjutmentState state)
        {
            _ColorState = state;
        }
        
        public override void Update(GameTime gameTime)
        {
            switch (_ColorState)
            {
                case ColorAdjutmentState.FadeInitialize:
                    TransHelper.FadeTo(gameTime, _Colors[0], _TransitionTime);
                    SetState(ColorAdjutmentState.FadeTransition);
                    break;
  
                case ColorAdjutmentState.CycleNextColor:
                    CycleNextColor(gameTime);
                    break;
  
                case ColorAdjutmentState.CycleHoldStart:
                    _HoldStartTime = gameTime.TotalGameTime;
                    SetState(ColorAdjutmentState.CycleHold);
                    break;
                
                case ColorAdjutmentState.CycleHold:
                    // Moves on once more than _HoldTime milliseconds have passed since
                    // CycleHoldStart recorded the time. With 2000, the next fade starts on the
                    // first frame after two seconds.
                    if ((_Engine.CurrentGameTime.TotalGameTime - _HoldStartTime).TotalMilliseconds > _HoldTime)
                        CycleNextColor(gameTime);
                    
                    break;
            }

            base.Update(gameTime);
        }
        
        private void CycleNextColor(GameTime gameTime)
        {
            // Wraps around: with three colors, the indices run 0, 1, 2, 0, 1, and so on.
            if (++_CurrentIndex >= _Colors.Count)
            {
                _CurrentIndex = 0;
            }

            TransHelper.FadeTo(gameTime, _Colors[_CurrentIndex], _TransitionTime);
            SetState(ColorAdjutmentState.CycleTransition);
        }

        /// <summary>
        /// Only Fade transitions advance the state. FadeInitialize is accepted too, because the
        /// state is still FadeInitialize while FadeTo runs, until Update sets FadeTransition.
        /// </summary>
        private void OnFadeComplete(BaseTransition completedTransition)
        {
            if (completedTransition != null)
            {
                if (completedTransition is Fade)
                {
                    if (_ColorState == ColorAdjutmentState.FadeTransition 
                        || _ColorState == ColorAdjutmentState.FadeInitialize)
                    {
                        SetState(ColorAdjutmentState.Static);
                    }
                    else if (_ColorState == ColorAdjutmentState.CycleTransition)
                    {
                        SetState(ColorAdjutmentState.CycleHoldStart);
                    }
                }
            }
        }

        public override void Draw()
        {
        }
        
        public override void Dispose()
        {
            // Removes the listener added in Init.
            TransHelper?.RemoveExternalTransitionCompletedListener(OnFadeComplete);
            base.Dispose();
        }
        
        public override void SignalTicketOfItemReset()
        {
        }
    }
}
