/*
 * Creates a named child region. After popping itself, the stack rejects a name already in use,
 * asks the script engine for a new region instance, installs any instruction variables, registers
 * the region stack and applies the instruction's attributes to its panel. Each failure, an
 * exception included, becomes an error result with a message.
 */
using System;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    class RegionCreateStack : StatementStackBase<RegionCreateInstruction>
    {
        public RegionCreateStack(RegionStack regionStack, StatementStack parentStack, RegionCreateInstruction instruct) :
            base(regionStack, parentStack, instruct)
        {

        }

        public override StatementRunResults Step()
        {

            PopSelf();

            StatementRunResults result;

            try
            {

                // The name check runs before the empty-name message, so an empty name is reported
                // only when the lookup finds a region for it.
                if (RgnStack._CreateObjects.LookupRegion(Instruction.Name) != null)
                {
                    if (string.IsNullOrEmpty(Instruction.Name))
                        result = EncounteredScriptError("Failed to create region item without a name.");
                    else
                        result = EncounteredScriptError(string.Format("Failed to create region \"{0}\", is already in use in this region.", Instruction.Name));
                    return result;
				}

                RegionStack newRegion = RgnStack._ScriptEngine.CreateRegionInstance(Instruction.Name, RgnStack);

                if (newRegion == null)
                    result = EncounteredScriptError(string.Format("Failed to create region since \"{0}\" had an initialize failure.", Instruction.Name));
				else
				{

                    if (Instruction.Variables != null)
                    {
                        // The panel gets a clone of the instruction's variables whose Parent is
                        // the panel's former variables, so the instruction's own object is not
                        // installed.
                        var temp = Instruction.Variables.Clone();
                        temp.Parent = newRegion.ParentPanel.Variables;
                        newRegion.ParentPanel.Variables = temp;
                    }

					AddRegionStack(newRegion);

	                result = ConvertContentItemReturnToScriptRunResults(newRegion.ParentPanel.Alter(Instruction.Attributes));

					// Only Ready and DisposeReady count as success. Any other result from Alter is
					// reported as an item error, and the region stays added.
					switch (result)
					{
                        case StatementRunResults.DisposeReady:
					    case StatementRunResults.Ready:
				            break;
					    default:
				            result = EncounteredItemError(string.Format("Failed to create region since \"{0}\" panel had an initialize failure.", Instruction.Name));
				            break;
					}

				}

        	} 
            catch (Exception ex)
            {
                result = EncounteredScriptError(string.Format("Create region exception: {0}\n", ex.Message));
            }

			return result;

        }

    }
}
