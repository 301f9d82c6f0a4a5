/*
 * Turns a parsed script instruction into the statement stack that executes it. A static table
 * built once in the type initializer maps each instruction's exact runtime type to a StackTypes
 * value, and GetStack switches on that value to construct the matching stack with the given region
 * and parent. Constructor blocks bypass the table through GetConstructorBlockStack.
 */
using System;
using System.Collections.Generic;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    internal static class StackFactory
    {
        /// <summary>
        /// Keyed on the exact runtime Type, so a subclass of a listed instruction is not found and
        /// falls through to UnknownStack.
        /// </summary>
        private static readonly Dictionary<Type, StackTypes> _STypeLookup;

        /// <summary>
        /// One value per supported instruction type; a new type has to appear both in the table and
        /// in the switch in GetStack.
        /// </summary>
        private enum StackTypes
        {
            Block,
            Goto,
            ItemCreate,
            ItemAlter,
            ItemDestroy,
            ItemTransition,
            Loop,
            RegionCreate,
            RegionAlter,
            RegionDestroy,
            RegionTransition,
            RegionDone,
            ScriptCall,
            ScriptWait,
            Trigger,
            Delay,
            Category
        }

        /// <summary>
        /// Constructor blocks get a ConstructorBlockStack, which takes no parent stack.
        /// </summary>
        public static StatementStack GetConstructorBlockStack(RegionStack rgn, BlockInstruction instruct)
        {
            return new ConstructorBlockStack(rgn, instruct);
        }

        public static StatementStack GetStack(RegionStack rgn, StatementStack parentStack, ScriptInstruction instruct)
        {
            // A null instruction yields null rather than an UnknownStack, so callers must handle
            // null.
            if (null == instruct || null == _STypeLookup)
            {
                return null;
            }

            StackTypes st;
            if (_STypeLookup.TryGetValue(instruct.GetType(), out st))
            {
                // Because the key matched the exact type, each as cast below succeeds and never
                // produces null.
                switch (st)
                {
                        // Simple types
                    case StackTypes.Block:
                        return new BlockStack(rgn, parentStack, instruct as BlockInstruction);
                    case StackTypes.Goto:
                        return new GotoStack(rgn, parentStack, instruct as GotoInstruction);

                    // Items
                    case StackTypes.ItemCreate:
                        return new ItemCreateStack(rgn, parentStack, instruct as ItemCreateInstruction);
                    case StackTypes.ItemAlter:
                        return new ItemAlterStack(rgn, parentStack, instruct as ItemAlterInstruction);
                    case StackTypes.ItemDestroy:
                        return new ItemDestroyStack(rgn, parentStack, instruct as ItemDestroyInstruction);
                    case StackTypes.ItemTransition:
                        return new ItemTransitionStack(rgn, parentStack, instruct as ItemTransitionInstruction);
                    
                    // Loop
                    case StackTypes.Loop:
                        return new LoopStack(rgn, parentStack, instruct as LoopInstruction);
                    
                    // Regions
                    case StackTypes.RegionCreate:
                        return new RegionCreateStack(rgn, parentStack, instruct as RegionCreateInstruction);
                    case StackTypes.RegionAlter:
                        return new RegionAlterStack(rgn, parentStack, instruct as RegionAlterInstruction);
                    case StackTypes.RegionDestroy:
                        return new RegionDestroyStack(rgn, parentStack, instruct as RegionDestroyInstruction);
                    case StackTypes.RegionTransition:
                        return new RegionTransitionStack(rgn, parentStack, instruct as RegionTransitionInstruction);
                    case StackTypes.RegionDone:
                        return new RegionDoneStack(rgn, parentStack, instruct as RegionDoneInstruction);

                    // Scripting
                    case StackTypes.ScriptCall:
                        return new ScriptCallStack(rgn, parentStack, instruct as CallInstruction);
                    case StackTypes.ScriptWait:
                        return new ScriptWaitStack(rgn, parentStack, instruct as WaitInstruction);

                    // Events
                    case StackTypes.Trigger:
                        return new TriggerStack(rgn, parentStack, instruct as TriggerInstruction);
                    
                    // Other
                    case StackTypes.Delay:
                        return new DelayStack(rgn, parentStack, instruct as DelayInstruction);
                    case StackTypes.Category:
                        return new CategoryStack(rgn, parentStack, instruct as CategoryInstruction);
                }
            }

            // Unmapped types are logged and given an UnknownStack, which pops itself on its first
            // step, so the script carries on past the instruction.
            rgn.Log.Error("Invalid Script Instruction of type " + instruct.GetType().Name);
            return new UnknownStack(rgn, parentStack, instruct);
        }

        /// <summary>
        /// Runs once before first use; the table is only read afterwards. Dictionary.Add throws on
        /// a duplicate key, which would make the type initializer fail and every later use of
        /// StackFactory throw TypeInitializationException.
        /// </summary>
        static StackFactory()
        {
            _STypeLookup = new Dictionary<Type, StackTypes>();
            _STypeLookup.Add(typeof(BlockInstruction), StackTypes.Block);
            _STypeLookup.Add(typeof(GotoInstruction), StackTypes.Goto);
            _STypeLookup.Add(typeof(ItemCreateInstruction), StackTypes.ItemCreate);
            _STypeLookup.Add(typeof(ItemAlterInstruction), StackTypes.ItemAlter);
            _STypeLookup.Add(typeof(ItemDestroyInstruction), StackTypes.ItemDestroy);
            _STypeLookup.Add(typeof(ItemTransitionInstruction), StackTypes.ItemTransition);
            _STypeLookup.Add(typeof(LoopInstruction), StackTypes.Loop);
            _STypeLookup.Add(typeof(RegionCreateInstruction), StackTypes.RegionCreate);
            _STypeLookup.Add(typeof(RegionAlterInstruction), StackTypes.RegionAlter);
            _STypeLookup.Add(typeof(RegionDestroyInstruction), StackTypes.RegionDestroy);
            _STypeLookup.Add(typeof(RegionTransitionInstruction), StackTypes.RegionTransition);
            _STypeLookup.Add(typeof(RegionDoneInstruction), StackTypes.RegionDone);
            _STypeLookup.Add(typeof(CallInstruction), StackTypes.ScriptCall);
            _STypeLookup.Add(typeof(WaitInstruction), StackTypes.ScriptWait);
            _STypeLookup.Add(typeof(TriggerInstruction), StackTypes.Trigger);
            _STypeLookup.Add(typeof(DelayInstruction), StackTypes.Delay);
            _STypeLookup.Add(typeof(CategoryInstruction), StackTypes.Category);
        }
    }
}
