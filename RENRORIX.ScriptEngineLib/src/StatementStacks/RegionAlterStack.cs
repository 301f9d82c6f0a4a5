/*
 * Alters another region by name. The stack pops itself, looks the region up among the current
 * region's created objects and applies the instruction's attributes to that region's panel. A
 * missing region or panel, a MajorError from the alteration, or any exception becomes an error
 * result with a message naming the region or the exception; otherwise the converted result is
 * returned.
 */
using System;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    class RegionAlterStack : StatementStackBase<RegionAlterInstruction>
    {
        public RegionAlterStack(RegionStack regionStack, StatementStack parentStack, RegionAlterInstruction instruct) :
            base(regionStack, parentStack, instruct)
        {
        }

        public override StatementRunResults Step()
        {
            // Popping first means the instruction runs once and leaves the stack in every outcome,
            // errors included.
            PopSelf();

            StatementRunResults result;

            try
            {

                var other = RgnStack._CreateObjects.LookupRegion(Instruction.Name);

                if (other != null && other.ParentPanel != null)
                {

                    result = ConvertContentItemReturnToScriptRunResults(other.ParentPanel.Alter(Instruction.Attributes));
                    if (result == StatementRunResults.MajorError)
                        result = EncounteredItemError(string.Format("Failed to alter region since \"{0}\" had a failure.", Instruction.Name));

                }
                else
                    result = EncounteredScriptError(string.Format("Failed to alter region since \"{0}\" could not be located.", Instruction.Name));

            }
            catch (Exception ex)
            {
                result = EncounteredScriptError(string.Format("Alter Region exception: {0}\n", ex.Message));
            }

            return result;
        }

    }
}
