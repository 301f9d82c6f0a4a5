using ZalvaTro.Contracts.Players;
using ContentManager.DataModel;
using Signage;

namespace PushNotificationPluginAndroid.Behaviors
{
    /// <summary>
    /// Runs the script of an execute script behavior through the script handler
    /// </summary>
    internal class RenrorixScriptExecuter
    {
        /// <summary>
        /// This is where we take the RENRORIX.Contracts.IScriptEngineCommand returned from the script engine
        /// and pass it back.
        /// </summary>
        public RENRORIX.Contracts.IContentItemNotify _Notify;

        /// <summary>
        /// the behavior manager and its children need to access properties of
        /// the Player class through this property
        /// </summary>
        public IScriptHandler ScriptHandler { get; set; }

        /// <summary>
        /// the behavior manager and its children need to access literals in
        /// the Player class through this property
        /// </summary>
        public ZalvaTro.Download.ITextResolver TextResolverLocal { get; set; }

        /// <summary>
        /// Main constructor requires this.
        /// </summary>
        /// <param name="notify"></param>
        public RenrorixScriptExecuter(RENRORIX.Contracts.IContentItemNotify notify)
        {
            // notify may be null. In that case the result is dropped.
            _Notify = notify;
        }

        /// <summary>
        /// Process it.
        /// </summary>
        /// <param name="behavior"></param>
        public void Process(InteractiveClickBehavior behavior)
        {
            if (behavior is ExecuteScriptBehavior)
            {
                RENRORIX.Contracts.IScriptEngineCommand c = ProcessBehavior(behavior as ExecuteScriptBehavior);
                // The command is forwarded only when it is not null and a notify target exists.
                if (c != null && _Notify != null)
                {
                    _Notify.NotifyCommand(c);
                }
            }
        }

        /// <summary>
        /// Runs the behavior's script with the script handler.
        /// </summary>
        /// <param name="behavior"></param>
        private RENRORIX.Contracts.IScriptEngineCommand ProcessBehavior(ExecuteScriptBehavior behavior)
        {
            // Returns early when there is no behavior, no handler or an empty script.
            if (behavior == null || ScriptHandler == null 
                || string.IsNullOrEmpty(behavior.Script))
            {
                return null;
            }


            // The script runs here, with text resolved through TextResolverLocal. This method
            // always returns null, so Process never notifies.
            ScriptExecutor executor = new ScriptExecutor(behavior.Script, ScriptHandler);
            executor.Execute(TextResolverLocal);
            return null;
        }
    }
}
