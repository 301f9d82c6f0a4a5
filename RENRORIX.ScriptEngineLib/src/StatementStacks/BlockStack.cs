/*
 * Ends a block once its container has no statement left: BlockStack calls PopSelf and reports
 * DisposeReady, so ActionStack.Step disposes it. ConstructorBlockStack marks the region's
 * constructor as running from creation. On completion it records itself as the constructor block
 * and reports Ready, or Waiting if commands await construction, so Step does not dispose it.
 */
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    public class BlockStack : ContainerStack<BlockInstruction>
    {
        public BlockStack(RegionStack regionStack, StatementStack parentStack, BlockInstruction instruct)
            : base(regionStack, parentStack, instruct)
        {
        }

        protected override StatementStack.StatementRunResults Completed()
        {
            PopSelf();
            return StatementStack.StatementRunResults.DisposeReady;
        }
    }

    public class ConstructorBlockStack : BlockStack
    {
        public ConstructorBlockStack(RegionStack regionStack, BlockInstruction instruct)
            : base(regionStack, null, instruct)
        {
            RgnStack.Constructor.RunningConstructor = true;
        }

        protected override StatementStack.StatementRunResults Completed()
        {
            base.Completed();

            RgnStack.Constructor.ConstructorBlock = this;
            RgnStack.Constructor.RunningConstructor = false;

            return RgnStack.CommandsWaitingForConstruction() ? StatementStack.StatementRunResults.Waiting : StatementStack.StatementRunResults.Ready;
        }
    }
}
