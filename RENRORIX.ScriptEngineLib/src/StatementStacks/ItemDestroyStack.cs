/*
 * Runs a script statement that removes a named content item from the region. Depending on the
 * instruction, the item is either destroyed at once, or released from this stack's ownership and
 * handed to the region to be transitioned out. Both paths report DisposeReady, and a missing item
 * or a thrown exception becomes a script error.
 */
using System;

using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    internal class ItemDestroyStack : StatementStackBase<ItemDestroyInstruction>
    {
        #region Constructor

        /// <summary>
        ///     Constructor
        /// </summary>
        public ItemDestroyStack(
            RegionStack regionStack, StatementStack parentStack, ItemDestroyInstruction instruct)
            : base(regionStack, parentStack, instruct)
        {
        }

        #endregion

        #region Step

        /// <summary>
        ///     Step to the next instruction in the stack.
        /// </summary>
        /// <returns>Results of performing the current action.</returns>
        public override StatementRunResults Step()
        {
            // Done with last instruction.
            PopSelf();

            try
            {
                IContentItem item = RgnStack._CreateObjects.LookupItem(
                    this.Instruction.Name, true);

                if (item == null)
                {
                    return EncounteredScriptError(
                        string.Format(
                            "Failed to destroy content item since \"{0}\" could not be located.",
                            this.Instruction.Name));
                }

                StatementRunResults results;
                // Ownership is released first, and the item is passed to the region instead of
                // being destroyed here, so it stays alive for a later transition out.
                if (this.Instruction.WaitDestroyForTransition)
                {
                    this.ReleaseOwnershipContentItem(item);
                    results = StatementRunResults.DisposeReady;

                    // Hand the item over to be transitioned out.
                    RgnStack.TransitionOutItem(item);
                }
                else
                {
                    this.DestroyContentItem(item);
                    results = StatementRunResults.DisposeReady;
                }

                // Both branches give DisposeReady, so a caller cannot tell an immediate destroy
                // from a deferred one by the result.
                return results;
            }
            catch (Exception ex)
            {
                return
                    EncounteredScriptError(
                        string.Format("Destroy content item exception: {0}\n", ex.Message));
            }
        }

        #endregion
    }
}
