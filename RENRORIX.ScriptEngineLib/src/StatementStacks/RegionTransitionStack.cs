/*
 * Runs a region transition statement once: it detaches itself, finds the named region, asks that
 * region's parent panel to transition with the instruction's attributes, and optionally pauses the
 * region. Any content item the region has waiting to transition out is then transitioned too, with
 * its enter direction inverted. Lookup failures, panel failures and exceptions are logged and
 * turned into run results rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    internal class RegionTransitionStack : StatementStackBase<RegionTransitionInstruction>
    {
        public RegionTransitionStack(RegionStack regionStack, StatementStack parentStack, RegionTransitionInstruction instruct)
            : base(regionStack, parentStack, instruct)
        {
        }

        public override StatementRunResults Step()
        {
            // Popping first makes this a one-shot statement, and it clears the attached flag, so
            // the error helpers below return DisposeReady rather than Ready.
            PopSelf();
            StatementRunResults retval;
            try
            {
                // In preview the transition is not performed; the statement is simply discarded.
                if (ControllingActionStack.Function == ActionStack.StackCollectionFunction.Preview)
                {
                    return StatementRunResults.DisposeReady;
                }
                
                var destRegion = RgnStack._CreateObjects.LookupRegion(Instruction.Name);

                if (destRegion != null && destRegion.ParentPanel != null)
                {
                    retval = ConvertContentItemReturnToScriptRunResults(destRegion.ParentPanel.Transition(Instruction.Attributes));
                    if(null != Instruction && Instruction.PauseRegion)
                    {
                        destRegion.Pause();
                    }

                    // A Failure status from the panel arrives here as MajorError;
                    // EncounteredItemError also reports a major error on the region stack.
                    if (retval == StatementRunResults.MajorError)
                    {
                        retval = EncounteredItemError(string.Format("Failed to transition region since \"{0}\" had a failure.", Instruction.Name));
                    }

                    // Runs even when the panel transition failed.
                    TransitionWaitingItem();
                }
                else
                {
                    retval = EncounteredScriptError(string.Format("Failed to transition region since \"{0}\" could not be located.", Instruction.Name));
                }
            }
            catch (Exception ex)
            {
                retval = EncounteredScriptError(string.Format("Transition region exception: {0}\n", ex.Message));
            }

            return retval;
        }

        private void TransitionWaitingItem()
        {
            try
            {
                var contentItem = RgnStack.GetWaitingTransitionOutItem();
                if (null != contentItem)
                {
                    // Attributes go into a fresh dictionary, so the flag added below does not
                    // touch the instruction's own attribute set.
                    var intruct = new ConcurrentDictionary<string, IScriptAttribute>();
                    foreach (var kvp in Instruction.Attributes)
                    {
                        // do not copy the name and friendly name because we will be using them for a content item
                        if (!(string.Equals("NAME", kvp.Key, StringComparison.OrdinalIgnoreCase)
                            || string.Equals("FRIENDLYNAME", kvp.Key, StringComparison.OrdinalIgnoreCase)))
                        {
                            intruct.TryAdd(kvp.Key, kvp.Value);
                        }
                    }

                    // we need to reverse the transition states
                    var sa = new ScriptAttribute();
                    // Stored as "True", written with the invariant culture.
                    sa.SetAttribute("INVERTTRANSITIONENTERDIRECTION", true.ToString(CultureInfo.InvariantCulture));
                    intruct.TryAdd("INVERTTRANSITIONENTERDIRECTION", sa);

                    contentItem.Transition(intruct);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
