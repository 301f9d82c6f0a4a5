/*
 * Runs a list of child instructions in order and owns the content items and regions they create.
 * Each Step looks for the next qualified statement after StatementIndex and pushes a child stack
 * for it onto the controlling ActionStack, so the child runs on later steps and this container
 * continues once it is gone; with none left, Completed decides the result. Qualification is tested
 * against a variable chain built from instruction, loop and panel variables. Owned items and
 * regions are disposed with the stack, passed up the parent chain when destroyed elsewhere, or
 * handed to a transition out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.AlternativePaths;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    public abstract class ContainerStack<T> : StatementStackBase<T> where T : ContainerInstruction
    {
        #region Declarations

        /// <summary>
        /// Values for the mustBeQualified argument of IndexOfNextStatement; CurrentIndexMax (-1)
        /// passed as maxIndex means no upper limit.
        /// </summary>
        public const bool QualifiedStatementsOnly = true;
        public const bool AnyStatements = false;
        public const int InvalidIndex = -1;
        public const int CurrentIndexMax = -1;

        /// <summary>
        /// Counts statements started by RunInstruction; nothing here resets it.
        /// </summary>
        protected int StatementsRunCount;
        protected readonly List<IContentItem> _ContentItems;
        protected readonly List<RegionStack> _RegionStacks;

        #endregion

        #region Properties

        /// <summary>
        /// Index of the statement run last, or -1 before the first run and after Completed resets
        /// it, so Step searches from StatementIndex + 1.
        /// </summary>
        public int StatementIndex { get; protected set; }
        /// <summary>
        /// When true, HandleSpecialCaseDestruction keeps the content items, so Dispose still
        /// disposes them.
        /// </summary>
        protected bool OverrideSpecialCaseDestruction { get; set; }

        #endregion

        #region Constructor

        protected ContainerStack(RegionStack regionStack, StatementStack parentStack, T instruct)
            : base(regionStack, parentStack, instruct)
        {

            StatementIndex = InvalidIndex;

            _ContentItems = new List<IContentItem>();
            _RegionStacks = new List<RegionStack>();
        }

        protected void ResetStatementIndex()
        {
            StatementIndex = InvalidIndex;
        }

        #endregion

        #region Abstract service implementation

        public override StatementRunResults Step()
        {
            StatementRunResults ret;

            int idx = IndexOfNextStatement(StatementIndex + 1, QualifiedStatementsOnly, CurrentIndexMax);
            if (idx == InvalidIndex)
            {
                ret = Completed();
            }
            else
            {
                ret = StatementRunResults.Ready;
                // The result of RunInstruction is not used; Step reports Ready whenever a
                // statement was found.
                RunInstruction(idx, out StatementStack newStack);
            }

            return ret;
        }

        /// <summary>
        /// Subclasses override this to finish normally; the base version treats running out of
        /// statements as a MajorError.
        /// </summary>
        protected virtual StatementRunResults Completed()
        {
            ResetStatementIndex();
            return StatementRunResults.MajorError;
        }

        protected virtual StatementRunResults RunInstruction(int index, out StatementStack newStack)
        {
            StatementIndex = index;
            StatementsRunCount++;

            ScriptInstruction instruct = Instruction.ProceduralList[index];

            // Pushes the child with this container as its parent, so ActionStack.Step runs the
            // child next.
            newStack = ControllingActionStack.Add(this, instruct);
            return StatementRunResults.Ready;
        }

        /// <summary>
        /// Returns the first index from startIndex up to the effective max whose instruction passes
        /// the filters, or -1. A maxIndex below startIndex (such as the default -1), or one past
        /// the end, stretches the search to the last entry. Example: 5 statements, startIndex 2, no
        /// wrap, scans 2 to 4. With wrapList, startIndex 3 and nothing in 3 to 4, the scan reached
        /// the end, so it restarts at 0 with maxIndex 3 and no further wrap.
        /// </summary>
        protected int IndexOfNextStatement(int startIndex, bool mustBeQualified, int maxIndex = CurrentIndexMax,
            bool wrapList = false, bool formatLoopOnly = false)
        {
            // exit out if there is no instruction or statements
            if ((Instruction == null) || !Instruction.ProceduralList.Any())
                return InvalidIndex;

            // make sure start index is within the list bounds, and that the string indexer
            // is actually within the container boundaries
            if (startIndex < 0)
                startIndex = 0;
            else if (startIndex >= Instruction.ProceduralList.Count)
            {
                if (wrapList)
                {
                    // start over at the top
                    startIndex = 0;
                }
                else
                {
                    return InvalidIndex;
                }
            }

            int index = startIndex;
            int max = maxIndex;
            if ((startIndex >= maxIndex) || (maxIndex >= Instruction.ProceduralList.Count))
                max = Instruction.ProceduralList.Count - 1;

            int proceduralIndex = InvalidIndex;
            for (; (index < Instruction.ProceduralList.Count) && (index <= max); index++)
            {
                ScriptInstruction instruct = Instruction.ProceduralList[index];

                // if we only want format loops, and this isn't one, or if we want qualified instructions only,
                // and it's unqualified skip it
                if (formatLoopOnly && !IsFormatLoop(instruct))
                    continue;

                if (!QualifiedChildInstruction(mustBeQualified, instruct))
                    continue;

                proceduralIndex = index;
                break;
            }

            if ((proceduralIndex == InvalidIndex) && wrapList)
            {
                // only do this if we got all the way to the end of the list
                if ((index == Instruction.ProceduralList.Count) && (maxIndex < Instruction.ProceduralList.Count))
                {
                    if (maxIndex < 0)
                        maxIndex = startIndex;

                    proceduralIndex = IndexOfNextStatement(0, mustBeQualified, maxIndex, false, formatLoopOnly);
                }
            }

            return proceduralIndex;
        }

        /// <summary>
        /// Only a LoopInstruction with a non-empty FormatGuid counts; any other instruction, or
        /// null, gives false.
        /// </summary>
        protected bool IsFormatLoop(ScriptInstruction instruct)
        {
            LoopInstruction loop = instruct as LoopInstruction;
            return (!String.IsNullOrEmpty(loop?.FormatGuid));
        }

        public override bool IsTransitionNext()
        {
            bool ret = false;

            // Checks the statement after the current one; before the first run StatementIndex is
            // -1, so this checks index 0.
            int nextStatementIndex = StatementIndex + 1;
            if ((nextStatementIndex >= 0) && (Instruction.ProceduralList.Count > nextStatementIndex))
                ret = (Instruction.ProceduralList[nextStatementIndex] is ItemTransitionInstruction) ||
                    (Instruction.ProceduralList[nextStatementIndex] is RegionTransitionInstruction);

            return ret;
        }

        /// <summary>
        /// Only instructions that carry Qualifications are evaluated, and only when mustBeQualified
        /// is set; QualifiedCmd receives the chain from GetInstructionVariables.
        /// </summary>
        protected bool QualifiedChildInstruction(bool mustBeQualified, ScriptInstruction instruct)
        {
            bool qualified;

            if (!mustBeQualified || (instruct.Qualifications == null))
                qualified = true; // returns all instructions that aren't qualifed too
            else
                qualified = instruct.QualifiedCmd(GetInstructionVariables(instruct));

            return qualified;
        }

        protected IVariableContainer GetInstructionVariables(ScriptInstruction instruct)
        {
            // Without instruction variables the panel's container is returned as is; with them, a
            // clone is returned whose Parent is the panel's container.
            IVariableContainer ret = RgnStack.ParentPanel.Variables;
            if (instruct.Variables != null)
            {
                ret = instruct.Variables.Clone();
                ret.Parent = RgnStack.ParentPanel.Variables;
            }

            LoopInstruction loopInst = instruct as LoopInstruction;
            if (loopInst != null)
                ret = GetLoopExtensionVariables(loopInst, ret);

            return ret;
        }

        private IVariableContainer GetLoopExtensionVariables(LoopInstruction loopInstruction, IVariableContainer loopVars)
        {
            IVariableContainer ret = loopVars;

            // The first inner instruction of a loop can add another layer. An item create's
            // variables are cloned on top of the loop chain, and a region create's variables are
            // found by region name and placed on top. Example chain: item variables, then loop
            // variables, then panel variables. Otherwise the chain is returned unchanged.
            ScriptInstruction firstInstruct = loopInstruction.FirstInstruction();
            if ((firstInstruct?.Variables != null) && (firstInstruct is ItemCreateInstruction))
            {
                ret = firstInstruct.Variables.Clone();
                ret.Parent = loopVars;
            }
            else if (firstInstruct is RegionCreateInstruction)
            {
                RegionCreateInstruction regionCreateInstruct = firstInstruct as RegionCreateInstruction;
                IVariableContainer regionVars = RgnStack._ScriptEngine.FindCloneOfRegionVars(regionCreateInstruct.Name);
                if (regionVars != null)
                {
                    ret = regionVars;
                    ret.Parent = loopVars;
                }
            }

            return ret;
        }

        #endregion

        #region Public services

        public override bool AnySpecialDestroyObjects()
        {
            // AnySpecialDestroyItems always returns false, so only owned regions with special
            // destroy behaviour make this true.
            return AnySpecialDestroyRegions() || AnySpecialDestroyItems();
        }

        #region IContent item ownership

        public override void AddContentItem(IContentItem item)
        {
            // Null items and items with null or empty names are not recorded, so this stack will
            // not dispose them.
            if (!String.IsNullOrEmpty(item?.Name))
                _ContentItems.Add(item);
        }

        public override void DestroyContentItem(IContentItem item)
        {
            if (item != null)
            {
                // Ownership is searched from this stack up the parent chain and the owner disposes
                // the item; the root disposes it even when no stack owns it.
                if (_ContentItems.Remove(item))
                    DisposeOfItem(item);
                else if (ParentStack != null)
                    ParentStack.DestroyContentItem(item);
                else
                    DisposeOfItem(item);
            }
        }

        protected void RemoveAllContentItems()
        {
            // Items are disposed newest first.
            IEnumerable<IContentItem> itemsReversed = _ContentItems.ToArray().Reverse();

            // need to clear the list so that nothing gets recursively removed
            _ContentItems.Clear();

            foreach (IContentItem item in itemsReversed)
                DisposeOfItem(item);
        }

        private void DisposeOfItem(IContentItem contentItem)
        {
            try
            {
                // An exception from one item is logged and not rethrown, so the remaining items
                // are still disposed.
                contentItem.Dispose();
            }
            catch (Exception exc)
            {
                if (RgnStack?.Log != null)
                    RgnStack.Log.Error("Exception disposing of statement stack.", exc);
            }
        }

        private bool AnySpecialDestroyItems()
        {
            return false;
        }

        #endregion

        #region RegionStack ownership

        public override void AddRegionStack(RegionStack rgn)
        {
            if (rgn != null)
            {
                _RegionStacks.Add(rgn);
                // The region's name is registered through _CreateObjects here and removed whenever
                // ownership ends.
                RgnStack._CreateObjects.RegionNameAdded(rgn);
            }
        }

        public override void DestroyRegion(RegionStack rgn)
        {
            if (rgn != null)
            {
                // Same ownership walk as DestroyContentItem; the owning stack, or the root,
                // unregisters the name before disposing the region.
                if (_RegionStacks.Remove(rgn))
                {
                    RgnStack._CreateObjects.RegionRemoved(rgn);
                    rgn.Dispose();
                }
                else if (ParentStack != null)
                    ParentStack.DestroyRegion(rgn);
                else
                {
                    RgnStack._CreateObjects.RegionRemoved(rgn);
                    rgn.Dispose();
                }
            }
        }

        protected void RemoveAllRegions()
        {
            // Regions are disposed in the order they were added, unlike content items.
            RegionStack[] arr = _RegionStacks.ToArray();
            _RegionStacks.Clear();
            foreach (RegionStack rgn in arr)
            {
                RgnStack._CreateObjects.RegionRemoved(rgn);
                rgn.Dispose();
            }
        }

        private bool AnySpecialDestroyRegions()
        {
            foreach (RegionStack stk in _RegionStacks)
            {
                if (stk.SpecialDestroyBehavior())
                    return true;
            }

            return false;
        }

        #endregion

        #region cleanup

        /// <summary>
        /// Only the names are removed; the ownership lists are kept, so Dispose still disposes
        /// these items and regions.
        /// </summary>
        public override void UnregisterNames()
        {
            foreach (RegionStack stk in _RegionStacks)
                RgnStack._CreateObjects.RegionRemoved(stk);

            foreach (IContentItem item in _ContentItems)
                RgnStack._CreateObjects.ContentItemNameRemoved(item);
        }

        public override void ReleaseOwnershipContentItem(IContentItem item)
        {
            if (item != null)
            {
                // If the item is not owned here, or RgnStack is null, the request goes to the base
                // implementation.
                if (_ContentItems.Remove(item) && (RgnStack != null))
                    RgnStack._CreateObjects.ContentItemNameRemoved(item);
                else
                    base.ReleaseOwnershipContentItem(item);
            }
        }

        public override void ReleaseOwnershipRegion(RegionStack rgn)
        {
            if (rgn != null)
            {
                if (_RegionStacks.Remove(rgn) && (RgnStack != null))
                    RgnStack._CreateObjects.RegionRemoved(rgn);
                else
                    base.ReleaseOwnershipRegion(rgn);
            }
        }

        public void ReleaseItemOwnershipToAltTransition()
        {
            if ((RgnStack != null) && _ContentItems.Any())
            {
                // Each item goes to RgnStack.TransitionOutItem and the list is then cleared, so a
                // later Dispose of this stack no longer disposes them.
                foreach (IContentItem item in _ContentItems)
                {
                    RgnStack._CreateObjects.ContentItemNameRemoved(item);
                    RgnStack.TransitionOutItem(item);
                }

                _ContentItems.Clear();
            }
        }

        public override void HandleSpecialCaseDestruction()
        {
            // ActionStack.PopAboveSelf calls this on each stack it pops, before Dispose.
            if (!OverrideSpecialCaseDestruction)
                ReleaseItemOwnershipToAltTransition();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Items are removed before regions, and then the base disposes.
            RemoveAllContentItems();
            RemoveAllRegions();

            base.Dispose(disposing);
        }
        #endregion
    }
}
