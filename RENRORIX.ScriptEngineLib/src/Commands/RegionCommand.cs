/*
 * Commands that act on one region's RegionStack. PlayRegionCommand.Process finds the region's
 * content control loop and asks the subclass for a path of procedural indices to the wanted
 * content. It then finds how far down that path the running stacks already agree. Execute plays or
 * moves the loop at the first differing level, or, when everything already matches, passes
 * arguments and may signal the region done. Advance and rewind step through qualified content and
 * treat a jump backwards or forwards as the region finishing, while the restart, start and stop
 * commands call straight into the stack.
 */
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Instructions;
using RENRORIX.ScriptEngineLib.AlternativePaths;
using RENRORIX.ScriptEngineLib.StatementStacks;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace RENRORIX.ScriptEngineLib.Commands
{
    public interface IScriptStackCommand : IScriptEngineCommand
    {
        RegionStack Stack { get; set; }
        string[] RegionList { get; set; }
    }
    
    public abstract class PlayRegionCommand : IScriptStackCommand
    {

        /// <summary>
        /// Id, RegionContentGuid and ByName share Guid's value, and ContentName shares
        /// FriendlyName's, so only two distinct values exist and the aliases cannot be told apart.
        /// </summary>
        public enum SearchNameAttribute
        {
            Guid,
            FriendlyName,
            Id = Guid,
            RegionContentGuid = Guid,
            ContentName = FriendlyName,
            // Behaviors search by the template or content id they carry.
            ByName = Guid
        }

        public int TemplateIndex { get; set; } = ScriptCommandStrings.UnknownTemplateIndex;
        public string[] RegionList { get; set; }

        public bool SwitchToThisTemplate { get; set; } = true;
        public SearchNameAttribute SearchType;
        /// <summary>
        /// When set, FindOverlappingStacks stops at the last target level even if it matches, so
        /// that level is played or moved again.
        /// </summary>
        public bool Restart;

        public RegionStack Stack { get; set; }

        protected const bool PlayThisInstruction = true;
        protected const bool MoveToThisInstruction = false;

        public bool CanWrap { get; set; }

        public string Arguments { get; set; }

        /// <summary>
        /// Each subclass constructor sets this; when every target level is already running, Execute
        /// signals the region done only if it is true.
        /// </summary>
        public bool RegionDoneOnNoChange { get; set; }

        protected abstract bool FindQualifiedContentOnly { get; }

        protected abstract bool IsPlayCommand { get; }

        protected abstract bool SignalDoneIfNoContent();

        /// <summary>
        /// Returning false here leaves the advance and rewind overrides as the only way a changed
        /// index ends the region.
        /// </summary>
        protected virtual bool DoneBasedOnNextDifferentIndex(int diffCurrentVal, int diffTargetVal)
        {
            return false;
        }

        public void Process()
        {
            //find control loop...
            LoopStack contentControlLoop = Stack._ActionStack.FindContentControlLoop();
            // Without a control loop the command does nothing.
            if (contentControlLoop == null) return;

            //find content for this control loop.
            int[] procedureIndices = GetProcedureIndices(contentControlLoop); //looks for loops within loops.

            // Reversed so that each entry is followed by the statement running inside it, since
            // FindOverlappingStacks compares a loop's procedural child with the next entry.
            StatementStack[] runningStacks = Stack._ActionStack.Reverse().ToArray();

            int lastCurrentMatchIndex;
            FindOverlappingStacks(runningStacks, out lastCurrentMatchIndex, contentControlLoop, procedureIndices,
                                  out int lastTargetMatchIndex);


            Execute(runningStacks, lastCurrentMatchIndex, procedureIndices, lastTargetMatchIndex);
        }

        protected virtual void Execute(StatementStack[] currentStacks, int lastCurrentMatchIndex, int[] targetIndices, int lastTargetMatchIndex)
        {
            if (currentStacks != null && targetIndices != null)
            {
                // A lastTargetMatchIndex equal to the length means the whole target path is
                // already running.
                if (lastTargetMatchIndex != targetIndices.Length)
                {
                    LoopStack playLoop = currentStacks[lastCurrentMatchIndex] as LoopStack;
                    if (playLoop != null)
                    {
                        // use the original index we we need to lookup the content id...
                        int oldIndex = playLoop.StatementIndex;
                        int nextIndex = targetIndices[lastTargetMatchIndex];

                        // The tail from the first unmatched level is what the loop plays or moves
                        // to; targets [1, 4, 2] with two matched levels give [2].
                        int length = targetIndices.Length - lastTargetMatchIndex;
                        int[] playLastIndices = new int[length];
                        Array.Copy(targetIndices, lastTargetMatchIndex, playLastIndices, 0, length);
                        if (IsPlayCommand)
                        {
                            playLoop.PlayInstructionAtIndexCommand(playLastIndices, FindQualifiedContentOnly);
                        }
                        else
                        {
                            playLoop.MovingToIndexCommand(playLastIndices,
                                                          FindQualifiedContentOnly);
                        }
                        Stack._ActionStack.Arguments = Arguments;

                        // Advance signals done when the index fell, for example from 4 to 0, and
                        // rewind when it rose, for example from 0 to 4.
                        if (DoneBasedOnNextDifferentIndex(oldIndex, nextIndex))
                        {
                            Stack.RegionDoneByNoChangeOnCommand();
                        }
                    }
                }
                else
                {
                    // The arguments reach the top of the main stack only if it is a
                    // ScriptWaitStack.
                    if (Stack._ActionStack.Any())
                    {
                        (Stack._ActionStack.Peek() as ScriptWaitStack)?.PassArguments(Arguments);
                    }

                    if (RegionDoneOnNoChange)
                    {
                        Stack.RegionDoneByNoChangeOnCommand();
                    }
                }
            }
            else
            {
                // Null indices mean no content was found. A non-null targetIndices with a null
                // currentStacks does nothing.
                if (targetIndices == null)
                {
                    // Only an advance without CanWrap returns true here, marking the region done
                    // as both run-once and signalled.
                    if (SignalDoneIfNoContent())
                    {
                        Stack.RunOnceDone = true;
                        Stack.SignalledRegionDone = true;
                    }
                }
            }
        }

        protected void FindOverlappingStacks(StatementStack[] runningStacks, out int lastCurrentMatchIndex,
                                             LoopStack contentControlLoop,
                                             int[] targetIndices, out int lastTargetMatchIndex)
        {
            //search for torn matches first...
            lastTargetMatchIndex = 0;
            // Starts at the control loop's position; each pass moves both match indices down one
            // level together.
            lastCurrentMatchIndex = DetermineControlLoopIndex(runningStacks, contentControlLoop);

            var currentMaxStack = runningStacks.Length - 1;

            //while it isn't the master region and we found more overlapping content..., step through the loops finding a point in the main stack
            // that doesn't have the same progress through a loop instruction
            if (targetIndices != null)
            {
                // Stops before the last running stack because each check reads the entry after the
                // current one. Example: the control loop is at 1, its ProceduralList[3] is entry
                // 2's instruction and the targets are [3, 0]; the first pass matches and the
                // indices become 2 and 1.
                while (lastCurrentMatchIndex < currentMaxStack && lastTargetMatchIndex < targetIndices.Length)
                {
                    // Entries that are not loops, or whose procedural list is too short for the
                    // target index, are passed over without a check.
                    if (runningStacks[lastCurrentMatchIndex] is LoopStack testStack &&
                        testStack.Instruction.ProceduralList.Count > targetIndices[lastTargetMatchIndex])
                    {
                        var instructionToPlayOrQueue = testStack.Instruction.ProceduralList[targetIndices[lastTargetMatchIndex]];
                        var curentInstructionToCheck = runningStacks[lastCurrentMatchIndex + 1].BaseInstruction;

                        // A null on either side or a different instruction ends the walk at the
                        // first differing level. With Restart, or a category instruction running,
                        // the final level also ends it even when it matches.
                        if (instructionToPlayOrQueue == null || curentInstructionToCheck == null ||
                            instructionToPlayOrQueue != curentInstructionToCheck ||
                            //if restarting the statements, we may go past this point...,
                            (Restart || curentInstructionToCheck is CategoryInstruction) &&
                            lastTargetMatchIndex + 1 == targetIndices.Length) break;
                    }

                    lastCurrentMatchIndex++;
                    lastTargetMatchIndex++;
                }
            }
        }


        protected static int DetermineControlLoopIndex(StatementStack[] runningStacks, LoopStack contentControlLoop)
        {
            int lastCurrentMatchIndex;
            // Returns runningStacks.Length when the control loop is not in the array.
            for (lastCurrentMatchIndex = 0; lastCurrentMatchIndex < runningStacks.Length; lastCurrentMatchIndex++)
            {
                if (runningStacks[lastCurrentMatchIndex] is LoopStack loopSeek && loopSeek == contentControlLoop) break;
            }

            return lastCurrentMatchIndex;
        }

        public IScriptEngineCommand GetPartialCommand(int regionIndexCurrentLookup)
        {
            PlayRegionContentCommand command = null;
            // Produced only for lookup index 1 with at least two names, the first equal to
            // ControllingTemplateGuid ignoring case. ["playlistregion", "Intro"] yields a play
            // command for "Intro" in that first region, using TemplateIndex as its content index.
            if (SwitchToThisTemplate && regionIndexCurrentLookup == 1 && RegionList != null && RegionList.Length >= 2 &&
                String.Equals(ScriptCommandStrings.ControllingTemplateGuid,
                              RegionList[0], StringComparison.OrdinalIgnoreCase))
            {
                // The new command carries a single region name, so its own GetPartialCommand
                // returns null.
                command = new PlayRegionContentCommand
                {
                    RegionList = new[] {RegionList[0]},
                    ContentName = RegionList[1],
                    SearchType = SearchType,
                    ContentIndex = TemplateIndex
                };
            }
            return command;
        }

        protected abstract int[] GetProcedureIndices(LoopStack contentControlLoop);

       
    }


    public class AdvanceRegionContentCommand : PlayRegionCommand
    {
        protected override bool FindQualifiedContentOnly => true;
        protected override bool IsPlayCommand => false;

        public AdvanceRegionContentCommand()
        {
            RegionDoneOnNoChange = true;
        }

        protected override bool SignalDoneIfNoContent()
        {
            // Without wrapping, finding no next content ends the region.
            return !CanWrap;
        }

        protected override int[] GetProcedureIndices(LoopStack contentControlLoop)
        {
            // Falls back to the control loop when no format loop is found; the chosen loop
            // computes the next index path under the control loop.
            var lastCallFromFormatLoop = Stack._ActionStack.FindLastFormatLoop() ?? contentControlLoop;
            return lastCallFromFormatLoop?.AdvanceContentIndex(CanWrap, FindQualifiedContentOnly, contentControlLoop);
        }

        protected override bool DoneBasedOnNextDifferentIndex(int diffCurrentVal, int diffTargetVal)
        {
            // An advance that lands on a lower index, such as 4 to 0, counts as the region
            // finishing.
            return RegionDoneOnNoChange && diffCurrentVal > diffTargetVal;
        }
    }

    public class RewindRegionContentCommand : PlayRegionCommand
    {
        protected override bool FindQualifiedContentOnly => true;
        protected override bool IsPlayCommand => false;

        public RewindRegionContentCommand()
        {
            RegionDoneOnNoChange = true;
        }

        protected override bool SignalDoneIfNoContent()
        {
            // A rewind never ends the region for lack of content.
            return false;
        }

        protected override int[] GetProcedureIndices(LoopStack contentControlLoop)
        {
            var lastCallFromFormatLoop = Stack._ActionStack.FindLastFormatLoop() ?? contentControlLoop;
            return lastCallFromFormatLoop?.RewindContentIndex(CanWrap, FindQualifiedContentOnly, contentControlLoop);
        }

        protected override bool DoneBasedOnNextDifferentIndex(int diffCurrentVal, int diffTargetVal)
        {
            // A rewind that lands on a higher index, such as 0 to 4, counts as the region
            // finishing.
            return RegionDoneOnNoChange && diffCurrentVal < diffTargetVal;
        }
    }

    public class RestartRegionCommand : IScriptStackCommand
    {
        public string[] RegionList { get; set; }
        public RegionStack Stack { get; set; }
        public int TemplateIndex { get; set; } = ScriptCommandStrings.UnknownTemplateIndex;

        public void Process()
        {
            Stack.Restart();
        }

        public IScriptEngineCommand GetPartialCommand(int regionIndexCurrentLookup)
        {
            return null;
        }
    }

    public class StartRegionCommand : IScriptStackCommand
    {
        public string[] RegionList { get; set; }
        public RegionStack Stack { get; set; }
        public int TemplateIndex { get; set; } = ScriptCommandStrings.UnknownTemplateIndex;

        public void Process()
        {
            Stack.Start();
        }

        public IScriptEngineCommand GetPartialCommand(int regionIndexCurrentLookup)
        {
            return null;
        }
    }

    public class StopRegionCommand : IScriptStackCommand
    {
        public string[] RegionList { get; set; }
        public RegionStack Stack { get; set; }
        public int TemplateIndex { get; set; } = ScriptCommandStrings.UnknownTemplateIndex;

        public void Process()
        {
            Stack.Stop(true);
        }

        public IScriptEngineCommand GetPartialCommand(int regionIndexCurrentLookup)
        {
            return null;
        }
    }


    public class ScriptCommandHolder
    {
        private readonly DateTime _RequestTime;

        public IScriptEngineCommand Command { get; set; }

        private const double CommandTimeoutMs = 3000.0;
        public int RegionIndex { get; set; }

        /// <summary>
        /// True once 3000 ms or more have passed since construction; using UTC keeps local clock
        /// changes out of the measure.
        /// </summary>
        public bool Timedout => (DateTime.UtcNow - _RequestTime).TotalMilliseconds >= CommandTimeoutMs;

        public ScriptCommandHolder()
        {
            _RequestTime = DateTime.UtcNow;
        }
    }
}
