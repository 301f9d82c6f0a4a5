using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    #region Script Call

    // It will run a block of statements, then when it is done, continue on with what it was doing.
    internal class ScriptCallStack : StatementStackBase<CallInstruction>
    {
        public ScriptCallStack(RegionStack regionStack, StatementStack parentStack, CallInstruction instruct) : base(regionStack, parentStack, instruct)
        {
        }

        /// <summary>
        /// Pops before queuing the block, so the called block runs under ParentStack and this
        /// statement is not resumed afterwards.
        /// </summary>
        public override StatementRunResults Step()
        {
            PopSelf();
            var b = RgnStack._Region.FindBlock(Instruction.BlockName);
            if(null != b)
            {
                // An unknown block name is only logged; the script carries on with the next
                // statement.
                ControllingActionStack.Add(ParentStack, b);
            }
            else
            {
                RgnStack.Log.ErrorFormat("Call statement failed to find script block\"{0}\"", Instruction.BlockName );
            }

            return StatementRunResults.DisposeReady;
        }
    }
    #endregion
}
