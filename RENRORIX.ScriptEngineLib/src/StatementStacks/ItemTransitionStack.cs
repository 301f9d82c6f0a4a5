/*
 * Runs a script statement that plays a transition on a named content item. It then gives the same
 * transition, with its direction inverted, to any item the region holds as waiting to transition
 * out. The waiting item's attributes are copied from the instruction without its name attributes,
 * and an inversion flag is added. In preview mode the statement does nothing and reports
 * DisposeReady.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

using RENRORIX.Contracts;

using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    internal class ItemTransitionStack : StatementStackBase<ItemTransitionInstruction>
    {
        #region Constructor

        /// <summary>
        ///     Constructor
        /// </summary>
        public ItemTransitionStack(
            RegionStack regionStack, StatementStack parentStack, ItemTransitionInstruction instruct)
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
                // Disable performance of transition (command only) in Preview mode
                if (ControllingActionStack.Function == ActionStack.StackCollectionFunction.Preview)
                {
                    // This returns before the lookup, so in preview mode a missing item name
                    // raises no error either.
                    return StatementRunResults.DisposeReady;
                }

                IContentItem item
                    = RgnStack._CreateObjects.LookupItem(this.Instruction.Name, true);
                if (item == null)
                {
                    return EncounteredScriptError(
                        string.Format(
                            "Failed to transition content item since \"{0}\" could not be located.",
                            this.Instruction.Name));
                }

                StatementRunResults results = ConvertContentItemReturnToScriptRunResults(
                    item.Transition(this.Instruction.Attributes));
                // Unlike the alter statement, a major error does not return early: the waiting
                // item is still transitioned before the item error is returned.
                if (results == StatementRunResults.MajorError)
                {
                    results = EncounteredItemError(
                        string.Format(
                            "Failed to transition content item since \"{0}\" had a failure.",
                            this.Instruction.Name));
                }

                // Now to transition in the item that we're waiting on.
                this.TransitionWaitingItem();
                return results;
            }
            catch (Exception ex)
            {
                return
                    EncounteredScriptError(
                        string.Format("Transition content item exception: {0}\n", ex.Message));
            }
        }

        private void TransitionWaitingItem()
        {
            // Find out if we have a waiting item that needs transitioning as well.
            try
            {
                // Nothing happens when the region has no waiting item, and the waiting item's own
                // Transition result is ignored.
                IContentItem item = RgnStack.GetWaitingTransitionOutItem();
                if (item != null)
                {
                    ConcurrentDictionary<string, IScriptAttribute> attributes = new ConcurrentDictionary<string, IScriptAttribute>();

                    // Set the transition attributes.
                    foreach (KeyValuePair<string, IScriptAttribute> kvPair in this.Instruction.Attributes)
                    {
                        // NAME and FRIENDLYNAME are matched ignoring case, so every casing of them
                        // is dropped; other keys are copied with their original casing and the
                        // same attribute objects.
                        if (!string.Equals("NAME", kvPair.Key, StringComparison.InvariantCultureIgnoreCase) &&
                            !string.Equals("FRIENDLYNAME", kvPair.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            attributes.TryAdd(kvPair.Key, kvPair.Value);
                        }
                    }

                    // Override the transition arguments to be opposite of what we used.
                    ScriptAttribute attr = new ScriptAttribute();
                    attr.SetAttribute("INVERTTRANSITIONENTERDIRECTION", true.ToString(CultureInfo.InvariantCulture));
                    // TryAdd does not overwrite, so if the instruction already carried a key
                    // spelled exactly INVERTTRANSITIONENTERDIRECTION, its copied value stays and
                    // this "True" is dropped; a differently cased key is kept alongside it, since
                    // the dictionary compares keys exactly.
                    attributes.TryAdd("INVERTTRANSITIONENTERDIRECTION", attr);
                    // Exceptions from building the attributes or from this call are swallowed by
                    // the catch below and never change the result that Step returns.
                    item.Transition(attributes);
                }
            }
            catch (Exception)
            {
                // Ignore.
            }
        }

        #endregion
    }
}
