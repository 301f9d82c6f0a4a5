/*
 * Keeps the nested execution state of one running script path as a stack of StatementStack
 * objects, whose top is the statement being stepped. Add and AddConstructor build stacks through
 * StackFactory and push them, remembering the first one pushed onto an empty collection as the
 * base. The overriding Push points every pushed stack back here through ControllingActionStack.
 * Step runs only the top stack and maps its result to a ScriptRunResults value. The Pop, PopAll,
 * Reset and SeparateLast variants unwind or move the stacks above a given one and dispose what
 * they drop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.AlternativePaths;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    public class ActionStack : Stack<StatementStack>
    {
        #region Declarations

        /// <summary>
        /// Values for the popStartStack argument of SeparateLast: KeepStartStack leaves the start
        /// stack in this collection, and PopStartStack moves it into the separated one.
        /// </summary>
        public const bool KeepStartStack = false;
        public const bool PopStartStack = true;

        /// <summary>
        /// When null, PopAboveSelf never diverts: AnySpecialDestroyStacksAboveSelf returns false,
        /// and the stacks above are popped and disposed directly.
        /// </summary>
        public AlternativeActionPath AltActionPath;

        public enum StackCollectionFunction
        {
            Normal,
            Destruction,
            TransitionOut,
            Preview,
        }

        #endregion

        #region Properties

        public RegionStack RgnStack { get; set; }
        /// <summary>
        /// Starts at ScriptTags.MinimumEventPriority and returns there on each Reset.
        /// </summary>
        public int CurrentStackPriority { get; set; }
        /// <summary>
        /// Instruction and stack pushed while the collection was empty; only Add and AddConstructor
        /// set them, and CheckEmptyCollection nulls them once the last stack is gone.
        /// </summary>
        public ScriptInstruction BaseStatement { get; protected set; }

        public StatementStack BaseStack { get; protected set; }
        public String Arguments { get; set; }
        public StackCollectionFunction Function { get; set; }

        #endregion

        #region Constructor

        public ActionStack(RegionStack rgn)
            : base()
        {
            RgnStack = rgn;
            CurrentStackPriority = ScriptTags.MinimumEventPriority;
            BaseStatement = null;
            BaseStack = null;
            Function = StackCollectionFunction.Normal;
        }

        #endregion

        #region Static services

        /// <summary>
        /// Builds the stack for instruct with parentStack as its parent and pushes it, so it is the
        /// next one Step runs; the new stack is returned.
        /// </summary>
        public StatementStack Add(StatementStack parentStack, ScriptInstruction instruct)
        {
            StatementStack ret = StackFactory.GetStack(RgnStack, parentStack, instruct);

            if (!this.Any())
            {
                BaseStatement = instruct;
                BaseStack = ret;
            }

            Push(ret);

            return ret;
        }

        /// <summary>
        /// Builds a stack wired to this collection but does not push it, so Step never runs it and
        /// BaseStack is unchanged.
        /// </summary>
        public StatementStack CreateTempStack(StatementStack parentStack, ScriptInstruction instruct)
        {
            StatementStack ret = StackFactory.GetStack(this.RgnStack, parentStack, instruct);
            ret.ControllingActionStack = this;
            return ret;
        }

        /// <summary>
        /// A null block is ignored; the constructor stack is built with no parent.
        /// </summary>
        public void AddConstructor(BlockInstruction block)
        {
            if (block != null)
            {
                StatementStack ret = StackFactory.GetConstructorBlockStack(RgnStack, block);

                if (!this.Any())
                {
                    BaseStatement = block;
                    BaseStack = ret;
                }

                Push(ret);
            }
        }

        #endregion

        #region Stack service

        /// <summary>
        /// Push the specified stack.
        /// </summary>
        /// <param name="stack">Stack.</param>
        public new void Push(StatementStack stack)
        {
            // This hides the base Push instead of overriding it, so a call made through a
            // Stack<StatementStack> reference skips this line and leaves ControllingActionStack
            // unset.
            stack.ControllingActionStack = this;
            base.Push(stack);
        }

        /// <summary>
        /// Pop the specified stack and all stacks above it.
        /// </summary>
        /// <param name="stack">Stack.</param>
        public void Pop(StatementStack stack)
        {
            // Pops and disposes every stack down to and including stack; if stack is not in the
            // collection, every stack is popped and disposed.
            while (this.Any())
            {
                StatementStack popped = base.Pop();
                if (popped == stack)
                {
                    popped.Dispose();
                    break;
                }

                popped.Dispose();
            }

            CheckEmptyCollection();
        }

        /// <summary>
        /// Pop the stack all stack including the one and above.
        /// </summary>
        /// <param name="stack">Stack.</param>
        public void PopSelf(StatementStack stack)
        {
            // Same walk as Pop, but the matching stack is removed without being disposed, so its
            // caller still holds it; every stack above it is disposed.
            while (this.Any())
            {
                StatementStack popped = base.Pop();
                if (popped == stack)
                    break;

                popped.Dispose();
            }

            CheckEmptyCollection();
        }

        /// <summary>
        /// Pop all stacks above the specified.
        /// </summary>
        /// <param name="stack">Stack.</param>
        public void PopAboveSelf(StatementStack stack)
        {
            // If any stack above holds objects with special destroy behaviour, everything above
            // stack is moved into a new ActionStack and handed to AltActionPath wrapped for
            // destruction. Stack itself stays here, nothing is disposed, and the method returns
            // early.
            if (AnySpecialDestroyStacksAboveSelf(stack))
            {
                ActionStack sep = SeparateLast(stack, false);
                DestructionAlternativeActionPathWrapper adp =
                    new DestructionAlternativeActionPathWrapper();
                AltActionPath.AddPath(adp, sep);
                return;
            }

            // pop everything above the specified stack
            while (this.Any())
            {
                // the startStack is popped in the pause instruction method
                if (Peek() == stack)
                    break;

                StatementStack popped = base.Pop();
                // Lets a container pass its content items to a transition out before Dispose,
                // which would otherwise dispose them.
                popped.HandleSpecialCaseDestruction();
                popped.Dispose();
            }

            CheckEmptyCollection();
        }

        private bool AnySpecialDestroyStacksAboveSelf(StatementStack stack)
        {
            bool ret = false;
            if (AltActionPath != null && this.Any())
            {
                // ToArray lists a Stack from top to bottom, so the scan covers only the stacks
                // above stack and ends on reaching it.
                foreach (StatementStack s in ToArray())
                {
                    if (s == stack)
                        break;

                    if (s.AnySpecialDestroyObjects())
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Pop all stacks in the collection.
        /// </summary>
        public void PopAll()
        {
            while (this.Any())
                base.Pop().Dispose();

            CheckEmptyCollection();
        }

        /// <summary>
        /// Pop all stacks above the specified stack, and the
        /// specified stack if it's in the collection.
        /// </summary>
        /// <param name="stack">Stack.</param>
        public void PopAll(StatementStack stack)
        {
            // Empties the collection: the given stack is removed but left undisposed, and every
            // other stack is disposed.
            while (this.Any())
            {
                StatementStack ss = base.Pop();
                if (ss != stack)
                    ss.Dispose();
            }

            CheckEmptyCollection();
        }

        /// <summary>
        /// Resets the base stack and statements fields to null.
        /// </summary>
        private void CheckEmptyCollection()
        {
            if (!this.Any())
            {
                BaseStatement = null;
                BaseStack = null;
            }
        }

        /// <summary>
        /// Separates the last statements in the stack to a separate action stack collection.
        /// </summary>
        /// <returns>The last.</returns>
        /// <param name="startStack">Start stack.</param>
        /// <param name="popStartStack">If set to <c>true</c> pop start stack.</param>
        public ActionStack SeparateLast(StatementStack startStack, bool popStartStack)
        {
            // Example: bottom-to-top [A, B, C, D], startStack B, popStartStack false. This pops D
            // and C, pushes B back and reverses the list to [C, D]. It clears C's parent and
            // returns a collection with C at the bottom and D on top, leaving [A, B] here.
            List<StatementStack> separated = new List<StatementStack>();
            while (this.Any())
            {
                StatementStack s = base.Pop();
                if (s == startStack)
                {
                    if (popStartStack)
                    {
                        separated.Add(s);
                        break;
                    }

                    Push(s);
                    break;
                }

                separated.Add(s);
            }

            CheckEmptyCollection();

            separated.Reverse();

            // create a new stack
            ActionStack separatedStack = new ActionStack(RgnStack);

            bool first = true;
            foreach (StatementStack ss in separated)
            {
                if (first)
                {
                    first = false;
                    // Only the new bottom stack loses its parent; those above keep pointing to the
                    // stack below them.
                    ss.ChangeParent(null);
                }

                // Uses Push rather than Add, so the new collection's BaseStatement and BaseStack
                // stay null, while each moved stack's ControllingActionStack now points to the new
                // collection.
                separatedStack.Push(ss);
            }

            return separatedStack;
        }

        /// <summary>
        /// Resets the ActionStack.
        /// </summary>
        public void Reset()
        {
            // AltActionPath and Function are left as they are.
            PopAll();
            CurrentStackPriority = ScriptTags.MinimumEventPriority;
            BaseStatement = null;
            BaseStack = null;
            Arguments = null;
        }

        /// <summary>
        /// Reset the action stack leaving the specified stack in the collection.
        /// </summary>
        /// <param name="stack">Stack.</param>
        public void Reset(StatementStack stack)
        {
            // Unlike the no-argument Reset, stack is removed too but not disposed; GotoStack.Step
            // resets with itself and is then disposed by Step.
            PopAll(stack);
            CurrentStackPriority = ScriptTags.MinimumEventPriority;
            BaseStatement = null;
            BaseStack = null;
            Arguments = null;
        }

        public LoopStack FindContentControlLoop()
        {
            LoopStack ret = null;

            if (this.Any())
            {
                // A Stack enumerates top first, so Reverse walks from the bottom up, and the
                // result is the topmost loop without a FormatGuid lying below the lowest format
                // loop. Example: bottom-to-top [L1, L2, F, L3] where only F has a FormatGuid
                // returns L2. With no loops it returns null.
                foreach (StatementStack s in this.Reverse())
                {
                    LoopStack ls = s as LoopStack;
                    if (ls != null)
                    {
                        if (!string.IsNullOrEmpty(ls.Instruction.FormatGuid))
                        {
                            // once you hit a format loop, you stop recursing up the tree
                            break;
                        }
                        else
                        {
                            // remember the highest non format control loop
                            ret = ls;
                        }
                    }
                }
            }

            return ret;
        }

        public LoopStack FindLastFormatLoop()
        {
            LoopStack ret = null;

            if (this.Any())
            {
                // Enumeration runs top first, so this returns the topmost loop that has a
                // FormatGuid, or null.
                foreach (StatementStack s in this)
                {
                    if ((s is LoopStack ls) && (!string.IsNullOrEmpty(ls.Instruction.FormatGuid)))
                    {
                        ret = ls;
                        break;
                    }
                }
            }

            return ret;
        }

        public void ClearForceFlags()
        {
            if (this.Any())
            {
                foreach (StatementStack s in this)
                    s.SetForceQualifiedStack(false);
            }
        }

        public ScriptRunResults Step()
        {
            ScriptRunResults retResult = ScriptRunResults.ScriptEnd;

            if (this.Any())
            {
                StatementStack topStack = Peek();
                // Only the top stack is stepped; an empty collection yields ScriptEnd, as does any
                // result value not handled below.
                StatementStack.StatementRunResults result = topStack.Step();
                switch (result)
                {
                    case StatementStack.StatementRunResults.Ready:
                        retResult = ScriptRunResults.ScriptReady;
                        break;

                    case StatementStack.StatementRunResults.Waiting:
                        retResult = ScriptRunResults.ScriptWaiting;
                        break;

                    case StatementStack.StatementRunResults.MajorError:
                        // the statement stack is no longer viable, and must be disposed of
                        Pop(topStack);
                        topStack.Dispose();
                        retResult = ScriptRunResults.ScriptMajorError;
                        break;

                    case StatementStack.StatementRunResults.DisposeReady:
                        // BlockStack and DelayStack call PopSelf, and GotoStack resets the
                        // collection, before returning these results, so these branches only
                        // dispose.
                        topStack.Dispose();
                        retResult = ScriptRunResults.ScriptReady;
                        break;

                    case StatementStack.StatementRunResults.DisploseAndWait:
                        topStack?.Dispose();
                        retResult = ScriptRunResults.ScriptWaiting;
                        break;
                }
            }

            return retResult;
        }

        public bool IsWaiting()
        {
            bool ret = false;
            if (this.Any())
            {
                ret = Peek().Waiting();
            }

            return ret;
        }

        public void PassArgumentsToItem(IContentItem contentItem)
        {
            if (contentItem != null)
            {
                // Sends Arguments as a single ARGUMENTS attribute through contentItem.Alter;
                // nothing is sent when the item is null, Arguments is empty or the attribute
                // rejects the value.
                if (!string.IsNullOrEmpty(Arguments))
                {
                    ConcurrentDictionary<String, IScriptAttribute> items =
                        new ConcurrentDictionary<String, IScriptAttribute>();

                    IScriptAttribute argAttri = new ScriptAttribute();
                    if (argAttri.SetAttribute(ScriptTags.AttriArguments, Arguments))
                    {
                        if (items.TryAdd(ScriptTags.AttriArguments.ToUpper(), argAttri))
                            contentItem.Alter(items);
                    }
                }
            }

            // Cleared on every call, whether or not anything was sent, so stored arguments reach
            // at most one item.
            Arguments = null;
        }

        public void AddExisting(ActionStack runningStack)
        {
            if ((runningStack != null) && runningStack.Any())
            {
                // Peek throws on an empty Stack, so this collection must already hold a stack
                // whenever runningStack is non-empty.
                StatementStack s = Peek();

                StatementStack previousStatementStack = null;
                // Example: runningStack bottom-to-top [R0, R1, R2], with T on top here. R1 is
                // reparented under T, R1 and R2 are pushed here in that order, and runningStack
                // ends holding only R0.
                foreach (StatementStack ss in runningStack.ToArray().Reverse())
                {
                    if (previousStatementStack == null)
                    {
                        // don't push the first one on
                        previousStatementStack = ss;
                    }
                    else
                    {
                        if (s != null)
                        {
                            ss.ChangeParent(s);
                            s = null;
                        }
                        Push(ss);
                    }
                }

                runningStack.Clear();
                if (previousStatementStack != null)
                {
                    runningStack.Push(previousStatementStack);
                }
            }
        }

        public IContentItem GetFirstControlledContentItem()
        {
            IContentItem ret = null;

            if (this.Any())
            {
                // Loops are checked from the top down, and the first loop with a non-null
                // FirstContent wins. The search ends at the control loop, or covers every loop if
                // FindContentControlLoop returned null.
                LoopStack controlLoop = FindContentControlLoop();

                foreach (StatementStack s in this)
                {
                    LoopStack ls = s as LoopStack;
                    if (ls != null)
                    {
                        ret = ls.FirstContent;
                        if (ret != null)
                            break;

                        // stop once the controlling loop has been checked
                        if (controlLoop == ls)
                            break;
                    }
                }
            }

            return ret;
        }

        #endregion
    }
}
