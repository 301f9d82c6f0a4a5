/*
 * Jumps to a named script block of the region in one step, replacing everything on the controlling
 * action stack with that block as a new root with no parent; if no block has that name, it logs an
 * error and the collection stays empty.
 */
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    public class GotoStack : StatementStackBase<GotoInstruction>
    {
        public GotoStack(RegionStack regionStack, StatementStack parentStack, GotoInstruction instruct)
            : base(regionStack, parentStack, instruct)
        {
        }

        public override StatementRunResults Step()
        {
            // Reset(this) removes this stack without disposing it; returning DisposeReady lets
            // ActionStack.Step dispose it.
            ControllingActionStack.Reset(this);
            BlockInstruction target = RgnStack._Region.FindBlock(Instruction.BlockName);
            if (target != null)
                ControllingActionStack.Add(null, target);
            else
                RgnStack.Log.ErrorFormat("Goto statement failed to find script block\"{0}\"", Instruction.BlockName);

            return StatementRunResults.DisposeReady;
        }
    }
}
