/*
 * Pairs a trigger event with its own copy of a click behavior and keeps the two in step: whenever
 * either side is set, an interactive trigger's gesture and gesture direction are copied onto the
 * behavior. Equality, assignment and the dependent-item list all build on these two values, and
 * Assign either copies or clones them depending on the inherited Cloning flag.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class TriggeredBehavior:BaseLevel
    {
        private TriggerEvent     _event;
        private InteractiveClickBehavior _behavior;
 
        public TriggeredBehavior()
        {
            
        }
        /// <summary>
        /// The incoming behavior is cloned so that later edits here do not reach the caller's
        /// instance. Event is set first while Behavior is still null, so the gesture sync is
        /// skipped; assigning Behavior afterwards runs it and matches the clone to an interactive
        /// trigger.
        /// </summary>
        public TriggeredBehavior(TriggerEvent triggerEvent, InteractiveClickBehavior behavior)
        {
            // clone the behavior since we don't want it to be linked to the one in the project file
            InteractiveClickBehavior clonedBehavior = (InteractiveClickBehavior)behavior.Clone();

            Event = triggerEvent;
            Behavior = clonedBehavior;
        }

        public virtual TriggerEvent Event
        {
            get { return _event; }
            set 
            {
                ProcessChange(ref _event, value, "Event");
                // Runs after the field update so the sync reads the new trigger; a non-interactive
                // trigger leaves the behavior's gestures as they were.
                EnsureBehaviorGesturesMatchInteractiveTrigger();
            }
        }

        // if this has an interactive trigger, make sure that the behavior uses the same gesture and direction (if any) that the trigger uses.
        private void EnsureBehaviorGesturesMatchInteractiveTrigger()
        {
            if ((Behavior != null))
            {
                InteractiveTriggerEvent interactiveTriggerEvent = _event as InteractiveTriggerEvent;
                if (interactiveTriggerEvent != null)
                {
                    Behavior.Gesture = interactiveTriggerEvent.Gesture;
                    Behavior.GestureDirection = interactiveTriggerEvent.GestureDirection;
                }
            }
        }

        public virtual InteractiveClickBehavior Behavior
        {
            get { return _behavior; }
            set 
            {
                ProcessChange(ref _behavior, value, "Behavior");
                EnsureBehaviorGesturesMatchInteractiveTrigger();
            }
        }

        #region DataModel overrides

        // note I do not try to check whether TriggeredBehavior depends on another project entity.

        public override int GetHashCode()
        {
            // Every instance of one runtime type gets the same hash, so the hash never depends on
            // the mutable Event and Behavior; telling instances apart is left to Equals.
            return GetType().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true; //same object check

            TriggeredBehavior trb = obj as TriggeredBehavior;
            return (trb != null) &&
                EqualsHelpers.ObjectEquals<TriggerEvent>(Event, trb.Event) &&
                EqualsHelpers.ObjectEquals<InteractiveClickBehavior>(Behavior, trb.Behavior);

        }

        public override void Assign(object source)
        {
            if(!ReferenceEquals(this, source))
            {
                base.Assign(source);
                var sourceObj = (TriggeredBehavior)source;        

                Event = Cloning ? Clone(sourceObj.Event) : sourceObj.Event;
                Behavior = Cloning ? Clone(sourceObj.Behavior) : sourceObj.Behavior;
            }
        }

        protected override System.Collections.Generic.IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Event and Behavior are added to the list the base returns rather than to a copy
                // of it.
                System.Collections.Generic.IList<ILevel> items = base.DependentPersistentItems;
                // only care about top level items
                if (Event != null)
                    items.Add(Event);
                if (Behavior != null)
                    items.Add(Behavior);
                return items;
            }
        }
        #endregion

        public static TriggeredBehavior CreateInteractive(InteractiveClickBehavior behavior)
        {
            // The same behavior goes to the new interactive trigger and to the constructor, which
            // clones it, so the stored behavior is a copy that then takes the trigger's gesture.
            return new TriggeredBehavior(new InteractiveTriggerEvent(behavior), behavior);
        }
    }
}
