using System;
using Microsoft.Xna.Framework.Input.Touch;
using RENRORIX;
using RENRORIX.Contracts;
using System.Collections.Concurrent;

namespace LocationServices
{
    public abstract class LocationServicesBaseComponent : GameComponent
    {
        // Defines the delegate for a behavior on play.
        public delegate void PlayBehaviorDelegate();
        /// <summary>
        /// Invoked by TriggerNewBehavior with an event name and an invoke condition; a null
        /// delegate is skipped.
        /// </summary>
        public delegate void TriggeredBehaviorDelegate(string eventName, string invokecondition);
        public delegate void TouchGestureDelegate(GestureSample gesture, ref bool handled);

        // Delegate to handle behaviors to take action upon play.
        public PlayBehaviorDelegate OnPlayBehavior;
        public TriggeredBehaviorDelegate OnTriggeredBehavior;
        
        // Declare the touch delegate for what action to take when a touch occurs.
        public TouchGestureDelegate OnTouchGesture;

        // Touch gesture variables.
        GestureSample[] _GestureSamples;

        /// used to safeguard play behaviors being triggered multiple times by a geo hit event.  
        /// geo hit will expect this flag to be rest via its caller.  
        bool _RanPlayBehavior;

        // Generates a unique GUID for each component
        public readonly Guid ComponentUniqueGuid = Guid.NewGuid();

        // Constructor.
        public LocationServicesBaseComponent(RENRORIX.Contracts.IGameScreen parentScreen, IMCPContentMgr contentManager)
            : base(parentScreen, contentManager)
        {
        }

        protected virtual bool ProcessTouchGesture(GestureSample gesture)
        {
            bool handled = false;
            // OnTouchGesture is skipped when it is not set, leaving the gesture unhandled.
            if (OnTouchGesture != null)
            {
                OnTouchGesture(gesture, ref handled);
            }
            return handled;
        }

        public void TriggerPlayBehavior()
        {
            // Play behaviours run at most once until PlayTriggersUpdated clears the flag.
            if (OnPlayBehavior != null && !_RanPlayBehavior)
            {
                _RanPlayBehavior = true;
                OnPlayBehavior();
            }
        }
        public void TriggerNewBehavior(string eventName, string invokecondition)
        {
            if (OnTriggeredBehavior != null)
            {
                OnTriggeredBehavior(eventName, invokecondition);
            }
        }

        public void PlayTriggersUpdated()
        {
            // Re-arms TriggerPlayBehavior after the play behaviours have been replaced.
            _RanPlayBehavior = false;
        }

        public override void Dispose()
        {
            OnPlayBehavior = null;
            OnTriggeredBehavior = null;
            OnTouchGesture = null;
            base.Dispose();
        }

        public override void SignalTicketOfItemReset()
        {
        }
    }
}
