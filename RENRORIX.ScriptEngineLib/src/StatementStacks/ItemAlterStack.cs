/*
 * Runs one script statement that alters an existing content item. Step removes itself from the
 * statement stack, finds the named item among the region's created objects, applies the
 * instruction's attributes through the item's Alter call, and converts the item's answer into a
 * statement run result. A missing item or a thrown exception becomes a script error, while an item
 * that reports a major error becomes an item error.
 */
using System;

using RENRORIX.Contracts;

using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    internal class ItemAlterStack : StatementStackBase<ItemAlterInstruction>
    {
        #region Constructor

        /// <summary>
        ///     Constructor
        /// </summary>
        public ItemAlterStack(
            RegionStack regionStack, StatementStack parentStack, ItemAlterInstruction instruct)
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

            // Any exception from the lookup, from Alter or from passing arguments is caught below
            // and reported as a script error that carries the exception message.
            try
            {
                IContentItem item
                    = RgnStack._CreateObjects.LookupItem(this.Instruction.Name, true);
                if (item == null)
                {
                    return EncounteredScriptError(
                        string.Format(
                            "Failed to alter content item since \"{0}\" could not be located.",
                            this.Instruction.Name));
                }

                StatementRunResults results = ConvertContentItemReturnToScriptRunResults(
                    item.Alter(this.Instruction.Attributes));

                // On a major error the item error is returned at once, so the controlling action
                // stack passes no arguments to the item; any other converted result continues.
                if (results == StatementRunResults.MajorError)
                {
                    return EncounteredItemError(
                        string.Format(
                            "Failed to alter content item since \"{0}\" had a failure.", 
                            this.Instruction.Name));
                }

                this.ControllingActionStack.PassArgumentsToItem(item);
                return results;
            }
            catch (Exception ex)
            {
                return
                    EncounteredScriptError(
                        string.Format("Alter content item exception: {0}\n", ex.Message));
            }
        }

        #endregion
    }
}
