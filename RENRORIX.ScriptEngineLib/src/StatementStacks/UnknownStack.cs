using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    /// <summary>
    /// This handles the case where we have no idea with what is going on.  This should only happen if we are missing a stack,
    ///  or the factory was broken.  
    /// </summary>
    public class UnknownStack : StatementStackBase<ScriptInstruction>
    {
        public UnknownStack(RegionStack regionStack, StatementStack parentStack, ScriptInstruction instruct)
            : base(regionStack, parentStack, instruct)
        {
        }

        /// <summary>
        /// Removes itself straight away so an unrecognised instruction is skipped instead of
        /// blocking the script.
        /// </summary>
        public override StatementRunResults Step()
        {
            PopSelf();
            return StatementRunResults.DisposeReady;
        }
    }
}
