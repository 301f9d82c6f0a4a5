using System;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Download;
using CommonShared;
using RENRORIX.Contracts;

namespace RENRORIX.Behaviors
{
    /// <summary>
    /// Class to handle polled and event triggered behaviors
    /// </summary>
    public class BehaviorManager : IBehaviorManager, IDisposable
    {
        /// <summary>
        /// Validates a click behavior before it is run.
        /// </summary>
        /// <param name="behavior">The behavior to validate.</param>
        /// <returns>Returns true if the behavior may be run.</returns>
        public delegate bool ExternalBehaviorValidationDelegate(InteractiveClickBehavior behavior);

        #region Protected containers for the different types of behaviors

        /// <summary>
        /// Array of interactive click behaviors to check against
        /// </summary>
        protected InteractiveClickBehavior[] _ClickBehaviors;

        /// <summary>
        /// Array of timed behaviors
        /// </summary>
        protected InteractiveClickBehavior[] _PlayBehaviors;

        /// <summary>
        /// Array of triggered behaviors
        /// </summary>
        protected TriggeredBehavior[] _TriggeredBehavior;

        #endregion

        #region Protected event handle delegates

        /// <summary>
        /// Delegate for touch gestures
        /// </summary>
        protected ScreenComponent.TouchGestureDelegate TouchGestureHandler;

        /// <summary>
        /// Delegate for flick gestures
        /// </summary>
        protected ScreenComponent.FlickGestureDelegate FlickGestureHandler;

        /// <summary>
        /// Delegate for other gestures
        /// </summary>
        protected ScreenComponent.OtherGestureDelegate OtherGestureHandler;

        /// <summary>
        /// Delegate for horizontal drag gestures
        /// </summary>
        protected ScreenComponent.HorizontalDragGestureDelegate HorizontalDragGestureHandler;

        /// <summary>
        /// Delegate for vertical drag gestures
        /// </summary>
        protected ScreenComponent.VerticalDragGestureDelegate VerticalDragGestureHandler;

        #endregion

        #region Public fields

        /// <summary>
        /// This delegate is called to run any external validation of the specified click behavior if an external
        /// class is responsible for invoking the behaviors directly through the TriggerAllInteractivity method.
        /// </summary>
        public ExternalBehaviorValidationDelegate ExternallyValidateClickBehavior;

        #endregion


        #region Protected fields

        /// <summary>
        /// Component for where behaviors apply.
        /// </summary>
        protected ScreenComponent _Component;
        /// <summary>
        /// When true, every gesture handler and TriggerAllInteractivity skip click behaviors; play
        /// and triggered behaviors still run.
        /// </summary>
        public bool IgnoreBehaviors = false;

        #endregion

        #region Public Properties

        /// <summary>
        /// Component for where behaviors apply
        /// </summary>
        public object ComponentForScreen
        {
            get { return _Component; }
            // A value that is not a ScreenComponent becomes null, which detaches handlers from the
            // old component and attaches none.
            set { Component = value as ScreenComponent; }
        }

        /// <summary>
        /// Typed version of the component
        /// </summary>
        public ScreenComponent Component
        {
            get { return _Component; }
            set
            {
                // Handlers must come off the old component before the field changes, because
                // RemoveAllDelegates works on whatever Component currently holds.
                RemoveAllDelegates();
                _Component = value;
                // Play, click and triggered behaviors are all re-attached to the new component.
                AddDelegates();
            }
        }

        /// <summary>
        /// Public delegate for registering the current item being played by the player
        /// </summary>
        public RENRORIX.Contracts.IContentItemNotify NotifyItem { get; set; }

        /// <summary>
        /// Drilled in service provider for RENRORIX driven behaviors (stop player, refresh data)
        /// </summary>
        public IServiceProvider Services { get; set; }

        /// <summary>
        /// Script handler for run script behaviors.  Implements IScriptHandler
        /// </summary>
        public ZalvaTro.Contracts.Players.IScriptHandler Handler { get; set; }

        #endregion

        #region Deployment Behavior xml
        /// <summary>
        /// Adds the deployment behaviors that are passed in as an xml string.
        /// </summary>
        /// <param name="xmlData">An xml string that can be deserialized to a SerializableComponentBehavior.</param>
        public void SetPlayBehaviors(string xmlData)
        {
            // A parse failure or empty xml yields null, which clears the play behaviors; a handler
            // already attached stays but finds nothing to run.
            _PlayBehaviors = ParseBehaviors(xmlData, "PlayBehaviors");
            AddPlayDelegates();
        }
        #endregion

        #region TriggeredBehavior Xml

        /// <summary>
        /// Sets the behaviors run when the component raises a named trigger event; empty or
        /// unparsable xml clears them.
        /// </summary>
        public void SetTriggeredBehaviors(string xmlData)
        {
            _TriggeredBehavior = ParseTriggeredBehaviors(xmlData, "TriggeredBehavior");
            AddTriggeredBehaviors();
        }

        private void AddTriggeredBehaviors()
        {
            if (Component != null)
            {
                if (_TriggeredBehavior != null && _TriggeredBehavior.Any())
                {
                    // Removing before adding keeps exactly one subscription when the behaviors are
                    // set more than once.
                    Component.OnTriggeredBehavior -= OnTriggeredBehavior;
                    Component.OnTriggeredBehavior += OnTriggeredBehavior;
                }
            }
        }
        #endregion

        private void AddPlayDelegates()
        {
            if (Component != null)
            {
                if (_PlayBehaviors != null && _PlayBehaviors.Any())
                {
                    // Removing before adding keeps exactly one subscription when the behaviors are
                    // set more than once.
                    Component.OnPlayBehavior -= OnPlayBehaviors;
                    Component.OnPlayBehavior += OnPlayBehaviors;
                }
            }
        }


        #region Click Behavior Xml

        /// <summary>
        /// Parses a ClickBehaviors xml string into an array of Behaviors.
        /// </summary>
        /// <param name="xmlData">The xml to be parsed.</param>
        /// <returns>Returns an array of Behaviors</returns>
        public static InteractiveClickBehavior[] ParseClickBehaviors(string xmlData)
        {
            return ParseBehaviors(xmlData, "ClickBehaviors");
        }
        /// <summary>
        /// Parses the xml and installs the result; unparsable xml installs null, which disables
        /// click behaviors.
        /// </summary>
        public void SetClickBehaviors(string xmlData)
        {
            SetClickBehaviors(ParseClickBehaviors(xmlData));
        }

        /// <summary>
        /// Adds interactive click/gesture behaviors
        /// </summary>
        /// <param name="behaviors">The array of interactive click behaviors to add.</param>
        public void SetClickBehaviors(InteractiveClickBehavior[] behaviors)
        {
            _ClickBehaviors = behaviors;
            AddClickDelegates();
        }

        /// <summary>
        /// Runs the behavior directly, skipping IgnoreBehaviors, its condition and the external
        /// validator.
        /// </summary>
        public void RunBehavior(InteractiveClickBehavior behavior)
        {
            ProcessBehavior(behavior);
        }
        #endregion

        #region ClickBehavior methodsQ

        private void AddClickDelegates()
        {
            if (Component != null)
            {
                if (_ClickBehaviors != null && _ClickBehaviors.Any())
                {
                    // Only the gesture events some behavior uses are subscribed, so unused
                    // gestures are never captured as handled.
                    bool doTouchGesture = _ClickBehaviors.Any(interactiveClickBehavior => interactiveClickBehavior.Gesture == GestureType.Touch);
                    bool doFlickGesture = _ClickBehaviors.Any(interactiveClickBehavior => interactiveClickBehavior.Gesture == GestureType.Flick);
                    bool doHorizontalDragGesture = _ClickBehaviors.Any(interactiveClickBehavior => interactiveClickBehavior.Gesture == GestureType.HorizontalDrag);
                    bool doVerticalDragGesture = _ClickBehaviors.Any(interactiveClickBehavior => interactiveClickBehavior.Gesture == GestureType.VerticalDrag);
                    bool doOtherGestures = _ClickBehaviors.Any(interactiveClickBehavior => (interactiveClickBehavior.Gesture == GestureType.GlobalDoubleTap) || (interactiveClickBehavior.Gesture == GestureType.GlobalHold));

                    if (doTouchGesture)
                    {
                        Component.OnTouchGesture -= OnTouchGesture;
                        Component.OnTouchGesture += OnTouchGesture;
                    }

                    if (doFlickGesture)
                    {
                        Component.OnFlickGesture -= OnFlickGesture;
                        Component.OnFlickGesture += OnFlickGesture;
                    }

                    if (doHorizontalDragGesture)
                    {
                        Component.OnHorizontalDragGesture -= OnHorizontalDragGesture;
                        Component.OnHorizontalDragGesture += OnHorizontalDragGesture;
                    }


                    if (doVerticalDragGesture)
                    {
                        Component.OnVerticalDragGesture -= OnVerticalDragGesture;
                        Component.OnVerticalDragGesture += OnVerticalDragGesture;
                    }

                    // Touch behaviors also need the other-gesture event, because OnOtherGesture
                    // maps a double tap to a Touch behavior.
                    if (doOtherGestures || doTouchGesture)
                    {
                        Component.OnOtherGesture -= OnOtherGesture;
                        Component.OnOtherGesture += OnOtherGesture;
                    }

                    // OnOtherGesture runs the GlobalDoubleTap behaviors for a drag, but the
                    // component hands drags only to its drag events, so it listens there as well.
                    if (_ClickBehaviors.Any(interactiveClickBehavior => interactiveClickBehavior.Gesture == GestureType.GlobalDoubleTap))
                    {
                        Component.OnHorizontalDragGesture -= OnOtherGesture;
                        Component.OnHorizontalDragGesture += OnOtherGesture;
                        Component.OnVerticalDragGesture -= OnOtherGesture;
                        Component.OnVerticalDragGesture += OnOtherGesture;
                    }

                }
            }
        }
        #endregion


        #region Shared Behavior Xml

        /// <summary>
        /// Parses all behaviors from an xml string.
        /// </summary>
        /// <param name="xmlData">The xml to parse.</param>
        /// <param name="attributename">The name of the behavior xml attribute. ie PlayBehavior or ClickBehavior</param>
        /// <returns>Returns an array of Behaviors.</returns>
        private static InteractiveClickBehavior[] ParseBehaviors(string xmlData, string attributename)
        {
            InteractiveClickBehavior[] behaviors = null;
            try
            {
                if (!String.IsNullOrEmpty(xmlData))
                {
                    SerializingHelper<InteractiveClickBehavior> serbehaviors = ZalvatroXmlAttributeParsingHelper<BehaviorSerializingHelper>
                        .DeserializeXmlToClass(attributename, xmlData, Logging.Logger);

                    // Returns null rather than an empty array when the xml is null or empty;
                    // callers treat null and empty alike.
                    behaviors = serbehaviors.InnerContent.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Malformed xml is logged and gives null, so one bad document never throws out of
                // a setter.
                behaviors = null;
                Logging.Logger.Error("Exception parsing " + attributename + ".", ex);
            }
            return behaviors;
        }

        private static TriggeredBehavior[] ParseTriggeredBehaviors(string xmlData, string attributename)
        {
            TriggeredBehavior[] behaviors = null;
            try
            {
                if (!String.IsNullOrEmpty(xmlData))
                {
                    SerializingHelper<TriggeredBehavior> serbehaviors = ZalvatroXmlAttributeParsingHelper<TriggeredBehaviorSerializingHelper>
                        .DeserializeXmlToClass(attributename, xmlData, Logging.Logger);

                    behaviors = serbehaviors.InnerContent.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Malformed xml is logged and gives null, so one bad document never throws out of
                // a setter.
                behaviors = null;
                Logging.Logger.Error("Exception parsing " + attributename + ".", ex);
            }
            return behaviors;
        }

        #endregion

        #region Event Delegate methods

        /// <summary>
        /// Run play behaviors
        /// </summary>
        protected virtual void OnPlayBehaviors()
        {
            if (_PlayBehaviors != null)
            {
                foreach (var behavior in _PlayBehaviors)
                {
                    // Each behavior runs in its own try block, so one failure does not stop the
                    // behaviors after it.
                    try
                    {
                        if (IsValidCondition(behavior.Condition))
                        {
                            ProcessBehavior(behavior);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Exception processing behavior", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the triggered behaviors whose event name equals the raised name; the invoke
        /// condition filters only stop events.
        /// </summary>
        protected virtual void OnTriggeredBehavior(string triggerEventName, string invokecondition)
        {
            if (_TriggeredBehavior != null)
            {
                foreach (var behavior in _TriggeredBehavior)
                {
                    if (behavior.Event.Name == triggerEventName)
                    {
                        try
                        {
                            // Only stop trigger events are acted on; a matching event of another
                            // type is skipped.
                            if (behavior.Event is StopTriggerEvent)
                            {
                                string temp = (behavior.Event as StopTriggerEvent).InvokeCondition.ToString();

                                // The configured condition is compared by its name, and All
                                // matches any invoke condition passed in.
                                if (temp == StopTriggerInvokeCondition.All.ToString() || temp == invokecondition)
                                {
                                    if (IsValidCondition(behavior.Behavior.Condition))
                                    {
                                        ProcessBehavior(behavior.Behavior);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.Error("Exception processing behavior", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs behavior.
        /// </summary>
        /// <param name="behavior">The behavior who's parameters to process.</param>
        private void ProcessBehavior(InteractiveClickBehavior behavior)
        {

            // Each behavior kind gets a new executer per call, so no executer state carries
            // between runs; kinds not listed are ignored.
            if (behavior is PlayContentClickBehavior)
            {
                new PlayContentExecuter(NotifyItem)
                {
                    TextResolverLocal = TextResolver
                }
                    .Process(behavior);
            }
            else if (behavior is RestartClickBehavior)
            {
                RestartExecuter executer = new RestartExecuter(NotifyItem);
                executer.Process(behavior);
            }
            else if (behavior is ExecuteScriptBehavior)
            {
                // Without a script handler the script is logged and skipped rather than run.
                if (Handler == null)
                {
                    Logging.Logger.Info("BehaviorManager does not have an item to run the script.");
                    return;
                }

                new RenrorixScriptExecuter(NotifyItem)
                {
                    ScriptHandler = Handler,
                    TextResolverLocal = TextResolver
                }
                    .Process(behavior);
            }
            else if (behavior is PlayerCommandBehavior)
            {
                PlayerCommandExecuter executer = new PlayerCommandExecuter(Services);
                executer.Process(behavior);
            }

        }

        /// <summary>
        /// Untyped accessor; a value that is not an ITextResolver sets the resolver to null.
        /// </summary>
        public object TextResolverLocal
        {
            get { return TextResolver; }
            set { TextResolver = value as ZalvaTro.Download.ITextResolver; }
        }
        public ZalvaTro.Download.ITextResolver TextResolver { get; set; }

        /// <summary>
        /// Tests the condition for the behavior if it exists.
        /// </summary>
        /// <param name="condition">The condition to test.</param>
        /// <returns>Returns true if the behavior should be run.</returns>
        private bool IsValidCondition(BooleanValue condition)
        {
            // A behavior with no condition always counts as valid.
            bool valid = true;
            if (condition != null)
            {
                // The condition is evaluated against live data through TextResolver at the moment
                // the behavior fires.
                valid = ZalvaTro.Download.LiveDataEvaluator.BooleanResult(condition, TextResolver);
            }
            return valid;
        }


        /// <summary>
        /// This method is necessary when an external class is managing the class and is responsible for invoking the behaviors - like in the VideoPlayer.
        /// This method can be invoked to run all of the interative behaviors filtering validity against condition and external condition (if specified) 
        /// and executing the behaviors
        /// </summary>
        public void TriggerAllInteractivity()
        {
            // Unlike the gesture handlers, this runs every click behavior regardless of its
            // gesture type.
            if (HaveAndAllowClickBehaviors())
            {
                foreach (var behavior in _ClickBehaviors)
                {
                    if (IsValidCondition(behavior.Condition) && IsBehaviorExternallyValid(behavior))
                    {
                        ProcessBehavior(behavior);
                    }
                }
            }

        }

        /// <summary>
        /// Run flick gesture behaviors
        /// </summary>
        /// <param name="gesture"></param>
        /// <param name="handled">If true, the input has been handled and should not be propagated.</param>
        protected virtual void OnFlickGesture(Microsoft.Xna.Framework.Input.Touch.GestureSample gesture, ref bool handled)
        {
            if (HaveAndAllowClickBehaviors())
            {
                foreach (var behavior in _ClickBehaviors)
                {
                    // Every matching behavior runs, so one flick can fire several behaviors in
                    // array order.
                    if (behavior.Gesture == GestureType.Flick)  //Check if its a flick gesture
                    {
                        if (IsValidCondition(behavior.Condition)) //check the condition
                        {
                            if (GestureDirectionMatchesBehavior(gesture, behavior)) //check the flick direction
                            {
                                if (IsBehaviorExternallyValid(behavior))
                                {
                                    // Handled is set only when a behavior actually runs, so an
                                    // unmatched gesture still propagates.
                                    handled = true;
                                    ProcessBehavior(behavior);                                
                                }
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnHorizontalDragGesture(Microsoft.Xna.Framework.Input.Touch.GestureSample gesture, ref bool handled)
        {
            if (HaveAndAllowClickBehaviors())
            {
                foreach (var behavior in _ClickBehaviors)
                {
                    if (behavior.Gesture == GestureType.HorizontalDrag) //Check if its a horizontal drag gesture
                    {
                        if (IsValidCondition(behavior.Condition)) //check the condition
                        {
                            if (IsBehaviorExternallyValid(behavior))
                            {
                                handled = true;
                                ProcessBehavior(behavior);                            
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnVerticalDragGesture(Microsoft.Xna.Framework.Input.Touch.GestureSample gesture, ref bool handled)
        {
            if (HaveAndAllowClickBehaviors())
            {
                foreach (var behavior in _ClickBehaviors)
                {
                    if (behavior.Gesture == GestureType.VerticalDrag) //Check if its a vertical drag gesture
                    {
                        if (IsValidCondition(behavior.Condition)) //check the condition
                        {
                            if (IsBehaviorExternallyValid(behavior))
                            {
                                handled = true;
                                ProcessBehavior(behavior);                              
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Run touch gesture behaviors
        /// </summary>
        /// <param name="gesture"></param>
        /// <param name="handled">If true, the input has been handled and should not be propagated.</param>
        protected virtual void OnTouchGesture(Microsoft.Xna.Framework.Input.Touch.GestureSample gesture, ref bool handled)
        {

            if (HaveAndAllowClickBehaviors())
            {
                foreach (var behavior in _ClickBehaviors)
                {
                    if (behavior.Gesture == GestureType.Touch) //Check if its a touch gesture
                    {
                        if (IsValidCondition(behavior.Condition)) //check the condition
                        {
                            if (IsBehaviorExternallyValid(behavior))
                            {
                                handled = true;
                                ProcessBehavior(behavior);                              
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Run all other gesture behaviors
        /// </summary>
        /// <param name="gesture"></param>
        /// <param name="handled">If true, the input has been handled and should not be propagated.</param>
        protected virtual void OnOtherGesture(Microsoft.Xna.Framework.Input.Touch.GestureSample gesture, ref bool handled)
        {
            // Only a double tap, a drag or a hold reaches the behavior loop; every other gesture
            // returns at once.
            bool doogesture = false;

            GestureType ourGestureType = GestureType.Touch;
            switch (gesture.GestureType)
            {
                // A double tap fires behaviors configured as Touch.
                case Microsoft.Xna.Framework.Input.Touch.GestureType.DoubleTap:
                    ourGestureType = GestureType.Touch;
                    doogesture = true;                    
                    break;

                // Drags fire behaviors configured as GlobalDoubleTap, not the drag types.
                case Microsoft.Xna.Framework.Input.Touch.GestureType.HorizontalDrag:
                case Microsoft.Xna.Framework.Input.Touch.GestureType.VerticalDrag:
                    ourGestureType = GestureType.GlobalDoubleTap;
                    doogesture = true;
                    break;

                // A hold fires behaviors configured as GlobalHold.
                case Microsoft.Xna.Framework.Input.Touch.GestureType.Hold:
                    ourGestureType = GestureType.GlobalHold;
                    doogesture = true;
                    break;
            }

            if (!doogesture)
            {
                return;
            }
            if (HaveAndAllowClickBehaviors())
            {
                foreach (var behavior in _ClickBehaviors)
                {
                    if (behavior.Gesture == ourGestureType) //Check if the gesture matches
                    {
                        if (IsValidCondition(behavior.Condition)) //check the condition
                        {
                            if (IsBehaviorExternallyValid(behavior))
                            {
                                handled = true;
                                ProcessBehavior(behavior);                                
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose of and remove all event handler delegates.
        /// </summary>
        public void Dispose()
        {
            // Handlers must be removed while the component and behavior arrays are still set,
            // because RemoveAllDelegates checks both.
            RemoveAllDelegates();
            _ClickBehaviors = null;
            _PlayBehaviors = null;
            _TriggeredBehavior = null;

            _Component = null;

            NotifyItem = null;
            Services = null;
            Handler = null;
       

            ExternallyValidateClickBehavior = null;
        }

        #endregion

        #region Delegates Management

        /// <summary>
        /// Adds all event handler delegates
        /// </summary>
        private void AddDelegates()
        {
            AddPlayDelegates();
            AddClickDelegates();
            AddTriggeredBehaviors();
        }

        /// <summary>
        /// Removes all event handler delegates
        /// </summary>
        private void RemoveAllDelegates()
        {
            // Only the event groups this manager has behaviors for are cleared, and each is set to
            // null, which also drops handlers other subscribers attached.
            if (Component != null)
            {
                if (_PlayBehaviors != null && _PlayBehaviors.Any())
                {
                    Component.OnPlayBehavior = null;
                }

                if (_TriggeredBehavior != null && _TriggeredBehavior.Any())
                {
                    Component.OnTriggeredBehavior = null;
                }

                if (_ClickBehaviors != null && _ClickBehaviors.Any())
                {
                    Component.OnTouchGesture = null;
                    Component.OnFlickGesture = null;
                    Component.OnOtherGesture = null;
                    Component.OnHorizontalDragGesture = null;
                    Component.OnVerticalDragGesture = null;
                    // Cleared with the click events although AddClickDelegates never subscribes to
                    // it.
                    Component.OnDragCompleteGesture = null;
                }

            }
        }
        #endregion

        #region ClickBehavior Validation Methods

        /// <summary>
        /// returns true if there are click behaviors and they are allowed to be executed.
        /// </summary>
        /// <returns></returns>
        private bool HaveAndAllowClickBehaviors()
        {
            return !IgnoreBehaviors && _ClickBehaviors != null && _ClickBehaviors.Any();   
        }

        /// <summary>
        /// This method executes the ExternallyValidateClickBehavior delegate if one was added and we are validating externally
        /// </summary>
        /// <param name="behavior">The behavior to validate externally</param>
        /// <returns></returns>
        private bool IsBehaviorExternallyValid(InteractiveClickBehavior behavior)
        {
            bool valid = true;

            // With no validator set, every behavior passes.
            if (ExternallyValidateClickBehavior != null)
            {
                valid = ExternallyValidateClickBehavior(behavior);
            }

            return valid;
        }

        /// <summary>
        /// returns true if the gestureDirection on a behavior passes in the none value or
        /// if it passes in a direction that is the same as the gesture performed.  Otherwise
        /// returns false.
        /// </summary>
        /// <param name="gesture"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        private bool GestureDirectionMatchesBehavior(Microsoft.Xna.Framework.Input.Touch.GestureSample gesture, InteractiveClickBehavior behavior)
        {
            bool flag = false;
            // A zero delta never matches, even for a behavior with no direction.
            if (behavior != null && gesture.Delta != Microsoft.Xna.Framework.Vector2.Zero)
            {
                if (behavior.GestureDirection != GestureDirection.None)
                {
                    GestureDirection direction = GestureDirection.None;
                    // The larger axis wins; a tie counts as vertical, e.g. delta (3, -3) gives Up.
                    if (Math.Abs(gesture.Delta.X) > Math.Abs(gesture.Delta.Y))
                    {
                        // Negative X maps to Left and positive X to Right, e.g. delta (-10, 2)
                        // gives Left.
                        direction = gesture.Delta.X < 0 ? GestureDirection.Left : GestureDirection.Right;
                    }
                    else
                    {
                        direction = gesture.Delta.Y > 0 ? GestureDirection.Down : GestureDirection.Up;
                    }
                    if (direction == behavior.GestureDirection)
                    {
                        flag = true;
                    }
                }
                else
                {
                    flag = true;
                }
            }
            return flag;
        }

        #endregion
    }
}
