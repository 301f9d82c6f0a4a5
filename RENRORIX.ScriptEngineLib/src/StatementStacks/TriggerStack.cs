/*
 * Fires a single named script event from the current region and then removes itself, returning
 * DisploseAndWait on success.
 */
using System.Collections.Concurrent;
using RENRORIX.Contracts;
using RENRORIX.Contracts.BaseClasses;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    internal class TriggerStack : StatementStackBase<TriggerInstruction>
    {
        public TriggerStack(RegionStack regionStack, StatementStack parentStack, TriggerInstruction instruct)
            : base(regionStack, parentStack, instruct)
        {
        }

        public override StatementRunResults Step()
        {
            PopSelf();
            var res = StatementRunResults.DisploseAndWait;

            if(!string.IsNullOrEmpty(Instruction.EventName))
            {
                // Scope mapping: empty gives Action, exactly "SCRIPT" (case-sensitive) gives
                // Script, and any other text gives Basic.
                var sType = ScopeType.Action;
                if (!string.IsNullOrEmpty(Instruction.Scope))
                {
                    if ("SCRIPT" == Instruction.Scope)
                    {
                        sType = ScopeType.Script;
                    }
                    else
                    {
                        sType = ScopeType.Basic;
                    }
                }
                // The event goes out in a bag of one to RgnStack.TriggerEvents.
                ConcurrentBag<IScriptEventData> seds = new ConcurrentBag<IScriptEventData>();
                seds.Add(
                    new ScriptEventDataImpl(ScopeType.Basic) { Name = Instruction.EventName, Scope = sType });

                RgnStack.TriggerEvents(seds);
            }
            else
            {
                // Because PopSelf already ran, this logs and returns DisposeReady.
                res = EncounteredScriptError("No name was provided for the TriggerEvent.");
            }

            return res;
        }
    }
}
