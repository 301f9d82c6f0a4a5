/*
 * Destroys a named region. The stack pops itself, finds the region among the current region's
 * created objects, and either destroys it at once or, when the instruction waits for the
 * transition, releases ownership and starts its transition out. Success returns DisposeReady; a
 * missing region or an exception becomes a script error.
 */
using System;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    class RegionDestroyStack : StatementStackBase<RegionDestroyInstruction>
    {
        public RegionDestroyStack(RegionStack regionStack, StatementStack parentStack, RegionDestroyInstruction instruct) :
            base(regionStack, parentStack, instruct)
        {
        }

        public override StatementRunResults Step()
        {
            PopSelf();

            StatementRunResults result;

            try
            {

                var other = RgnStack._CreateObjects.LookupRegion(Instruction.Name);

                if (other != null)
                {
                    if (Instruction.WaitDestroyForTransition)
                    {
                        // Ownership is released before the transition starts, and on this path the
                        // region is not destroyed directly.
                        ReleaseOwnershipRegion(other);
                        RgnStack.TransitionOutRegion(other);
                    }
                    else
                    {
                        DestroyRegion(other);
                    }
                    result = StatementRunResults.DisposeReady;
                }
                else
                    result = EncounteredScriptError(string.Format("Failed to destroy region since \"{0}\" could not be located.", Instruction.Name));

            }
            catch (Exception ex)
            {
                result = EncounteredScriptError(string.Format("Destroy region exception: {0}\n", ex.Message));
            }

            return result;
        }

    }
}
