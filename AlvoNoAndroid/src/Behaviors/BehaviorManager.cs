/*
 * Binds behaviour lists read from XML to one screen component and runs them when the component
 * reports gestures, play events or named triggers. Each Set method parses its XML into an array
 * and, when a component is present, subscribes the matching handler. Setting Component detaches
 * handlers from the old component and attaches them to the new one. Gesture handlers filter click
 * behaviours by gesture kind, condition and an optional external check, then hand each match to
 * ProcessBehavior, which picks an executer by the behaviour's runtime type. Script behaviours go
 * through RenrorixScriptExecuter, which runs the script with the stored handler and text resolver.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework.Input.Touch;
using CommonShared;
using CommonShared.Exceptions;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Contracts;
using GestureType = ContentManager.DataModel.GestureType;

namespace AlvoNo.Behaviors
{
    /// <summary>
    /// Handlers read the current arrays when an event fires, so replacing an array with one of the
    /// same gesture kinds takes effect without resubscribing.
    /// </summary>
    public class BehaviorManager : IBehaviorManager, IDisposable
    {
        /// <summary>
        /// Returning false skips that behaviour in the gesture handlers and in
        /// TriggerAllInteractivity; play and triggered behaviours never consult it.
        /// </summary>
        public delegate bool ExternalBehaviorValidationDelegate(InteractiveClickBehavior behavior);
        /// <summary>
        /// Backing field for Component; only the setter and Dispose write it, and Dispose clears it
        /// after detaching handlers.
        /// </summary>
        protected RENRORIX.ScreenComponent _Component;
        /// <summary>
        /// Click behaviours drive every gesture handler; when this is null or empty no gesture
        /// handlers are added and the handlers run nothing.
        /// </summary>
        protected InteractiveClickBehavior[] _ClickBehaviors;
        /// <summary>
        /// Play behaviours run in array order each time the component raises OnPlayBehavior.
        /// </summary>
        protected InteractiveClickBehavior[] _PlayBehaviors;
        /// <summary>
        /// Each entry pairs an event with a behaviour; OnTriggeredBehavior scans the whole array
        /// for every trigger.
        /// </summary>
        protected TriggeredBehavior[] _TriggeredBehavior;
        protected RENRORIX.ScreenComponent.TouchGestureDelegate TouchGestureHandler;
        protected RENRORIX.ScreenComponent.FlickGestureDelegate FlickGestureHandler;
        protected RENRORIX.ScreenComponent.OtherGestureDelegate OtherGestureHandler;
        protected RENRORIX.ScreenComponent.HorizontalDragGestureDelegate HorizontalDragGestureHandler;
        protected RENRORIX.ScreenComponent.VerticalDragGestureDelegate VerticalDragGestureHandler;
        /// <summary>
        /// Read on every gesture through HaveAndAllowClickBehaviors, so toggling it takes effect at
        /// once without resubscribing.
        /// </summary>
        public bool IgnoreBehaviors;

        /// <summary>
        /// Object-typed view of Component for callers that do not use the ScreenComponent type;
        /// reading it returns the same field.
        /// </summary>
        public object ComponentForScreen
        {
            get
            {
                return _Component;
            }
            set
            {
                // A value that is not a ScreenComponent becomes null, which detaches all handlers
                // from the current component.
                Component = value as RENRORIX.ScreenComponent;
            }
        }
        /// <summary>
        /// Assigning the same component again is not skipped, so its handlers are cleared and
        /// re-added, which also drops subscribers added by other code.
        /// </summary>
        public RENRORIX.ScreenComponent Component
        {
            get { return _Component; }
            set
            {
                // Handlers are removed from the old component before the field changes, because
                // RemoveAllDelegates works on the current Component.
                RemoveAllDelegates();
                _Component = value;
                // Triggered behaviours are re-attached here as well, so a component set after
                // SetTriggeredBehaviors gets the trigger handler.
                AddDelegates();
            }
        }

        /// <summary>
        /// Passed to the play, restart and script executers when each behaviour runs; the script
        /// executer sends nothing when it is null.
        /// </summary>
        public RENRORIX.Contracts.IContentItemNotify NotifyItem { get; set; }
        /// <summary>
        /// Only PlayerCommandExecuter receives this provider.
        /// </summary>
        public IServiceProvider Services { get; set; }
        /// <summary>
        /// Object-typed view of TextResolver; an assigned value that is not an ITextResolver leaves
        /// TextResolver null.
        /// </summary>
        public object TextResolverLocal
        {
            get { return TextResolver; }
            set
            {
                TextResolver = value as ZalvaTro.Download.ITextResolver;
            }
        }
        /// <summary>
        /// Used to evaluate behaviour conditions and handed to the play-content and script
        /// executers; it is read at run time, so a later assignment affects the next behaviour
        /// processed.
        /// </summary>
        public ZalvaTro.Download.ITextResolver TextResolver { get; set; }

        /// <summary>
        /// Without a handler, script behaviours are skipped in ProcessBehavior rather than failing.
        /// </summary>
        public IScriptHandler Handler
        {
            get;
            set;
        }
        /// <summary>
        /// Empty or unparsable XML leaves _PlayBehaviors null; a handler subscribed earlier stays
        /// attached but then finds nothing to run.
        /// </summary>
        public void SetPlayBehaviors(string xmlData)
        {
            // Setting behaviours attaches handlers only if a component is already present;
            // otherwise setting Component later attaches them.
            _PlayBehaviors = ParseBehaviors(xmlData, "PlayBehaviors");
            AddPlayDelegates();
        }

        /// <summary>
        /// Parsed with a separate helper type because each triggered entry carries an event as well
        /// as a behaviour.
        /// </summary>
        public void SetTriggeredBehaviors(string xmlData)
        {
            _TriggeredBehavior = ParseTriggeredBehaviors(xmlData, "TriggeredBehavior");
            AddTriggeredBehaviors();
        }
        /// <summary>
        /// Nothing is subscribed when there is no component or the array is empty; setting
        /// Component later calls this again through AddDelegates.
        /// </summary>
        private void AddTriggeredBehaviors()
        {
            if (Component != null && _TriggeredBehavior != null && _TriggeredBehavior.Any())
            {
                // Removing before adding keeps the handler subscribed exactly once when the setter
                // is called repeatedly.
                Component.OnTriggeredBehavior -= OnTriggeredBehavior;
                Component.OnTriggeredBehavior += OnTriggeredBehavior;
            }
        }

        private void AddPlayDelegates()
        {
            if (Component != null && _PlayBehaviors != null && _PlayBehaviors.Any())
            {
                Component.OnPlayBehavior -= OnPlayBehaviors;
                Component.OnPlayBehavior += OnPlayBehaviors;
            }
        }

        /// <summary>
        /// Lets other code parse click XML without a manager; it returns null for empty input or a
        /// parse failure.
        /// </summary>
        public static InteractiveClickBehavior[] ParseClickBehaviors(string xmlData)
        {
            return ParseBehaviors(xmlData, "ClickBehaviors");
        }

        public void SetClickBehaviors(string xmlData)
        {
            SetClickBehaviors(ParseClickBehaviors(xmlData));
        }

        /// <summary>
        /// Passing null or an empty array adds nothing and removes nothing, so gesture handlers
        /// attached for an earlier array stay subscribed but run nothing.
        /// </summary>
        public void SetClickBehaviors(InteractiveClickBehavior[] behaviors)
        {
            _ClickBehaviors = behaviors;
            AddClickDelegates();
        }

        /// <summary>
        /// Runs one behaviour directly, without checking its condition, IgnoreBehaviors or the
        /// external validator.
        /// </summary>
        public void RunBehavior(InteractiveClickBehavior behavior)
        {
            ProcessBehavior(behavior);
        }

        private void AddClickDelegates()
        {
            if (Component != null && _ClickBehaviors != null && _ClickBehaviors.Any())
            {
                // A handler is attached only for gesture kinds that at least one behaviour uses.
                bool hasTouch = _ClickBehaviors.Any(interactiveClickBehavior => interactiveClickBehavior.Gesture == GestureType.Touch);
                bool hasFlick = _ClickBehaviors.Any(interactiveClickBehavior => interactiveClickBehavior.Gesture == GestureType.Flick);
                bool hasHorizontalDrag = _ClickBehaviors.Any(interactiveClickBehavior => interactiveClickBehavior.Gesture == GestureType.HorizontalDrag);
                bool hasVerticalDrag = _ClickBehaviors.Any(interactiveClickBehavior => interactiveClickBehavior.Gesture == GestureType.VerticalDrag);
                // DoubleTap and LongPress share one check because both are served by the single
                // other-gesture handler.
                bool hasOtherGesture = _ClickBehaviors.Any(interactiveClickBehavior => interactiveClickBehavior.Gesture == GestureType.DoubleTap || interactiveClickBehavior.Gesture == GestureType.LongPress);

                if (hasTouch)
                {
                    Component.OnTouchGesture -= OnTouchGesture;
                    Component.OnTouchGesture += OnTouchGesture;
                }
                if (hasFlick)
                {
                    Component.OnFlickGesture -= OnFlickGesture;
                    Component.OnFlickGesture += OnFlickGesture;
                }
                if (hasHorizontalDrag)
                {
                    Component.OnHorizontalDragGesture -= OnHorizontalDragGesture;
                    Component.OnHorizontalDragGesture += OnHorizontalDragGesture;
                }
                if (hasVerticalDrag)
                {
                    Component.OnVerticalDragGesture -= OnVerticalDragGesture;
                    Component.OnVerticalDragGesture += OnVerticalDragGesture;
                }
                // The other-gesture handler is also needed for Touch because a native DoubleTap is
                // mapped to Touch there.
                if (hasOtherGesture || hasTouch)
                {
                    //There is only one Other gesture handler. So whenever any of the interactivity
                    //needs it - add it. It internally checks which behaviors to run.
                    Component.OnOtherGesture -= OnOtherGesture;
                    Component.OnOtherGesture += OnOtherGesture;
                }
            }
        }

        private static InteractiveClickBehavior[] ParseBehaviors(string xmlData, string attributename)
        {
            // Empty input and any parse error both yield null, which every caller treats as having
            // no behaviours.
            InteractiveClickBehavior[] result = null;
            try
            {
                if (!String.IsNullOrEmpty(xmlData))
                {
                    // The attribute name and logger are passed to the parser; any exception thrown
                    // here, including one from reading InnerContent, is caught below.
                    var helper = CommonShared.ZalvatroXmlAttributeParsingHelper<ContentManager.DataModel.BehaviorSerializingHelper>.DeserializeXmlToClass(attributename, xmlData, Logging.Logger);
                    result = helper.InnerContent.ToArray();
                }
            }
            catch (Exception ex)
            {
                // The log names the attribute, but callers cannot tell a parse failure from empty
                // input since both return null.
                result = null;
                Logging.Logger.Error("Exception parsing " + attributename + ".", ex);
            }
            return result;
        }
        /// <summary>
        /// Same contract as ParseBehaviors for triggered entries: empty input or any exception
        /// gives null.
        /// </summary>
        private static TriggeredBehavior[] ParseTriggeredBehaviors(string xmlData, string attributename)
        {
            TriggeredBehavior[] result = null;
            try
            {
                if (!String.IsNullOrEmpty(xmlData))
                {
                    var helper = CommonShared.ZalvatroXmlAttributeParsingHelper<ContentManager.DataModel.TriggeredBehaviorSerializingHelper>.DeserializeXmlToClass(attributename, xmlData, Logging.Logger);
                    result = helper.InnerContent.ToArray();
                }
            }
            catch (Exception ex)
            {
                result = null;
                Logging.Logger.Error("Exception parsing " + attributename + ".", ex);
            }
            return result;
        }

        #region Delegates for running behaviors
        #region Play Delegate
        /// <summary>
        /// Runs on the component's OnPlayBehavior event; neither IgnoreBehaviors nor the external
        /// validator applies here.
        /// </summary>
        protected virtual void OnPlayBehaviors()
        {
            if (_PlayBehaviors != null)
            {
                foreach (InteractiveClickBehavior behavior in _PlayBehaviors)
                {
                    try
                    {
                        // Each behaviour is tried separately so one failing behaviour does not
                        // stop the rest.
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
        /// Every behaviour whose event name matches is considered, in array order, so two entries
        /// for one event both run.
        /// </summary>
        protected virtual void OnTriggeredBehavior(string triggerEventName, string invokecondition)
        {
            if (_TriggeredBehavior == null) { return; }
            foreach (TriggeredBehavior behavior in _TriggeredBehavior)
            {
                // Event names must match exactly, including case.
                if (behavior.Event.Name != triggerEventName) { continue; }
                try
                {
                    bool processbehavior = false;
                    // For example, a stop event whose condition is not Always runs only when
                    // invokecondition equals that enum name, so a null invokecondition never
                    // matches it.
                    if (behavior.Event is StopTriggerEvent)
                    {
                        // Invoke conditions are compared as enum names, so the caller's string
                        // must spell the name exactly; Always matches any caller value.
                        string stoptrigevtinvokecondition = ((StopTriggerEvent)behavior.Event).InvokeCondition.ToString();
                        if (stoptrigevtinvokecondition == StopTriggerInvokeCondition.Always.ToString() || stoptrigevtinvokecondition == invokecondition)
                        {
                            processbehavior = true;
                        }
                    }
                    else if (behavior.Event is RouteTriggerEvent)
                    {
                        processbehavior = true;
                    }

                    // Other event kinds never run, and the behaviour's own condition is checked
                    // last.
                    if (processbehavior && IsValidCondition(behavior.Behavior.Condition))
                    {
                        ProcessBehavior(behavior.Behavior);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error($"Exception processing behavior. triggerEventName: '{triggerEventName}', invokecondition: '{invokecondition}'", ex);
                }
            }
        }
        /// <summary>
        /// A new executer is made for each behaviour, so nothing carries over from one behaviour to
        /// the next.
        /// </summary>
        private void ProcessBehavior(InteractiveClickBehavior behavior)
        {
            // Behaviour kinds not listed here are ignored without a log entry.
            if (behavior is PlayContentClickBehavior)
            {
                // Play content receives the current text resolver; the restart executer gets only
                // NotifyItem.
                PlayContentExecuter executer = new PlayContentExecuter(NotifyItem)
                {
                    TextResolverLocal = this.TextResolver
                };
                executer.Process(behavior);
            }
            else if (behavior is RestartClickBehavior)
            {
                RestartExecuter executer = new RestartExecuter(NotifyItem);
                executer.Process(behavior);
            }
            else if (behavior is ExecuteScriptBehavior)
            {
                // Script behaviours need a handler; without one they are logged at Info and
                // skipped.
                if (Handler == null)
                {
                    Logging.Logger.Info("BehaviorManager does not have an item to run the script.");
                    // Returning here skips only this behaviour; the calling loop continues with
                    // the next one.
                    return;
                }
                RenrorixScriptExecuter executer = new RenrorixScriptExecuter(NotifyItem)
                {
                    ScriptHandler = this.Handler,
                    TextResolverLocal = this.TextResolver
                };
                executer.Process(behavior);
            }
            else if (behavior is PlayerCommandBehavior)
            {
                // Player commands are given Services rather than NotifyItem.
                PlayerCommandExecuter executer = new PlayerCommandExecuter(Services);
                executer.Process(behavior);
            }
        }

        #endregion

        /// <summary>
        /// Conditions are evaluated on each call against the current TextResolver, so the same
        /// behaviour can run on one gesture and not on the next.
        /// </summary>
        private bool IsValidCondition(BooleanValue condition)
        {
            // A null condition counts as true, so behaviours without a condition always run.
            bool result = true;
            if (condition != null)
            {
                result = ZalvaTro.Download.LiveDataEvaluator.BooleanResult(condition, TextResolver);
            }
            return result;
        }

        public void TriggerAllInteractivity()
        {
            // Runs every click behaviour whatever its gesture, still honouring conditions,
            // IgnoreBehaviors and the external check.
            if (HaveAndAllowClickBehaviors())
            {
                foreach (InteractiveClickBehavior behavior in _ClickBehaviors)
                {
                    if (IsValidCondition(behavior.Condition) && IsBehaviorExternallyValid(behavior))
                        ProcessBehavior(behavior);
                }
            }
        }
        #region Screen Component Gesture Delegates
        /// <summary>
        /// Of the gesture handlers only this one checks GestureDirection, so flick behaviours can
        /// be limited to one direction.
        /// </summary>
        protected virtual void OnFlickGesture(GestureSample gesture, ref Boolean handled)
        {
            if (HaveAndAllowClickBehaviors())
            {
                foreach (InteractiveClickBehavior behavior in _ClickBehaviors)
                {
                    // Every matching behaviour runs, not just the first; handled is set as soon as
                    // any one runs.
                    if (behavior.Gesture == GestureType.Flick && IsValidCondition(behavior.Condition)
                            && GestureDirectionMatchesBehavior(gesture, behavior)
                            && IsBehaviorExternallyValid(behavior))
                    {
                        // handled is only ever set to true here, so a value already true from the
                        // caller stays true.
                        handled = true;
                        ProcessBehavior(behavior);
                    }
                }
            }
        }

        /// <summary>
        /// Drag behaviours run for any drag, with no direction or zero-delta check.
        /// </summary>
        protected virtual void OnHorizontalDragGesture(GestureSample gesture, ref Boolean handled)
        {
            if (HaveAndAllowClickBehaviors())
            {
                foreach (InteractiveClickBehavior behavior in _ClickBehaviors)
                {
                    if (behavior.Gesture == GestureType.HorizontalDrag && IsValidCondition(behavior.Condition)
                        && IsBehaviorExternallyValid(behavior))
                    {
                        handled = true;
                        ProcessBehavior(behavior);
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as the horizontal drag handler, applied to VerticalDrag behaviours.
        /// </summary>
        protected virtual void OnVerticalDragGesture(GestureSample gesture, ref Boolean handled)
        {
            if (HaveAndAllowClickBehaviors())
            {
                foreach (InteractiveClickBehavior behavior in _ClickBehaviors)
                {
                    if (behavior.Gesture == GestureType.VerticalDrag && IsValidCondition(behavior.Condition)
                        && IsBehaviorExternallyValid(behavior))
                    {
                        handled = true;
                        ProcessBehavior(behavior);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed only when a Touch behaviour exists; the same Touch behaviours also run on
        /// native double taps through OnOtherGesture.
        /// </summary>
        protected virtual void OnTouchGesture(GestureSample gesture, ref Boolean handled)
        {
            if (HaveAndAllowClickBehaviors())
            {
                foreach (InteractiveClickBehavior behavior in _ClickBehaviors)
                {
                    if (behavior.Gesture == GestureType.Touch && IsValidCondition(behavior.Condition)
                        && IsBehaviorExternallyValid(behavior))
                    {
                        handled = true;
                        ProcessBehavior(behavior);
                    }
                }
            }
        }

        /// <summary>
        /// Example: a native Hold sample runs every LongPress behaviour whose condition and
        /// external check pass, while a native Tap reaching here runs nothing.
        /// </summary>
        protected virtual void OnOtherGesture(GestureSample gesture, ref Boolean handled)
        {
            bool ValidNativeGesture = false;
            // Start value only; it is used just when a case below sets ValidNativeGesture.
            GestureType convertedType = GestureType.Touch;
            // Native DoubleTap is processed as a Touch behaviour, native drags as DoubleTap and
            // native Hold as LongPress behaviours; every other native gesture is ignored.
            switch (gesture.GestureType)
            {
                case Microsoft.Xna.Framework.Input.Touch.GestureType.DoubleTap:
                    convertedType = GestureType.Touch;
                    ValidNativeGesture = true;
                    break;
                case Microsoft.Xna.Framework.Input.Touch.GestureType.HorizontalDrag:
                case Microsoft.Xna.Framework.Input.Touch.GestureType.VerticalDrag:
                    convertedType = GestureType.DoubleTap;
                    ValidNativeGesture = true;
                    break;
                case Microsoft.Xna.Framework.Input.Touch.GestureType.Hold:
                    convertedType = GestureType.LongPress;
                    ValidNativeGesture = true;
                    break;
                default:
                    break;
            }

            // The native gesture is checked first, so unsupported gestures return without scanning
            // behaviours.
            if (ValidNativeGesture && HaveAndAllowClickBehaviors())
            {
                foreach (InteractiveClickBehavior behavior in _ClickBehaviors)
                {
                    if (behavior.Gesture == convertedType && 
                        IsValidCondition(behavior.Condition) && IsBehaviorExternallyValid(behavior))
                    {
                        handled = true;
                        ProcessBehavior(behavior);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// After Dispose the manager holds no component or behaviours and handlers are gone, so
        /// later gestures do nothing until it is set up again.
        /// </summary>
        public void Dispose()
        {
            // Must come first, because it decides what to clear from Component and the arrays that
            // are nulled below.
            RemoveAllDelegates();
            _ClickBehaviors = null;
            _PlayBehaviors = null;
            _TriggeredBehavior = null;
            _Component = null;
            NotifyItem = null;
            Services = null;
            Handler = null;
            // Clearing the validator means a reused manager runs click behaviours unchecked until
            // a new one is assigned.
            ExternallyValidateClickBehavior = null;
        }

        /// <summary>
        /// Called by the Component setter; each step does nothing when its array is empty or there
        /// is no component.
        /// </summary>
        private void AddDelegates()
        {
            AddPlayDelegates();
            AddTriggeredBehaviors();
            AddClickDelegates();
        }
        private void RemoveAllDelegates()
        {
            // Handlers are cleared by assigning null, which also drops any other subscribers on
            // the component's delegates, and only for behaviour kinds that are currently set.
            if (Component != null && _PlayBehaviors != null && _PlayBehaviors.Any())
            {
                Component.OnPlayBehavior = null;
            }
            if (Component != null && _TriggeredBehavior != null && _TriggeredBehavior.Any())
            {
                Component.OnTriggeredBehavior = null;
            }
            if (Component != null && _ClickBehaviors != null && _ClickBehaviors.Any())
            {
                Component.OnTouchGesture = null;
                Component.OnFlickGesture = null;
                Component.OnOtherGesture = null;
                Component.OnHorizontalDragGesture = null;
                Component.OnVerticalDragGesture = null;
                Component.OnDragCompleteGesture = null;
            }
        }

        private bool HaveAndAllowClickBehaviors()
        {
            // IgnoreBehaviors suppresses all click and gesture behaviours but not play or
            // triggered ones.
            return !IgnoreBehaviors && _ClickBehaviors != null && _ClickBehaviors.Any();
        }
        /// <summary>
        /// Allow an external source to override click behavior processing
        /// </summary>
        public ExternalBehaviorValidationDelegate ExternallyValidateClickBehavior;

        /// <summary>
        /// With no validator assigned, every behaviour passes.
        /// </summary>
        private bool IsBehaviorExternallyValid(InteractiveClickBehavior behavior)
        {
            bool externalBehaviorIsValid = true;
            if (ExternallyValidateClickBehavior != null)
            {
                externalBehaviorIsValid = ExternallyValidateClickBehavior(behavior);
            }
            return externalBehaviorIsValid;
        }
        /// <summary>
        /// Used only by OnFlickGesture; a behaviour with no direction matches any non-zero delta.
        /// </summary>
        private bool GestureDirectionMatchesBehavior(GestureSample gesture, InteractiveClickBehavior behavior)
        {
            bool result = false;
            // A zero delta never matches, even when the behaviour has no direction.
            if (behavior != null && gesture.Delta != Vector2.Zero)
            {
                if (behavior.GestureDirection != GestureDirection.None)
                {
                    GestureDirection resultingGestureDirection = GestureDirection.None;
                    // The larger axis decides; a tie goes to the vertical axis, e.g. delta (3, -3)
                    // gives Up because positive Y is Down.
                    if (Math.Abs(gesture.Delta.X) > Math.Abs(gesture.Delta.Y))
                    {
                        // Example: delta (-10, 4) has the larger X magnitude and negative X, so it
                        // counts as Left.
                        resultingGestureDirection = (gesture.Delta.X < 0) ? GestureDirection.Left : GestureDirection.Right;
                    }
                    else
                    {
                        resultingGestureDirection = (gesture.Delta.Y > 0) ? GestureDirection.Down : GestureDirection.Up;
                    }
                    if (resultingGestureDirection == behavior.GestureDirection)
                    {
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            return result;

        }
        #endregion
    }

    /// <summary>
    /// Runs the script of an ExecuteScriptBehavior through Signage.ScriptExecutor, using the
    /// handler and text resolver set on the instance.
    /// </summary>
    class RenrorixScriptExecuter
    {
        /// <summary>
        /// Set once by the constructor; Process uses it only when a command is returned.
        /// </summary>
        public RENRORIX.Contracts.IContentItemNotify _Notify;

        public IScriptHandler ScriptHandler { get; set; }
        public ZalvaTro.Download.ITextResolver TextResolverLocal { get; set; }
        public RenrorixScriptExecuter(RENRORIX.Contracts.IContentItemNotify notify)
        {
            _Notify = notify;
        }
        /// <summary>
        /// Behaviours of any other type are ignored without a log entry.
        /// </summary>
        public void Process(InteractiveClickBehavior behavior)
        {
            if (behavior is ExecuteScriptBehavior)
            {
                RENRORIX.Contracts.IScriptEngineCommand scriptEngineCommand = ProcessBehavior((ExecuteScriptBehavior)behavior);
                // No command is sent unless both a command and a notify target exist.
                if (scriptEngineCommand != null && _Notify != null)
                {
                    _Notify.NotifyCommand(scriptEngineCommand);
                }
            }
        }
        private RENRORIX.Contracts.IScriptEngineCommand ProcessBehavior(ExecuteScriptBehavior behavior)
        {
            // Returns null in every case, so Process never sends a command; the script itself runs
            // inside ScriptExecutor.
            if ((behavior == null) || (ScriptHandler == null) || (string.IsNullOrEmpty(behavior.Script)))
            {
                return null;
            }
            // A new executor is built per run from the script text and handler, and the resolver,
            // which may be null, is supplied when it executes.
            Signage.ScriptExecutor executer = new Signage.ScriptExecutor(behavior.Script, ScriptHandler);
            executer.Execute(TextResolverLocal);
            return null;
        }
    }
}
