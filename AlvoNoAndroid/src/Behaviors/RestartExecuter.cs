/*
 * Turns a restart click behavior into a RestartRegionCommand naming the behavior's Region and
 * hands it to the notifier given at construction. Any other behavior type is ignored. If the
 * notifier is null, the command is built but discarded.
 */
using ContentManager.DataModel;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.Contracts;

namespace AlvoNo.Behaviors
{
    public class RestartExecuter
    {

         public IContentItemNotify _Notify;
        public RestartExecuter(IContentItemNotify notify)
        {
            this._Notify = notify;
        }


        public void Process(InteractiveClickBehavior behavior)
        {
            if (behavior is RestartClickBehavior)
            {
                var scriptStackCommand = this.ProcessBehavior(behavior as RestartClickBehavior);
                if (scriptStackCommand != null && this._Notify != null)
                {
                    this._Notify.NotifyCommand(scriptStackCommand);
                }
            }
        }

        private IScriptStackCommand ProcessBehavior(RestartClickBehavior behavior)
        {
            // RegionList holds exactly one entry, the behavior's Region value, even if that value
            // is null.
            var restartRegionCommand = new RestartRegionCommand();
            restartRegionCommand.RegionList = new string[] { behavior.Region };
            return restartRegionCommand;
           
        }

    }
}
