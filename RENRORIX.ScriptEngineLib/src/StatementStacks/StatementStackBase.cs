/*
 * Typed base for statement stacks: keeps the instruction under its concrete type alongside the
 * untyped BaseInstruction, and builds the statement's variable scope from the instruction's own
 * variables layered over the panel's.
 */
using System.Collections.Concurrent;
using RENRORIX.ScriptEngineLib.Instructions;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    /// <summary>
    /// StatementStackBase is the base class for most StatementStacks.  It handles most of the basic tasks that stacks need to do.
    /// </summary>
    public abstract class StatementStackBase<T> : StatementStack
        where T : ScriptInstruction
    {
        public T Instruction { get; protected set; }

        protected StatementStackBase(RegionStack regionStack, StatementStack parentStack, T instruct)
            : base(regionStack, parentStack)
        {
            Instruction = instruct;
            BaseInstruction = instruct;
        }

        protected override void Dispose(bool disposing)
        {
            Instruction = default(T);
            BaseInstruction = Instruction;
            base.Dispose(disposing);
        }

        public override IVariableContainer Variables
        {
            get
            {
                // When the instruction declares variables, a clone of them becomes the scope with
                // the panel's variables as its Parent; otherwise the panel's container is used as
                // is. The result is cached.
                if (null == _Vars && null != RgnStack.ParentPanel)
                {
                    _Vars = RgnStack.ParentPanel.Variables;
                    if (null != Instruction.Variables)
                    {
                        _Vars = Instruction.Variables.Clone();
                        _Vars.Parent = RgnStack.ParentPanel.Variables;
                    }
                }

                return _Vars;
            }
        }

        /// <summary>
        /// Same construction without caching, so each call returns a new clone; it requires
        /// ParentPanel to be non-null.
        /// </summary>
        protected IVariableContainer GetVariables()
        {
            IVariableContainer retval = RgnStack.ParentPanel.Variables;

            if (null != Instruction.Variables)
            {
                retval = Instruction.Variables.Clone();
                retval.Parent = RgnStack.ParentPanel.Variables;
            }

            return retval;
        }

        public override string ToString()
        {
            return Instruction.ToString();
        }
    }
}
