using RENRORIX.Behaviors;

namespace PushNotificationPluginAndroid.Behaviors
{
    /// <summary>
    /// Runs a push notification item's play, triggered and click behaviours through the engine's
    /// behaviour manager, fed by the plug-in's component.
    /// </summary>
    public class BehaviorManager : RENRORIX.Behaviors.BehaviorManager
    {
        private PNBaseComponent _PNComponent;

        /// <summary>
        /// The component whose play, trigger and touch events run the behaviours.
        /// </summary>
        public new PNBaseComponent Component
        {
            get { return _PNComponent; }
            set
            {
                if (_PNComponent != null)
                {
                    _PNComponent.OnPlayBehavior -= OnPlayBehaviors;
                    _PNComponent.OnTriggeredBehavior -= OnTriggeredBehavior;
                    _PNComponent.OnTouchGesture -= OnTouchGesture;
                }

                _PNComponent = value;

                if (_PNComponent != null)
                {
                    _PNComponent.OnPlayBehavior += OnPlayBehaviors;
                    _PNComponent.OnTriggeredBehavior += OnTriggeredBehavior;
                    _PNComponent.OnTouchGesture += OnTouchGesture;
                }
            }
        }
    }
}
