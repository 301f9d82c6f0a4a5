/*
 * Runs a script statement that creates a new content item in the current region. Step checks the
 * type and name, picks a parent panel, asks the script engine for an instance built with the
 * statement's variables, and initializes it with the instruction's attributes. On success it
 * registers the item and passes it the controlling action stack's arguments, and in preview mode
 * it first tells the item to ignore interactivity. Unless the parent stack reports a transition
 * next, Step then has the region play the objects queued so far; an item that fails initialization
 * or throws is disposed.
 */
using System;
using System.Collections.Concurrent;

using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    internal class ItemCreateStack : StatementStackBase<ItemCreateInstruction>
    {
        #region Constructor

        /// <summary>
        ///     Constructor
        /// </summary>
        public ItemCreateStack(
            RegionStack regionStack, StatementStack parentStack, ItemCreateInstruction instruct)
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
            // Declared outside the try so that the catch block can dispose an item created before
            // an exception was thrown.
            IContentItem item = null;

            try
            {
                if (string.IsNullOrEmpty(this.Instruction.ItemType))
                {
                    return EncounteredScriptError(
                        "Failed to create content item without a type.");
                }

                // A name already found among the region's created objects makes creation fail
                // rather than replace the existing item.
                if (RgnStack._CreateObjects.LookupItem(this.Instruction.Name, false) != null)
                {
                    // An empty name that the lookup still matches is reported as a missing name
                    // instead of as a duplicate.
                    if (string.IsNullOrEmpty(this.Instruction.Name))
                    {
                        return EncounteredScriptError(
                            "Failed to create content item without a name.");
                    }

                    return EncounteredScriptError(
                        string.Format(
                            "Failed to create content item,the name, \"{0}\", is already in use in this region.",
                            Instruction.Name));
                }

                // Check for parent.
                IContentItem parent = RgnStack.ParentPanel;
                // A named parent that cannot be found as a panel is ignored without error, and the
                // item falls back to the region's parent panel.
                if (!string.IsNullOrEmpty(this.Instruction.ParentName))
                {
                    IContentItem tmpPanel = RgnStack._CreateObjects.LookupPanel(this.Instruction.ParentName);
                    if (tmpPanel != null)
                    {
                        parent = tmpPanel;
                    }
                }

                // Create referenced item instance.
                IVariableContainer varContainer = this.GetVariables();               
                item = RgnStack._ScriptEngine.CreateContentItemInstance(
                    this.Instruction.ItemType, this.RgnStack, parent, varContainer);
                if (item == null)
                {
                    return EncounteredScriptError(
                        string.Format(
                            "Failed to create content item {0} with a type of \"{1}\".",
                            this.Instruction.Name,
                            this.Instruction.ItemType));
                }

                // Initialize the item with passed attributes.
                StatementRunResults results = ConvertContentItemReturnToScriptRunResults(
                       item.Initialize(this.Instruction.Attributes));
                // Only Ready and DisposeReady count as a successful initialize; any other
                // converted result is replaced by an item error, and the half-made item is
                // disposed.
                if ((results != StatementRunResults.Ready)
                    && (results != StatementRunResults.DisposeReady))
                {
                    results = EncounteredItemError(
                        string.Format(
                            "Failed to create content item since \"{0}\" had an initialize failure.",
                            Instruction.Name));
                    item.Dispose();
                    // Clearing the reference keeps the catch block from disposing the same item a
                    // second time if a later step throws.
                    item = null;
                }
                else
                {
                    this.HandlePreviewItem(item);
                    this.ControllingActionStack.PassArgumentsToItem(item);

                    // Save it for later playing.
                    this.AddContentItem(item);
                }

                // if some formats were found, we flag formats were played.
                if (!string.IsNullOrEmpty(this.Instruction.FormatGuid))
                {
                    // The flag depends on the instruction alone, so it is also set when
                    // initialization failed above.
                    RgnStack.PlayedAtLeastOneContent = true;
                }

                // Find out if the next statements are not transactions, then play us.
                if (this.ParentStack.IsTransitionNext() || this.ParentStack.IsTransitionNext())
                {
                    // Do not play now.
                    return results;
                }

                // We don't have a transition next, play the objects that have been queued up.
                RgnStack.CreateObjectButNextNotTransition();

                // Reached only after the region has played the queued objects because no
                // transition is next; a failed initialize still gets here and returns its item
                // error.
                return results;
            }

            catch (Exception ex)
            {
                StatementRunResults results =
                    EncounteredScriptError(
                        string.Format("Create content item exception: {0}\n", ex.Message));
                if (item != null)
                {
                    item.Dispose();
                }

                return results;
            }
        }

        private void HandlePreviewItem(IContentItem contentItem)
        {
            // intercept nonsequential commands.  These should not present UI if we're in "preview mode" (hack)
            if (this.ControllingActionStack.Function == ActionStack.StackCollectionFunction.Preview)
            {
                // Preview is read from the controlling action stack's function, so items created
                // under any other function keep their interactivity.
                this.DisableInteractivity(contentItem);
            }
        }

        private void DisableInteractivity(IContentItem item)
        {
            try
            {
                if (item != null)
                {
                    ConcurrentDictionary<string, IScriptAttribute> attrs = new ConcurrentDictionary<string, IScriptAttribute>();
                    IScriptAttribute attr = new ScriptAttribute();
                    // bool.ToString gives "True", and the item receives it through the same Alter
                    // path that alter statements use; Alter's result is ignored here.
                    attr.SetAttribute("IGNOREINTERACTIVITY", true.ToString());
                    attrs.TryAdd("IGNOREINTERACTIVITY", attr);
                    item.Alter(attrs);
                }
            }
            catch (Exception exception)
            {
                // Failures are only logged, so a preview item that rejects the attribute is still
                // kept, given its arguments and queued.
                RgnStack.Log.Error("Failed to disable interactivity.", exception);
            }
        }
        #endregion
    }
}
