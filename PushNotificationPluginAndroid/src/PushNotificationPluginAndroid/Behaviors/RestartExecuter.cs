using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Commands;

namespace PushNotificationPluginAndroid.Behaviors
{
    /// <summary>
    /// Turns a restart click into a region restart command and hands it to the content item
    /// notifier.
    /// </summary>
    public class RestartExecuter
    {
        #region Public Members
        public IContentItemNotify _Notify;
        #endregion
        #region Public Methods
        public RestartExecuter(IContentItemNotify notify)
        {
            _Notify = notify;
        }


        /// <summary>
        /// Behaviors other than RestartClickBehavior are ignored; with no notifier, the built
        /// command is discarded.
        /// </summary>
        public void Process(InteractiveClickBehavior behavior)
        {
            if (behavior is RestartClickBehavior)
            {
                IScriptStackCommand command = ProcessBehavior((RestartClickBehavior)behavior);

                if (command != null && _Notify != null)
                    _Notify.NotifyCommand(command);
            }
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Always yields a command, so the null check in Process only guards the notifier.
        /// </summary>
        private IScriptStackCommand ProcessBehavior(RestartClickBehavior behavior)
        {
            RestartRegionCommand command = new RestartRegionCommand();

            // The list holds exactly one entry, the clicked behavior's region, even when that
            // region is null.
            command.RegionList = new string[1] { behavior.Region };

            return command;
        }
        #endregion
    }
}
