#region Using Statements

using System;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using Microsoft.Xna.Framework.Input.Touch;
using RENRORIX.Contracts;
using ZalvaTro.Download;

#endregion

namespace PushNotificationPluginAndroid.Behaviors 
{
    /// <summary>
    /// Manages behaviors for a list of components/control
    /// </summary>
    public class BehaviorManager : IBehaviorManager, IDisposable 
    {
        #region Protected Members

        /// <summary>
        /// Click behaviors for the component
        /// </summary>
        protected InteractiveClickBehavior[] _ClickBehaviors;
        /// <summary>
        /// Behaviors run each time the component raises OnPlayBehavior.
        /// </summary>
        protected InteractiveClickBehavior[] _PlayBehaviors;

        /// <summary>
        /// Behaviors run when the component raises OnTriggeredBehavior with a matching event name.
        /// </summary>
        protected TriggeredBehavior[] _TriggeredBehavior;

        /// <summary>
        /// Backing filed for the touch gesture handler.
        /// </summary>
        protected PNBaseComponent.TouchGestureDelegate TouchGestureHandler;

        /// <summary>
        /// Field backing the Component property. Write through Component so that delegates move
        /// with it.
        /// </summary>
        protected PNBaseComponent _Component;

        /// <summary>
        /// When true, click and gesture behaviors are skipped. Play and triggered behaviors still
        /// run.
        /// </summary>
        public bool IgnoreBehaviors = false;
        
        #endregion

        #region Public Properties
        /// <summary>
        /// Component is that is cabable play content
        /// </summary>
        public object ComponentForScreen
        {
            get { return _Component; }
            // A value that is not a PNBaseComponent sets the component to null,
            // which detaches the old one.
            set { Component = value as PNBaseComponent; }
        }

        public PNBaseComponent Component
        {
            get { return _Component; }
            set
            {
                // Detach handlers from the old component before swapping, so it stops firing into
                // this manager.
                RemoveAllDelegates();

                _Component = value;

                // Play and click delegates are re-attached here, but triggered behaviors are not.
                // SetTriggeredBehaviors must be called after the component is set.
                AddDelegates();
            }
        }

        /// <summary>
        /// This is the renrorix content item parent who has a scriptengine associated it.
        /// </summary>
        public RENRORIX.Contracts.IContentItemNotify NotifyItem { get; set; }

        /// <summary>
        /// Services for behavior evauations which need game services or download service
        /// </summary>
        public IServiceProvider Services { get; set; }

        /// <summary>
        /// Script player service.
        /// </summary>
        public IScriptHandler Handler { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Set the play behaviors with interactive content
        /// </summary>
        /// <param name="xmlData">xml serialized data for InteractiveBehavior</param>
        public void SetPlayBehaviors(string xmlData)
        {
            // On a parse failure or empty XML this is null, and no play delegate is added.
            _PlayBehaviors = ParseBehaviors(xmlData, "PlayBehaviors");

            AddPlayDelegates();
        }

        /// <summary>
        /// Set the triggered behaviors with interactive content
        /// </summary>
        /// <param name="xmlData">xml serialized data for TriggeredBehavior</param>
        public void SetTriggeredBehaviors(string xmlData)
        {
            _TriggeredBehavior = ParseTriggeredBehaviors(xmlData, "TriggeredBehavior");

            AddTriggeredBehaviors();
        }

        /// <summary>
        /// Add triggered behaviors delegate (OnTriggeredBehavior) to Component
        /// </summary>
        private void AddTriggeredBehaviors()
        {
            // Remove-then-add prevents a second subscription when this is called more than once.
            if (Component != null && _TriggeredBehavior != null && _TriggeredBehavior.Any())
            {
                Component.OnTriggeredBehavior -= OnTriggeredBehavior;
                Component.OnTriggeredBehavior += OnTriggeredBehavior;
            }
        }

        /// <summary>
        /// Add behaviors delegate (OnPlayBehaviors) to Component
        /// </summary>
        private void AddPlayDelegates()
        {
            // Remove-then-add keeps a single subscription across repeated calls.
            if (Component != null && _PlayBehaviors != null && _PlayBehaviors.Any())
            {
                Component.OnPlayBehavior -= OnPlayBehaviors;
                Component.OnPlayBehavior += OnPlayBehaviors;
            }
        }

        /// <summary>
        /// Parse the click behaviors from xml
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        public static InteractiveClickBehavior[] ParseClickBehaviors(string xmlData)
        {
            // Returns null for null or empty XML, or when parsing fails.
            return ParseBehaviors(xmlData, "ClickBehaviors");
        }

        /// <summary>
        /// Set the click behavior from xml
        /// </summary>
        /// <param name="xmlData"></param>
        public void SetClickBehaviors(string xmlData)
        {
            SetClickBehaviors(ParseClickBehaviors(xmlData));
        }

        /// <summary>
        /// Set the click behaviors
        /// </summary>
        /// <param name="behaviors"></param>
        public void SetClickBehaviors(InteractiveClickBehavior[] behaviors)
        {
            _ClickBehaviors = behaviors;

            AddClickDelegates();
        }

        /// <summary>
        /// Run a behavior manually
        /// </summary>
        /// <param name="behavior"></param>
        public void RunBehavior(InteractiveClickBehavior behavior)
        {
            // Runs without checking the behavior's condition or IgnoreBehaviors.
            ProcessBehavior(behavior);            
        }

        /// <summary>
        /// Add touch gesture delegates (OnTouchGesture) to Component
        /// </summary>
        private void AddClickDelegates()
        {
            if (Component != null && _ClickBehaviors != null && _ClickBehaviors.Any())
            {
                // OnTouchGesture is hooked only when at least one Tap behavior exists. Other
                // gestures are handled only through OnOtherGesture.
                bool HasTap =
                    _ClickBehaviors.Any(interactiveClickBehavior =>
                                            interactiveClickBehavior.Gesture == ContentManager.DataModel.GestureType.Tap);
                if (HasTap)
                {
                    Component.OnTouchGesture -= OnTouchGesture;
                    Component.OnTouchGesture += OnTouchGesture;
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Parse behroviors from xml data using the attribute name
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        private static InteractiveClickBehavior[] ParseBehaviors(string xmlData, string attributename)
        {
            // Null, not an empty array, means there is nothing to run. Callers check for null
            // before using it.
            InteractiveClickBehavior[] items = null;

            try
            {
                if (!string.IsNullOrEmpty(xmlData))
                {
                    items =
                        CommonShared.ZalvatroXmlAttributeParsingHelper<BehaviorSerializingHelper>.DeserializeXmlToClass
                            (attributename, xmlData, Logging.Logger)
                        .InnerContent.ToArray();
                }
            }
            catch (Exception ex)
            {
                // A parse error is logged and yields null rather than propagating, so bad XML
                // disables these behaviors.
                items = null;
                Logging.Logger.Error($"Exception parsing {attributename}.", ex);
            }

            return items;
        }

        /// <summary>
        /// Parse triggered behaviors from xml data using the attribute name
        /// </summary>
        /// <param name="xmlData"></param>
        /// <param name="attributename"></param>
        /// <returns></returns>
        private static TriggeredBehavior[] ParseTriggeredBehaviors(string xmlData, string attributename)
        {
            TriggeredBehavior[] items = null;

            try
            {
                if (!string.IsNullOrEmpty(xmlData))
                {
                    items =
                        CommonShared.ZalvatroXmlAttributeParsingHelper<TriggeredBehaviorSerializingHelper>
                            .DeserializeXmlToClass(attributename, xmlData, Logging.Logger)
                        .InnerContent.ToArray();
                }
            }
            catch (Exception ex)
            {
                items = null;
                Logging.Logger.Error($"Exception parsing {attributename}.", ex);
            }

            return items;
        }

        /// <summary>
        /// Perform the play behaviors
        /// </summary>
        protected virtual void OnPlayBehaviors()
        {
            if(_PlayBehaviors != null)
            {
                // Each behavior gets its own try block, so one failure does not stop the rest.
                foreach (InteractiveClickBehavior behavior in _PlayBehaviors)
                {
                    try
                    {
                        if (IsValidCondition(behavior.Condition))
                        {
                            ProcessBehavior(behavior);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Exception processing behavior",ex);   
                    }
                }
            }
        }

        /// <summary>
        /// Perform the triggered behaviors
        /// </summary>
        protected virtual void OnTriggeredBehavior(string triggerEventName, string invokecondition)
        {
            if (_TriggeredBehavior != null)
            {
                foreach (TriggeredBehavior triggerBehavior in _TriggeredBehavior)
                {
                    if (triggerBehavior.Event.Name == triggerEventName)
                    {
                        try
                        {
                            // Only stop trigger events are acted on. Other event types with a
                            // matching name are ignored.
                            if (triggerBehavior.Event is StopTriggerEvent)
                            {
                                string behaviorInvokeCond = (triggerBehavior.Event as StopTriggerEvent).InvokeCondition.ToString();
                                // "anyRegionStops" matches every stop. Otherwise the invoke
                                // condition text must equal the one raised.
                                if (behaviorInvokeCond == StopTriggerInvokeCondition.anyRegionStops.ToString() ||
                                    behaviorInvokeCond == invokecondition)
                                {
                                    if (IsValidCondition(triggerBehavior.Behavior.Condition))
                                    {
                                        ProcessBehavior(triggerBehavior.Behavior);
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
        /// Process the behavior
        /// </summary>
        /// <param name="behavior"></param>
        private void ProcessBehavior(InteractiveClickBehavior behavior)
        {
            // Checks run in order and the first matching type wins. Behaviors of any other type do
            // nothing.
            if (behavior is PlayContentClickBehavior)
            {
                PlayContentExecuter exec = new PlayContentExecuter(NotifyItem);
                exec.TextResolverLocal = TextResolver;
                exec.Process(behavior);
                return;
            }   
            if (behavior is RestartClickBehavior)
            {
                RestartExecuter exec = new RestartExecuter(NotifyItem);
                exec.Process(behavior);
                return;
            }
            if (behavior is ExecuteScriptBehavior)
            {
                // Script behaviors need a script handler. Without one, the behavior is logged and
                // skipped.
                if(Handler != null)
                {
                    RenrorixScriptExecuter exec = new RenrorixScriptExecuter(NotifyItem);
                    exec.ScriptHandler = Handler;
                    exec.TextResolverLocal = TextResolver;
                    exec.Process(behavior);
                }
                else
                {
                    Logging.Logger.Info("BehaviorManager does not have an item to run the script.");
                }
                return;
            }
            if (behavior is PlayerCommandBehavior)
            {
                PlayerCommandExecuter exec = new PlayerCommandExecuter(Services);
                exec.Process(behavior);
                return;
            }
        }

        /// <summary>
        /// the behavior manager and its children need to access properties of
        /// the Player class through this property
        /// </summary>
        public object TextResolverLocal
        {
            get
            {
                return TextResolver;
            }
            set
            {
                TextResolver = value as ITextResolver;
            }
        }

        public ITextResolver TextResolver { get; set; }

        /// <summary>
        /// Determines if a condition is valid
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        private bool IsValidCondition(BooleanValue condition)
        {
            // A missing condition counts as true, so the behavior always runs.
            bool result = true;

            if (condition != null)
            {
                result = LiveDataEvaluator.BooleanResult(condition, TextResolver);
            }

            return result;
        }

        /// <summary>
        /// Trigger all the click behaviors whose condition is valid.
        /// </summary>
        public void TriggerAllInteractivity()
        {
            if (HaveAndAllowClickBehaviors())
            {
                foreach (InteractiveClickBehavior behavior in _ClickBehaviors)
                {
                    if (IsValidCondition(behavior.Condition))
                    {
                        ProcessBehavior(behavior);
                    }
                }
            }
        }
        protected virtual void OnTouchGesture(GestureSample gesture, ref bool handled)
        {

            // Every valid Tap behavior runs. The list does not stop at the first match.
            if (HaveAndAllowClickBehaviors())
            {
                foreach (InteractiveClickBehavior behavior in _ClickBehaviors)
                {
                    if (behavior.Gesture != ContentManager.DataModel.GestureType.Tap)
                        continue;
                    if (IsValidCondition(behavior.Condition))
                    {
                        // handled is set only when at least one behavior actually ran.
                        handled = true;
                        ProcessBehavior(behavior);
                    }
                }
            }
        }

        /// <summary>
        /// Maps XNA gestures to board gestures: a double tap counts as Tap, and horizontal or
        /// vertical drags count as Pinch. Any other gesture is ignored.
        /// </summary>
        protected virtual void OnOtherGesture(GestureSample gesture, ref bool handled)
        {
            bool valid = false;
            ContentManager.DataModel.GestureType boardType = ContentManager.DataModel.GestureType.Tap;
            switch(gesture.GestureType)
            {
                case Microsoft.Xna.Framework.Input.Touch.GestureType.DoubleTap:
                {
                    boardType = ContentManager.DataModel.GestureType.Tap;
                    valid = true;
                }
                    break;
                case Microsoft.Xna.Framework.Input.Touch.GestureType.HorizontalDrag:
                case Microsoft.Xna.Framework.Input.Touch.GestureType.VerticalDrag:
                {
                    boardType = ContentManager.DataModel.GestureType.Pinch;
                    valid = true;
                }
                    break;
                default:
                    break;
            }
            if(valid && HaveAndAllowClickBehaviors())
            {
                foreach (InteractiveClickBehavior behavior in _ClickBehaviors)
                {
                    if (behavior.Gesture != boardType)
                        continue;
                    if (IsValidCondition(behavior.Condition))
                    {
                        handled = true;
                        ProcessBehavior(behavior);
                    }
                }
            }

        }

        
        #endregion

        #region IDisposable
        /// <summary>
        /// Dispose of managed resources
        /// </summary>
        public void Dispose()
        {
            // Detaches the component before clearing the lists, because RemoveAllDelegates checks
            // those lists.
            RemoveAllDelegates();

            _ClickBehaviors = null;
            _PlayBehaviors = null;

            _Component = null;
            Handler = null;
        }

        #endregion

        /// <summary>
        /// Add delegates for the controls.
        /// </summary>
        private void AddDelegates()
        {
            AddPlayDelegates();
            AddClickDelegates();
        }
        #region private helper methods

        /// <summary>
        /// Remove delegates, particularly for GUI controls.
        /// </summary>
        private void RemoveAllDelegates()
        {
            // Assigning null clears every subscriber of OnPlayBehavior, not just this manager's.
            if (Component != null && _PlayBehaviors != null && _PlayBehaviors.Any())
            {
                Component.OnPlayBehavior = null;
            }

            // Clears every subscriber of OnTouchGesture, and only while click behaviors are set.
            if (Component != null && _ClickBehaviors != null && _ClickBehaviors.Any())
            {
                Component.OnTouchGesture = null;
            }
        }

        /// <summary>
        /// True only when behaviors are not ignored and at least one click behavior exists.
        /// </summary>
        private bool HaveAndAllowClickBehaviors()
        {
            return !IgnoreBehaviors && _ClickBehaviors != null && _ClickBehaviors.Any();
        }
        #endregion private helper methods

   }
}
