/*
 * Runs the script text of an execute-script behavior through Signage.ScriptExecutor, using the
 * given script handler and text resolver. Process accepts only ExecuteScriptBehavior and forwards
 * any command returned by ProcessBehavior to the notifier when both are non-null.
 */
using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.ScriptEngineLib;

namespace RENRORIX.Behaviors
{
    class RenrorixScriptExecuter
    {
        public RENRORIX.Contracts.IContentItemNotify _Notify;

        public RenrorixScriptExecuter(RENRORIX.Contracts.IContentItemNotify notify)
        {
            _Notify = notify;
        }

        public ZalvaTro.Contracts.Players.IScriptHandler ScriptHandler { get; set; }
        public ZalvaTro.Download.ITextResolver TextResolverLocal { get; set; }

        /// <summary>
        /// Runs behavior.
        /// </summary>
        /// <param name="behavior">The behavior who's parameters to process.</param>
        public void Process(InteractiveClickBehavior behavior)
        {
            if (behavior is ExecuteScriptBehavior)
            {
                RENRORIX.Contracts.IScriptEngineCommand command = ProcessBehavior((ExecuteScriptBehavior)behavior);
                if (command != null && _Notify != null)
                {
                    _Notify.NotifyCommand(command);
                }
            }
        }

        /// <summary>
        /// Executes the script of the given behavior.
        /// </summary>
        /// <param name="behavior"></param>
        private RENRORIX.Contracts.IScriptEngineCommand ProcessBehavior(ExecuteScriptBehavior behavior)
        {
            // A null behavior, a missing ScriptHandler or an empty script returns early, so a
            // ScriptExecutor is never built without both a handler and script text.
            if (behavior == null || ScriptHandler == null || string.IsNullOrEmpty(behavior.Script))
            {
                return null;
            }

            // The script runs here, inside ProcessBehavior; TextResolverLocal is passed as it is
            // and may be null.
            new Signage.ScriptExecutor(behavior.Script, ScriptHandler).Execute(TextResolverLocal);

            return null;
        }




    }
}
