/*
 * Completes in a single step: it calls PopSelf and returns DisploseAndWait, which ActionStack.Step
 * turns into disposing this stack and reporting ScriptWaiting.
 */
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    internal class DelayStack : StatementStackBase<DelayInstruction>
    {
        public DelayStack(RegionStack regionStack, StatementStack parentStack, DelayInstruction instruct)
            : base(regionStack, parentStack, instruct)
        {
        }

        public override StatementRunResults Step()
        {
            PopSelf();
            return StatementRunResults.DisploseAndWait;
        }
    }
}
