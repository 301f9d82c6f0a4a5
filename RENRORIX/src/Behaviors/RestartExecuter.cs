/*
 * Turns a restart click behavior into a restart-region command for that behavior's region and
 * passes it to the notifier given at construction.
 */
namespace RENRORIX.Behaviors
{
    using ContentManager.DataModel;
    using RENRORIX.Contracts;
    using RENRORIX.ScriptEngineLib.Commands;

    public class RestartExecuter
    {
        #region Fields

        public IContentItemNotify _Notify;

        #endregion
        #region Constructors

        public RestartExecuter(IContentItemNotify notify)
        {
            _Notify = notify;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Behaviors of any other type are ignored silently, and with no notifier the command is
        /// dropped.
        /// </summary>
        public void Process(InteractiveClickBehavior behavior)
        {
            if (behavior is RestartClickBehavior) {
                IScriptStackCommand outCommand = ProcessBehavior((RestartClickBehavior)behavior);
                if (outCommand != null && _Notify != null) {
                    _Notify.NotifyCommand(outCommand);
                }
            }
        }

        #endregion
        #region Support Methods

        private IScriptStackCommand ProcessBehavior(RestartClickBehavior behavior)
        {
            RestartRegionCommand cmd = new RestartRegionCommand();
            // The list always holds one region, taken as is from the behavior, even when it is
            // null or empty.
            cmd.RegionList = new[] { behavior.Region };

            return cmd;
        }

        #endregion
    }
}
