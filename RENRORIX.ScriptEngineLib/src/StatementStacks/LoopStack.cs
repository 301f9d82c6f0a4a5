/*
 * Runs a loop instruction's statement list repeatedly and answers navigation requests against that
 * list. Completed weighs the Count and Duration settings, the qualification check and the pass
 * counter to decide whether to restart the list or pop the stack, and holds back a pass that
 * restarts too quickly behind a short wait. The Advance and Rewind methods walk the list, reaching
 * into nested category items through temporary stacks, to build index paths from the region's
 * control loop down to a statement; the Play and Moving commands then use such paths to push real
 * stacks. Preview paths are copies of this loop moved to an index and shelved in the region's
 * alternative paths, keyed by statement index. They stay there until one is adopted, or until all
 * are cleared on the next statement run or on disposal.
 */
using System;
using System.Collections.Concurrent;
 using System.Collections.Generic;
 using System.Linq;
 using RENRORIX.ScriptEngineLib.AlternativePaths;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    public class LoopStack : ContainerStack<LoopInstruction>
    {
        /// <summary>
        /// Minimum gap in milliseconds between the starts of two passes; RunLoopAgain delays any
        /// restart that comes sooner.
        /// </summary>
        protected const double MinLoopRepeatTime = 90.0;
        /// <summary>
        /// Wait text handed to WaitInstruction.SetWait when a pass would restart too soon.
        /// </summary>
        protected const string RunawayWaitTime = "100";
        /// <summary>
        /// LoopCount result meaning the count sets no limit.
        /// </summary>
        protected const int InfiniteLoop = -1;
        protected const int InfiniteDuration = -1;
        /// <summary>
        /// Parsed durations below this are treated as never elapsing.
        /// </summary>
        protected const int MinValidDuration = 0;

        /// <summary>
        /// Passes finished so far; Completed increments it after the count check, and ResetLoop
        /// sets it back to 0.
        /// </summary>
        protected int _TimesAlreadyLooped;
        /// <summary>
        /// Start of the Duration period; set at construction and by ResetLoop, not on each pass.
        /// </summary>
        protected GameTime _LoopStartTime;
        /// <summary>
        /// Start of the latest pass; each RunLoopAgain updates it, and the runaway check measures
        /// from it.
        /// </summary>
        protected GameTime _LoopRunStartTime;
        /// <summary>
        /// Maps a statement index of this loop to the shelf name of its preview path in
        /// RgnStack.AltActionPath. It stays null until FindPreviewPath first runs, and it holds at
        /// most one preview per index.
        /// </summary>
        protected Dictionary<int, String> _ShelvedInstructionPathsDictionary;

        /// <summary>
        /// Shared by every LoopStack and only ever incremented, so each shelf name gets its own
        /// numeric suffix.
        /// </summary>
        private static int _sPreviewCount;

        public LoopStack(RegionStack regionStack, StatementStack parentStack, LoopInstruction instruct)
            : base(regionStack, parentStack, instruct)
        {
            // Copies the tick values into new GameTime objects rather than keeping LastGameTime
            // itself, so both timers start from the same moment.
            _LoopStartTime = new GameTime(new TimeSpan(RgnStack.LastGameTime.TotalGameTime.Ticks), new TimeSpan(RgnStack.LastGameTime.ElapsedGameTime.Ticks), RgnStack.LastGameTime.IsRunningSlowly);
            _LoopRunStartTime = new GameTime(new TimeSpan(RgnStack.LastGameTime.TotalGameTime.Ticks), new TimeSpan(RgnStack.LastGameTime.ElapsedGameTime.Ticks), RgnStack.LastGameTime.IsRunningSlowly);
        }

        public override IVariableContainer Variables
        {
            get
            {
                // Filled on the first read once the region has a parent panel; later reads return
                // the stored container.
                if (_Vars == null && RgnStack.ParentPanel != null)
                {
                    this._Vars = GetInstructionVariables(this.Instruction);
                }

                return _Vars;
            }
        }

        protected override StatementRunResults Completed()
        {
            StatementRunResults result;

            bool testRunAgain = false;
            // A loop is considered for another pass only if it has a Count or a Duration; with
            // neither, it pops after its first pass. Forced stacks skip the qualification check.
            var qualifiedLoop = !string.IsNullOrEmpty(Instruction.Count) || !string.IsNullOrEmpty(Instruction.Duration);
            if (qualifiedLoop && ForceQualifiedStack == false)
                qualifiedLoop = Instruction.QualifiedCmd(Variables);
            if (qualifiedLoop)
            {
                var count = LoopCount();
                // With a count of 3, the third completion stops: the counter holds the passes
                // before this one, as it is only incremented after this check.
                if (count != InfiniteLoop && _TimesAlreadyLooped + 1 >= count)
                    qualifiedLoop = false;

                // The Duration limit is checked only when the count has not already ended the
                // loop.
                if (qualifiedLoop)
                    qualifiedLoop = DurationNotElapsed();

                // When the loop would end but CheckForOtherItems is set, TestRunAgain may instead
                // restart it with its counter and timer reset.
                if (!qualifiedLoop && Instruction.CheckForOtherItems)
                    testRunAgain = qualifiedLoop = TestRunAgain();
            }

            // Counted in every case, so after a reset by TestRunAgain the counter resumes at 1.
            _TimesAlreadyLooped++;

            // An empty statement list never restarts, even when the loop still qualifies.
            if (qualifiedLoop && Instruction.ProceduralList.Any())
            {
                result = RunLoopAgain();

                if (testRunAgain)
                {
                    // After a restart chosen by TestRunAgain, a RegionDoneInstruction is also
                    // added through the region's action stack for this loop.
                    RgnStack._ActionStack.Add(this, new RegionDoneInstruction());
                }

                return result;
            }

            // Reached on a failed qualification, a reached count, an elapsed duration or an empty
            // list; popping and reporting DisposeReady ends the loop.
            PopSelf();
            return StatementRunResults.DisposeReady;
        }

        /// <summary>
        /// Finds the nearest enclosing LoopStack whose instruction has a FormatGuid, passing over
        /// other stacks and loops without one. If that loop's next qualified item wraps round to
        /// the one it is already running, this loop's timer and counter are reset and true is
        /// returned. Otherwise, or when no such ancestor exists, the result is false; only that
        /// first matching ancestor is consulted.
        /// </summary>
        private bool TestRunAgain()
        {
            bool result = false;
            for (StatementStack curStack = ParentStack; curStack != null; curStack = curStack.ParentStack)
            {
                var loopStack = curStack as LoopStack;

                if (!string.IsNullOrEmpty(loopStack?.Instruction.FormatGuid))
                {
                    result = loopStack.IsRunningOnlyQualifiedInstruction();

                    if (result == false)
                        break;

                    // Resets this loop, not the ancestor that was tested.
                    ResetLoop();
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Restarts the Duration period and the pass counter. _LoopRunStartTime is left alone, so
        /// the runaway check still measures from the previous pass.
        /// </summary>
        private void ResetLoop()
        {
            _LoopStartTime = new GameTime(new TimeSpan(RgnStack.LastGameTime.TotalGameTime.Ticks), new TimeSpan(RgnStack.LastGameTime.ElapsedGameTime.Ticks), RgnStack.LastGameTime.IsRunningSlowly);
            _TimesAlreadyLooped = 0;
        }

        /// <summary>
        /// Clears the previous pass, then measures the time since that pass started. Example:
        /// passes starting at 1000 ms and 1040 ms give 40 ms, below MinLoopRepeatTime, so no
        /// statement runs now and a wait of RunawayWaitTime goes to the controlling action stack
        /// with the parent stack. At 1200 ms the 200 ms gap lets Step run the first statement at
        /// once.
        /// </summary>
        private StatementRunResults RunLoopAgain()
        {
            RestartLoop();

            StatementRunResults results;
            TimeSpan diff = RgnStack.LastGameTime.TotalGameTime - _LoopRunStartTime.TotalGameTime;
            // Recorded before the check, so the next pass measures from now even when this pass is
            // delayed.
            _LoopRunStartTime = new GameTime(new TimeSpan(RgnStack.LastGameTime.TotalGameTime.Ticks), new TimeSpan(RgnStack.LastGameTime.ElapsedGameTime.Ticks), RgnStack.LastGameTime.IsRunningSlowly);
            if (diff.TotalMilliseconds < MinLoopRepeatTime)
            {
                StatementIndex = -1;   //  This results in no action. Regions with no waits should not use loops.
                var wait = new WaitInstruction();
                wait.SetWait(RunawayWaitTime);
                ControllingActionStack.Add(ParentStack, wait);
                results = StatementRunResults.Ready;
            }
            else
                results = Step();

            return results;
        }

        /// <summary>
        /// Resets the statement position and removes every content item and region this stack
        /// holds, so each pass starts empty.
        /// </summary>
        private void RestartLoop()
        {
            ResetStatementIndex();
            RemoveAllContentItems();
            RemoveAllRegions();
        }

        /// <summary>
        /// Turns Count into a limit. An empty Count or a negative number gives InfiniteLoop, and a
        /// number of 0 or more is used as is. Text that does not parse gives 0, which ends the loop
        /// at its first completion, just as a count of 1 would.
        /// </summary>
        protected int LoopCount()
        {
            int result = InfiniteLoop;

            if (!String.IsNullOrEmpty(Instruction.Count))
            {
                int num;
                if (Int32.TryParse(Instruction.Count, out num))
                {
                    if (num >= 0)
                    {
                        result = num;
                    }
                }
                else
                {
                    result = 0;
                }
            }

            return result;
        }
        

        protected bool DurationNotElapsed()
        {
            //  Return true if the duration for looping is not elapsed. 
            //  Return true if there is no duration
            //  Return true if the duration is an invalid value;
            //  Return false if the duration is elapsed.

            bool result = true;

            if (!String.IsNullOrEmpty(Instruction.Duration))
            {
                int milliseconds;

                if (!Variables.TryParseDuration(Instruction.Duration, out milliseconds))
                {
                    // A Duration that TryParseDuration rejects falls back to 10000 ms, so such a
                    // loop ends once 10 seconds have passed since _LoopStartTime.
                    milliseconds = 10000;
                }

                if (MinValidDuration <= milliseconds)   // lessee if our duration is still valid.
                {
                    // Measured from _LoopStartTime, which only construction and ResetLoop set, so
                    // Duration bounds the whole loop rather than one pass. Example: a Duration
                    // parsed as 5000, a start at 2000 ms and a check at 7100 ms give 5100 ≥ 5000,
                    // so the loop ends.
                    if ((RgnStack.LastGameTime.TotalGameTime - _LoopStartTime.TotalGameTime).TotalMilliseconds >= milliseconds)
                    {
                        result = false; // duration elapsed.
                    }
                }

                // else 'Duration is invalid'
            }

            return result;
        }

        /// <summary>
        /// Forced stacks count as qualified without evaluating the instruction's qualifications.
        /// </summary>
        public override bool EvalutateQualifications()
        {
            bool result = true;

            if (!IsForcedRun())
                result = Instruction.QualifiedCmd(Variables);

            return result;
        }

        /// <summary>
        /// Forcing passes down the parent chain only through instructions that have no
        /// Qualifications of their own. Example: under a forced parent, a child loop without
        /// Qualifications is forced too. A child with Qualifications is judged on them unless its
        /// own ForceQualifiedStack is set.
        /// </summary>
        public override bool IsForcedRun()
        {
            return ForceQualifiedStack || (Instruction.Qualifications == null &&
                                           ParentStack?.IsForcedRun() == true);
        }
        
        /// <summary>
        /// Returns the index path from the control loop down to the next qualifying format-loop
        /// statement, or null. The control loop searches its own list and may wrap. Any other loop
        /// searches forward without wrapping and prefixes a hit with its ancestors' indices; on a
        /// miss it hands the search to the nearest ancestor LoopStack, which continues after its
        /// own position. Example: a child under a control loop whose StatementIndex is 2 finds
        /// index 5 and returns [2, 5].
        /// </summary>
        public int[] AdvanceContentIndex(bool canWrap, bool findQualifiedContentOnly, LoopStack rgnControlLoop)
        {
            int[] result;
            if (this == rgnControlLoop)
            {
                result = IndicesOfNextStatement(StatementIndex + 1, findQualifiedContentOnly, CurrentIndexMax, canWrap, true);
            }
            else
            {
                result = IndicesOfNextStatement(StatementIndex + 1, findQualifiedContentOnly, CurrentIndexMax, false, true);
                if (result == null)
                {
                    for (StatementStack stack = ParentStack; stack != null; stack = stack.ParentStack)
                    {
                        LoopStack loop = stack as LoopStack;
                        if (loop != null)
                        {
                            result = loop.AdvanceContentIndex(canWrap, findQualifiedContentOnly, rgnControlLoop);
                            break;
                        }
                    }
                }
                else
                    AddParentIndices(rgnControlLoop, ParentStack, ref result);

            }

            return result;
        }

        /// <summary>
        /// Walks up from parent, putting each LoopStack's StatementIndex at the front of result and
        /// skipping other stack types. It stops after adding rgnControlLoop's index; if the control
        /// loop is not an ancestor, the walk goes on to the root. A null result becomes a
        /// one-element array. Example: [5] with a parent loop at 1 under a control loop at 3 gives
        /// [3, 1, 5].
        /// </summary>
        private void AddParentIndices(LoopStack rgnControlLoop, StatementStack parent, ref int[] result)
        {
            while (parent != null)
            {
                LoopStack loopStack = parent as LoopStack;
                if (loopStack != null)
                {
                    if (result != null)
                    {
                        int[] array = new int[result.Length + 1];
                        Array.Copy(result, 0, array, 1, result.Length);
                        array[0] = loopStack.StatementIndex;
                        result = array;
                    }
                    else
                        result = new int[1] {loopStack.StatementIndex};

                    if (loopStack == rgnControlLoop)
                        break;
                }

                parent = parent.ParentStack;
            }
        }

        /// <summary>
        /// Scans forward from startIndex for the first item NextInstructionHasContent accepts,
        /// returning its path, or null for an empty list or no match. maxIndex caps the scan only
        /// when it lies after startIndex and inside the list; otherwise the scan runs to the end.
        /// With wrapList, a startIndex past the end restarts at 0. A miss that reaches the end then
        /// rescans from 0 up to maxIndex, or up to startIndex when maxIndex is negative. Example: 5
        /// items, startIndex 3, maxIndex -1 and wrap scan 3 and 4, then 0 through 3.
        /// </summary>
        protected int[] IndicesOfNextStatement(int startIndex, bool mustBeQualified, int maxIndex = CurrentIndexMax, bool wrapList = false, bool formatLoopOnly = false)
        {
            if (Instruction == null || !Instruction.ProceduralList.Any())
                return null;

            if (startIndex < 0)
                startIndex = 0;
            else if (startIndex >= Instruction.ProceduralList.Count)
            {
                if (wrapList)
                    startIndex = 0;
                else
                    return null;
            }

            int num = startIndex;
            int num2 = maxIndex;

            if (startIndex >= maxIndex || maxIndex >= Instruction.ProceduralList.Count)
                num2 = Instruction.ProceduralList.Count - 1;

            int[] array = null;
            for (; num < Instruction.ProceduralList.Count && num <= num2; num++)
            {
                var item = Instruction.ProceduralList[num];

                array = NextInstructionHasContent(mustBeQualified, formatLoopOnly, item, num);
                if (array != null)
                    break;
            }
            if (array == null && wrapList && num == Instruction.ProceduralList.Count && maxIndex < Instruction.ProceduralList.Count)
            {
                if (maxIndex < 0)
                    maxIndex = startIndex;
                array = IndicesOfNextStatement(0, mustBeQualified, maxIndex, false, formatLoopOnly);
            }
            return array;
        }

        /// <summary>
        /// Accepts an item that passes QualifiedChildInstruction and, when formatLoopOnly is set,
        /// also passes IsFormatLoop. A plain item yields [next]. A CategoryInstruction is accepted
        /// only if something inside it is, and then yields next followed by the inner path.
        /// </summary>
        protected virtual int[] NextInstructionHasContent(bool mustBeQualified, bool formatLoopOnly, ScriptInstruction instruct, int next)
        {
            int[] result = null;

            if ((!formatLoopOnly || IsFormatLoop(instruct)) && QualifiedChildInstruction(mustBeQualified, instruct))
            {
                if (instruct is CategoryInstruction)
                    result = NextLoopHasContent(mustBeQualified, instruct, next);
                else
                    result = new[] {next};
            }

            return result;
        }

        /// <summary>
        /// Builds a temporary stack for the category through the controlling action stack, then
        /// searches its list from the start with formatLoopOnly on and no wrapping. The temporary
        /// stack is disposed afterwards. Example: a category at index 4 whose first match is inner
        /// index 1 gives [4, 1]. No inner match, or a stack that is not a loop, gives null.
        /// </summary>
        protected int[] NextLoopHasContent(bool mustBeQualified, ScriptInstruction instruct, int next)
        {
            int[] result = null;
            var loop = ControllingActionStack.CreateTempStack(this, instruct) as LoopStack;

            if (loop != null)
            {
                var tempResult = loop.IndicesOfNextStatement(0, mustBeQualified, CurrentIndexMax, false, true);
                if (tempResult != null && tempResult.Any())
                {
                    result = new int[tempResult.Length + 1];
                    Array.Copy(tempResult, 0, result, 1, tempResult.Length);
                    result[0] = next;
                }
            }

            loop?.Dispose();

            return result;
        }

        /// <summary>
        /// Works like AdvanceContentIndex but searches backwards from the item before
        /// StatementIndex. A miss in a child loop is handed to the nearest ancestor LoopStack,
        /// which steps back from its own position.
        /// </summary>
        public int[] RewindContentIndex(bool canWrap, bool findQualifiedContentOnly, LoopStack rgnControlLoop)
        {
            int[] result = null;

            if (this == rgnControlLoop)
            {
                result = IndicesOfPreviousStatement(StatementIndex - 1, findQualifiedContentOnly, -1, canWrap, true);
            }
            else
            {
                result = IndicesOfPreviousStatement(StatementIndex - 1, findQualifiedContentOnly, -1, false, true);
                if (result == null)
                {
                    for (StatementStack stack = ParentStack; stack != null; stack = stack.ParentStack)
                    {
                        var loop = stack as LoopStack;
                        if (loop != null)
                        {
                            result = loop.RewindContentIndex(canWrap, findQualifiedContentOnly, rgnControlLoop);
                            break;
                        }
                    }
                }
                else
                    AddParentIndices(rgnControlLoop, ParentStack, ref result);
            }
            return result;
        }

        /// <summary>
        /// Scans backwards from startIndex, clamped to the last item, down to stopIndex, or down to
        /// 0 when stopIndex is negative or not below startIndex. With wrapList, a negative
        /// startIndex restarts at the last item. A miss that passes index 0 then rescans from the
        /// last item down to stopIndex, or down to startIndex when stopIndex is negative. Example:
        /// 5 items, startIndex 1, stopIndex -1 and wrap scan 1 and 0, then 4 down to 1.
        /// </summary>
        protected int[] IndicesOfPreviousStatement(int startIndex, bool mustBeQualified, int stopIndex = -1, bool wrapList = false, bool formatLoopOnly = false)
        {
            if (Instruction == null || !Instruction.ProceduralList.Any())
                return null;

            if (startIndex >= Instruction.ProceduralList.Count)
                startIndex = Instruction.ProceduralList.Count - 1;

            if (startIndex < 0)
            {
                if (wrapList)
                    startIndex = Instruction.ProceduralList.Count - 1;
                else
                    return null;
            }

            int num = startIndex;
            int num2 = stopIndex;

            if (startIndex <= stopIndex || stopIndex < 0)
                num2 = 0;

            int[] array = null;
            for (; num >= 0 && num >= num2; num--)
            {
                var item = Instruction.ProceduralList[num];

                array = PreviousInstructionHasContent(mustBeQualified, formatLoopOnly, item, num);
                if (array != null)
                    break;
            }
            if (array == null && wrapList && num < 0 && stopIndex != 0)
            {
                if (stopIndex < 0)
                    stopIndex = startIndex;
                array = IndicesOfPreviousStatement(Instruction.ProceduralList.Count - 1, mustBeQualified, stopIndex, false, formatLoopOnly);
            }
            return array;
        }

        /// <summary>
        /// Uses the same acceptance rule as NextInstructionHasContent, but a category is searched
        /// from its last item.
        /// </summary>
        protected virtual int[] PreviousInstructionHasContent(bool mustBeQualified, bool formatLoopOnly, ScriptInstruction instruct, int next)
        {
            int[] result = null;

            if ((!formatLoopOnly || IsFormatLoop(instruct)) && QualifiedChildInstruction(mustBeQualified, instruct))
            {
                if (instruct is CategoryInstruction)
                    result = PreviousLoopHasContent(mustBeQualified, formatLoopOnly, instruct, next);
                else
                    result = new[] { next };
            }

            return result;
        }

        /// <summary>
        /// Like NextLoopHasContent, but starts at the category's last item and passes
        /// formatLoopOnly through. Example: a category at 2 whose last match is inner index 3 gives
        /// [2, 3].
        /// </summary>
        protected int[] PreviousLoopHasContent(bool mustBeQualified, bool formatLoopOnly, ScriptInstruction instruct, int next)
        {
            int[] result = null;
            
            var loop = ControllingActionStack.CreateTempStack(this, instruct) as LoopStack;

            if (loop != null)
            {
                var tempResult = loop.IndicesOfPreviousStatement(loop.Instruction.ProceduralList.Count - 1, mustBeQualified, -1, false, formatLoopOnly);
                if (tempResult != null && tempResult.Any())
                {
                    result = new int[tempResult.Length + 1];
                    Array.Copy(tempResult, 0, result, 1, tempResult.Length);
                    result[0] = next;
                }
            }

            loop?.Dispose();

            return result;
        }

        /// <summary>
        /// GetContentIndices pushes matching indices onto a Stack, which enumerates newest first,
        /// so Reverse returns them in push order. Returns null for an empty name, a missing
        /// instruction or no match.
        /// </summary>
        public int[] FindContentByName(string contentName, int contentMultiples)
        {
            Stack<int> results = new Stack<int>();
            if (!String.IsNullOrEmpty(contentName) && Instruction != null)
            {
                Instruction.GetContentIndices(contentName, ref contentMultiples, ref results);
            }
            if (!results.Any())
                return null;
            return results.Reverse().ToArray();
        }

        /// <summary>
        /// A null or empty path, or a first index past this list, is only logged. Otherwise every
        /// stack above this one is popped and the target starts. A single index runs through
        /// RunInstruction. A longer path marks its first index as current and directly pushes the
        /// instruction the full path resolves to, with no stacks for the loops in between.
        /// </summary>
        public void PlayInstructionAtIndexCommand(int[] indexArray, bool qualifiedContentOnly)
        {
            if (indexArray == null || !indexArray.Any() || indexArray[0] >= Instruction.ProceduralList.Count)
            {
                RgnStack.Log.ErrorFormat("Trying to force play an invalid instruction index of {0}", indexArray);
                return;
            }

            ControllingActionStack.PopAboveSelf(this);

            StatementStack newStack;

            if (indexArray.Length == 1)
            {
                RunInstruction(indexArray[0], out newStack);
            }
            else
            {
                StatementIndex = indexArray[0];
                ++StatementsRunCount;
                var instruct = Instruction.GetInstruction(indexArray, 0);

                newStack = ControllingActionStack.Add(this, instruct);
            }

            var newLoopStack = newStack as LoopStack;

            // When qualifiedContentOnly is false, the started loop gets ForceQualifiedStack, so it
            // runs and repeats without its qualifications being checked.
            if (newLoopStack != null)
                newLoopStack.ForceQualifiedStack = !qualifiedContentOnly;
        }

        /// <summary>
        /// Checks the path the same way as PlayInstructionAtIndexCommand but builds a real stack at
        /// each level. It runs the first index here; when that produces a LoopStack and indices
        /// remain, it repeats on that loop with the first index removed. Example: [2, 0, 3] runs
        /// index 2 here, index 0 in the loop that opened and index 3 one level deeper. A path that
        /// reaches a non-loop stack ignores the rest.
        /// </summary>
        public void MovingToIndexCommand(int[] indexArray, bool qualifiedContentOnly)
        {
            if (indexArray == null || !indexArray.Any() || indexArray[0] >= Instruction.ProceduralList.Count)
            {
                RgnStack.Log.ErrorFormat("Trying to force moving to an invalid instruction index of {0}", indexArray);
                return;
            }

            ControllingActionStack.PopAboveSelf(this);

            StatementStack newStack;
            RunInstruction(indexArray[0], out newStack);

            var newLoopStack = newStack as LoopStack;

            if (newLoopStack != null)
            {
                newLoopStack.ForceQualifiedStack = !qualifiedContentOnly;

                if (indexArray.Length > 1)
                {
                    var temp = new int [indexArray.Length - 1];
                    Array.Copy(indexArray, 1, temp, 0, indexArray.Length - 1);

                    newLoopStack.MovingToIndexCommand(temp, qualifiedContentOnly);
                }
            }
        }

        /// <summary>
        /// Compares the next qualified path from the control loop, found with wrapping, against the
        /// ancestor indices leading to this loop. The result is true when the next path is no
        /// longer and each of its entries matches, meaning the search wraps round to the item
        /// already running. Example: current [3, 1] with next [3, 1] gives true, while next [3, 2]
        /// gives false. A missing path on either side gives false.
        /// </summary>
        private bool IsRunningOnlyQualifiedInstruction()
        {
            LoopStack controlLoop = ControllingActionStack.FindContentControlLoop();
            int[] nextIndexes = AdvanceContentIndex(true, true, controlLoop);
            int[] currentIndexes = null;
            AddParentIndices(controlLoop, ParentStack, ref currentIndexes);

            bool result = false;

            if (nextIndexes            != null &&
                currentIndexes         != null &&
                nextIndexes.Length     <= currentIndexes.Length)
            {
                result = true;

                for (int i = 0; i < nextIndexes.Length; i++)
                {
                    if (nextIndexes[i]  != currentIndexes[i] )
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes this loop's shelved preview paths from the region before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            DisposePreview();

            base.Dispose(disposing);
        }

        /// <summary>
        /// A copy with the same region, parent and instruction but fresh timers, counter and shelf,
        /// so a preview can be built without touching this loop.
        /// </summary>
        public LoopStack CreateNew()
        {
            return new LoopStack(this.RgnStack, this.ParentStack, this.Instruction);
        }

        /// <summary>
        /// The first entry of _ContentItems, or null when there are none.
        /// </summary>
        public IContentItem FirstContent
        {
            get
            {
                IContentItem contentItem = null;

                if (_ContentItems != null && _ContentItems.Any())
                    contentItem = _ContentItems[0];

                return contentItem;
           }
        } 

        /// <summary>
        /// Keyed by endIndices[0], so endIndices needs at least one entry. A stored path whose
        /// content item is gone is removed and rebuilt. A new path runs a CreateNew copy of this
        /// loop on its own ActionStack, moved along endIndices by MovingToIndexCommand, and is
        /// registered in RgnStack.AltActionPath under a new shelf name. Returns null when the
        /// region has no AltActionPath.
        /// </summary>
        public PreviewContentPath GetOrCreatePreviewPath(int[] endIndices, bool findQualifiedContentOnly, out int index)
        {
            index = endIndices[0];
            PreviewContentPath path = FindPreviewPath(index);
            if (path != null && path.GetContentItem() == null)
            {
                RemovePreviewPath(index);
                path = null;
            }
            if (path == null && this.RgnStack.AltActionPath != null)
            {
                ActionStack stack = new ActionStack(this.RgnStack);
                LoopStack newLoop = this.CreateNew();
                stack.Push(newLoop);
                newLoop.MovingToIndexCommand(endIndices, findQualifiedContentOnly);
                path = new PreviewContentPath();
                // FindPreviewPath above has already created the dictionary and dropped any entry
                // for index, so the Add in CreatePreviewName never meets a duplicate key.
                string shelfName = CreatePreviewName(index);
                path.SetDetails(shelfName);
                this.RgnStack.AltActionPath.AddPath(path, stack);
            }
            return path;
        }

        /// <summary>
        /// Example: FriendlyName "Intro" with the counter reaching 7 gives "Intro7", which is
        /// recorded against index.
        /// </summary>
        private string CreatePreviewName(int index)
        {
            ++_sPreviewCount;
            string result =  this.Instruction.FriendlyName + _sPreviewCount;
            this._ShelvedInstructionPathsDictionary.Add(index, result);

            return result;
        }

        /// <summary>
        /// Looks up the shelf name recorded for statementIndex and returns the PreviewContentPath
        /// in AltActionPath with that ShelfName. An entry whose path is no longer in AltActionPath
        /// is dropped. The first call only creates the dictionary and returns null.
        /// </summary>
        public PreviewContentPath FindPreviewPath(int statementIndex)
        {
            PreviewContentPath path = null;

            if (_ShelvedInstructionPathsDictionary != null)
            {
                string shelfName;
                if (_ShelvedInstructionPathsDictionary.TryGetValue(statementIndex, out shelfName))
                {
                    foreach (IAlternativeActionPathWrapper wrapper in this.RgnStack.AltActionPath)
                    {
                        PreviewContentPath temp = wrapper as PreviewContentPath;
                        if (temp != null && string.Equals(shelfName, temp.ShelfName))
                        {
                            path = temp;
                            break;
                        }
                    }
                    if (path == null)
                        _ShelvedInstructionPathsDictionary.Remove(statementIndex);
                }
            }
            else
                _ShelvedInstructionPathsDictionary = new Dictionary<int, string>();


            return path;
        }

        /// <summary>
        /// Checks only the dictionary, not whether the path is still in AltActionPath; releaseId is
        /// a statement index.
        /// </summary>
        public bool ContainsReleaseId(int releaseId)
        {
            bool result = false;
            string shelfName;
            if (_ShelvedInstructionPathsDictionary != null && _ShelvedInstructionPathsDictionary.TryGetValue(releaseId, out shelfName))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Adopts the preview path shelved for releaseId as the running flow and returns true, or
        /// returns false when no such path exists.
        /// </summary>
        public bool ChangeStatementToPreviewPath(int releaseId)
        {
            bool result = false;
            PreviewContentPath path = FindPreviewPath(releaseId);
            if (path != null)
            {
                //  we need to set this on the statement index for the next element in the loop
                this.StatementIndex = releaseId;
                ++StatementsRunCount;
                //  go through the loop that we are releasing back to make sure that the current 
                //  running stack knows we are getting forcefully ended since there is no guarantee that 
                //  the current stack was the thing that we started since it CAN be another content item/sub loop started by that content item
                StatementStack curStack = this.ControllingActionStack.Peek();
                while (curStack != null && this != curStack)
                {
                    LoopStack  temp = curStack as LoopStack;
                    if (temp != null)
                    {
                        // Each loop between the top of the stack and this one is marked before
                        // PopAboveSelf removes it.
                        temp.OverrideSpecialCaseDestruction = true;
                    }
                    curStack = curStack.ParentStack;
                }
                //  remove all waits after our stack so that we do not have 
                //  timed stacks on the waits, we should only be waiting in the stepping
                //  so if the user created a scenario where they used post play events to 
                //  wait on the destruction of a content item where the release of paths occured, 
                //  that is a scenario where we would advance when we shouldnt be because the previous content 
                //  item ended. 
                this.ControllingActionStack.PopAboveSelf(this);
                IContentItem item = path.GetContentItem();
                //  add the alternate path stack as the stack we care about.
                this.ControllingActionStack.AddExisting(path.RunningStack);
                // The adopted item gets its IGNOREINTERACTIVITY attribute set to False.
                EnableInteractivity(item);
                result = true;
            }
            // Runs whether or not a path was found, emptying the shelf dictionary and removing
            // those paths from the region.
            ClearShelvedStack();
            return result;
        }

        /// <summary>
        /// Alters the item with a single-attribute map. Any exception is logged and not rethrown,
        /// so adopting a path does not fail because of it.
        /// </summary>
        private void EnableInteractivity(IContentItem item)
        {
            try
            {
                if (item != null)
                {
                    var temp = new ConcurrentDictionary<string, IScriptAttribute>();
                    IScriptAttribute attribute = new ScriptAttribute();
                    attribute.SetAttribute("IGNOREINTERACTIVITY", false.ToString());
                    temp.TryAdd("IGNOREINTERACTIVITY", attribute);
                    item.Alter(temp);
                }
            }
            catch (Exception ex)
            {
                RgnStack.Log.Error("Failed to Enable interactivity.", ex);
            }
        }

        /// <summary>
        /// Returns true in every case; a null item, or one without a component, is left alone.
        /// </summary>
        public bool ReleasePreviewPath(int releaseId, IContentItem item)
        {
            bool result = true;
            var comp = item?.GetComponent();

            if (comp != null)
            {
                //  we need to NOT interrupt the destruction so that if 
                //  we look at the component.RemoveComponent we need 
                //  to be back to where we were before. 

                //  item on alternative path
                comp.RemoveComponent();
            }

            return result;
        }

        /// <summary>
        /// Removes and disposes every preview path in AltActionPath with this shelf name. The paths
        /// are copied to an array first so the removals do not change the collection being
        /// enumerated.
        /// </summary>
        private void RemovedPathFromRegion(string name)
        {
            if (RgnStack?.AltActionPath != null && !String.IsNullOrEmpty(name))
            {
                var array = RgnStack.AltActionPath.ToArray();
                foreach (IAlternativeActionPathWrapper wrapper in array)
                {
                    PreviewContentPath path = wrapper as PreviewContentPath;
                    if (path != null && string.Equals(name, path.ShelfName))
                    {
                        RemovedPathFromRegion(path);
                    }
                }
            }
        }

        /// <summary>
        /// Looks the path up before removing the key, because FindPreviewPath needs the entry to
        /// find it. Returns true only when a path was found and removed.
        /// </summary>
        private bool RemovePreviewPath(int statementIndex)
        {
            bool result = false;
            if (_ShelvedInstructionPathsDictionary != null)
            {
                var path = FindPreviewPath(statementIndex);
                try
                {
                    this._ShelvedInstructionPathsDictionary.Remove(statementIndex);
                }
                catch (Exception)
                {
                }
                result = RemovedPathFromRegion(path);
            }
            return result;
        }

        /// <summary>
        /// Returns false for null; otherwise removes the path from AltActionPath and disposes it.
        /// </summary>
        private bool RemovedPathFromRegion(PreviewContentPath path)
        {
            bool result = false;
            if (path != null)
            {                
                //  remove the path so that it is not in the other items list
                RgnStack.AltActionPath.Remove(path);
                //  the path is disposed since we have already created another path and possibly already completed and destroyed 
                path.Dispose();
                result = true;

            }
            return result;
        }

        private void DisposePreview()
        {
            ClearShelvedStack();
        }

        /// <summary>
        /// Takes a snapshot and clears the dictionary before removing the paths, so the dictionary
        /// is already empty while each removal runs and later lookups find nothing.
        /// </summary>
        private void ClearShelvedStack()
        {
            if (_ShelvedInstructionPathsDictionary != null && _ShelvedInstructionPathsDictionary.Any())
            {
                //  this is used to remove the paths from the data structure, but we need to 
                //  release the stack as well so that the item is destroyed in region stack.
                KeyValuePair<int, string>[] toArray = this._ShelvedInstructionPathsDictionary.ToArray();
                this._ShelvedInstructionPathsDictionary.Clear();
                foreach (KeyValuePair<int, string> pair in toArray)
                {
                    RemovedPathFromRegion(pair.Value);
                }
            }
        }

        /// <summary>
        /// Every statement started through RunInstruction first discards this loop's shelved
        /// previews.
        /// </summary>
        protected override StatementRunResults RunInstruction(int index, out StatementStack newStack)
        {
            ClearShelvedStack();
            return base.RunInstruction(index, out newStack);
        }
    }
}
