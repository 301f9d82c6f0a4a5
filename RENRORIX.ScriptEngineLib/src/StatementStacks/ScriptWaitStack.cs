/*
 * Implements the wait statement as a small state machine that is stepped repeatedly until it pops
 * itself. The first step resolves what to wait on (a content item, a region possibly named by a
 * colon-separated path, or the parent region) and reads the duration. Later steps check whether
 * that target is done and, failing that, whether the duration has elapsed. A region being waited
 * on has its CountWaitingOnThisDone raised while registered and lowered again on reset or
 * disposal.
 */
using System;
using System.Collections.Concurrent;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    #region Script Wait

    internal class ScriptWaitStack : StatementStackBase<WaitInstruction>
    {
        /// <summary>
        /// Initial parses the instruction on the next step, WaitForRegion retries a region path
        /// whose region is still running its constructor, and WaitCompare checks completion on each
        /// step.
        /// </summary>
        protected enum State
        {
            Initial,
            WaitForRegion, 
            WaitCompare,
            WaitForParentStarted
        };

        private State _State;
        /// <summary>
        /// Snapshot of the region's game time when the statement was created; durations are
        /// measured from here.
        /// </summary>
        protected GameTime _StartTime;
        private IContentItem _WaitOnContentItem;
        private RegionStack _WaitOnRegion;
        private bool _QualifiedRegion;
        protected const int InfiniteDuration = -1;
        protected const int MinValidDuration = 0;
        /// <summary>
        /// Milliseconds; only compared when _CompareDuration is set and _InfiniteWait is not.
        /// </summary>
        private double _Duration;
        private bool _CompareDuration;
        private bool _InfiniteWait;

        public ScriptWaitStack(RegionStack regionStack, StatementStack parentStack, WaitInstruction instruct)
            : base(regionStack, parentStack, instruct)
        {
            // Copies the tick values into a new GameTime rather than keeping a reference to
            // RgnStack.LastGameTime, so the start point does not follow later changes.
            _StartTime = new GameTime(new TimeSpan(RgnStack.LastGameTime.TotalGameTime.Ticks), new TimeSpan(RgnStack.LastGameTime.ElapsedGameTime.Ticks), RgnStack.LastGameTime.IsRunningSlowly);
        }

        public override StatementRunResults Step()
        {
            // Returning Waiting keeps the statement on the stack without resolving or timing
            // anything.
            if (ControllingActionStack.Function == ActionStack.StackCollectionFunction.Preview)
            {
                return StatementRunResults.Waiting;
            }

            StatementRunResults retval;

            switch (_State)
            {
                case State.Initial:
                    retval = ParseInstruction();
                    break;

                // While the region path is still unresolved, the duration is also checked, so a
                // timeout can end the wait before the region finishes constructing.
                case State.WaitForRegion:
                    retval = ParseRegionWait();

                    if (retval == StatementRunResults.Waiting)
                    {
                        retval = CompareWaitDuration();
                    }
                    break;

                case State.WaitForParentStarted:
                    retval = ParseRegionWait();

                    if (retval == StatementRunResults.Waiting)
                    {
                        retval = CompareWaitDuration();
                    }
                    break;

                // WaitCompare lands here: check the target first, then the duration.
                default:
                    retval = CompareWait();
                    break;
            }

            return retval;
        }

        private StatementRunResults ParseInstruction()
        {
            var retval = StatementRunResults.Waiting;
            // Set before dispatch so item and resolved region waits go straight to comparison on
            // the next step; ParseRegionWait may replace it with WaitForRegion.
            _State = State.WaitCompare;

            switch (Instruction.WaitType)
            {
                case WaitInstruction.WaitObjectType.Item:
                case WaitInstruction.WaitObjectType.ItemTransition:
                    retval = ParseItemWait(retval);
                    break;

                case WaitInstruction.WaitObjectType.Region:
                case WaitInstruction.WaitObjectType.RegionTransition:
                    _QualifiedRegion = false;
                    retval = ParseRegionWait();
                    break;

                case WaitInstruction.WaitObjectType.QualifiedRegion:
                    _QualifiedRegion = true;
                    retval = ParseRegionWait();
                    break;
            }


            // The duration is parsed even when the target lookup has already ended the wait.
            ParseDuration();

            return retval;
        }

        private StatementRunResults ParseItemWait(StatementRunResults retval)
        {
            _WaitOnContentItem = RgnStack._CreateObjects.LookupItem(Instruction.WaitObjectName, true);

            // A missing item ends the wait immediately, whatever duration was given.
            if (null == _WaitOnContentItem)
            {
                RgnStack.Log.Info("Wait on content item done since no wait object.  Does not matter if duration has not expired yet.");
                PopSelf();
                retval = StatementRunResults.DisposeReady;
            }

            return retval;
        }

        private StatementRunResults ParseRegionWait()
        {
            if (string.IsNullOrEmpty(Instruction.WaitObjectName))
            {
                RgnStack.Log.Info("Wait on region done since no wait object.  Does not matter if duration has not expired yet.");
                PopSelf();
                return StatementRunResults.DisposeReady;
            }

            // The full name is tried first as a single region name.
            var destRegion = RgnStack._CreateObjects.LookupRegion(Instruction.WaitObjectName);

            if (null == destRegion)
            {
                // Fallback treats the name as a path, e.g. "A:B" looks up A among this region's
                // created objects, then B among A's. The walk stops at the first segment that
                // cannot be found, leaving destRegion at the last one resolved, which is this
                // region itself if the first segment fails.
                var regions = Instruction.WaitObjectName.Split(new[] { ':' });
                destRegion = RgnStack;
                foreach (var region in regions)
                {
                    // NULL Region
                    var anotherDest = destRegion._CreateObjects.LookupRegion(region);
                    if (null == anotherDest)
                    {
                        break;
                    }
                    destRegion = anotherDest;
                    // A region still running its constructor is not yet ready to wait on, so the
                    // whole path is resolved again on a later step.
                    if(anotherDest.Constructor.RunningConstructor)
                    {
                        _State = State.WaitForRegion;
                        return StatementRunResults.Waiting;
                    }
                }
            }

            _WaitOnRegion = destRegion;
            // Registers this statement as waiting on the region; RegionSignaledReset and Dispose
            // undo it.
            _WaitOnRegion.CountWaitingOnThisDone++;
            _State = State.WaitCompare;

            if (null != destRegion)
            {
                return StatementRunResults.Waiting;
            }
            RgnStack.Log.Info("Wait on region done since no wait object.  Does not matter if duration has not expired yet.");
            PopSelf();
            return StatementRunResults.DisposeReady;
        }

        private void ParseDuration()
        {
            // With no duration, a plain Item wait gets zero, so the elapsed-time check passes at
            // the first comparison step; every other type waits only on its target.
            if (string.IsNullOrEmpty(Instruction.Duration))
            {
                if (WaitInstruction.WaitObjectType.Item == Instruction.WaitType)
                {
                    _CompareDuration = true;
                    _Duration = MinValidDuration;
                }
                else
                {
                    _CompareDuration = false;
                }
            }
            else
            {
                _CompareDuration = true;
                int duration;
                // An unparseable duration falls back to 5000 ms.
                if (!Variables.TryParseDuration(Instruction.Duration, out duration))
                {
                    duration = 5000;
                }
                // A negative parsed value means wait forever: the duration is never checked and
                // the region stack is flagged.
                if (MinValidDuration <= duration)
                {
                    _Duration = duration;
                }
                else
                {
                    _InfiniteWait = true;
                    RgnStack.SignalledInfiniteWait = true;
                }
            }
        }

        private StatementRunResults CompareWait()
        {
            var retval = StatementRunResults.Waiting;

            switch (Instruction.WaitType)
            {
                case WaitInstruction.WaitObjectType.Item:
                    retval = CompareWaitItem(false);
                    break;

                case WaitInstruction.WaitObjectType.ItemTransition:
                    retval = CompareWaitItem(true);
                    break;

                case WaitInstruction.WaitObjectType.Region:
                case WaitInstruction.WaitObjectType.QualifiedRegion:
                    retval = CompareWaitRegion(false);
                    break;

                case WaitInstruction.WaitObjectType.RegionTransition:
                    retval = CompareWaitRegion(true);
                    break;
                
                case WaitInstruction.WaitObjectType.ParentRegion:
                    retval = ComparetWaitParent();
                    break;
            }

            // The timeout only gets a chance to end the wait when the target is not done.
            if (retval == StatementRunResults.Waiting)
            {
                retval = CompareWaitDuration();
            }

            return retval;
        }

        private StatementRunResults CompareWaitItem(bool transitionOnly)
        {
            var retval = StatementRunResults.Waiting;
            // A null item counts as done.
            var done = null == _WaitOnContentItem;
            if (null != _WaitOnContentItem)
            {
                if (transitionOnly)
                {
                    done = _WaitOnContentItem.DoneTransition;
                }
                else
                {
                    done = _WaitOnContentItem.Done;
                }
            }

            if (done)
            {
                PopSelf();
                retval = StatementRunResults.DisposeReady;
            }

            return retval;
        }

        private StatementRunResults CompareWaitRegion(bool transitionOnly)
        {
            var retval = StatementRunResults.Waiting;
            // Done at once if there is no region, or if this is a qualified-region wait and this
            // region stack is not Qualified.
            var done = null == _WaitOnRegion || _QualifiedRegion && !RgnStack.Qualified;
            if (!done && null != _WaitOnRegion)
            {
                if (transitionOnly)
                {
                    done = _WaitOnRegion.DoneTransition;
                }
                else
                {
                    done = _WaitOnRegion.RunOnceDone;
                    // A full wait also ends when RgnStack.ItemPlayableOrWaitSinceStarting returns
                    // false, even if the target has not run once.
                    if (!done && !RgnStack.ItemPlayableOrWaitSinceStarting())
                    {
                        done = true;
                    }
                }
            }

            if (done)
            {
                PopSelf();
                retval = StatementRunResults.DisposeReady;
            }

            return retval;
        }

        private StatementRunResults ComparetWaitParent()
        {
            // ParentRegion waits end once RgnStack.IsRevvedUp returns true; the duration check in
            // CompareWait may end them earlier.
            if (RgnStack.IsRevvedUp())
            {
                PopSelf();
                return StatementRunResults.DisposeReady;
            }

            return StatementRunResults.Waiting;
        }

        private StatementRunResults CompareWaitDuration()
        {
            var retval = StatementRunResults.Waiting;
            if (_CompareDuration && !_InfiniteWait)
            {
                // Example: start at 10000 ms total game time, now 12500 ms, duration 2000, gives
                // 2500 >= 2000, so the wait ends.
                if ((RgnStack.LastGameTime.TotalGameTime - _StartTime.TotalGameTime).TotalMilliseconds >= _Duration)
                {
                    PopSelf();
                    retval = StatementRunResults.DisposeReady;
                }
            }

            return retval;
        }

        /// <summary>
        /// Called when a region is reset; if it is this wait's target, the registration is dropped
        /// and the state returns to Initial, so the target is looked up again on the next step.
        /// </summary>
        public void RegionSignaledReset(RegionStack regionStack)
        {
            if (ReferenceEquals(_WaitOnRegion, regionStack))
            {
                _WaitOnRegion.CountWaitingOnThisDone--;
                // Clearing the field keeps Dispose from decrementing the count a second time.
                _WaitOnRegion = null;
                _State = State.Initial;
            }
        }

        /// <summary>
        /// Forwards the arguments to the held item as an ARGUMENTS attribute through Alter; does
        /// nothing when no item is held.
        /// </summary>
        public void PassArguments(string arguments)
        {
            if (null != _WaitOnContentItem)
            {
                var da = new ConcurrentDictionary<string, IScriptAttribute>();
                IScriptAttribute sa = new ScriptAttribute();
                sa.SetAttribute("ARGUMENTS", arguments);
                da.TryAdd("ARGUMENTS", sa);

                _WaitOnContentItem.Alter(da);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the waiting registration if it is still held.
            if (null != _WaitOnRegion)
            {
                _WaitOnRegion.CountWaitingOnThisDone--;
                _WaitOnRegion = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Always true, so this statement counts as waiting whatever its state.
        /// </summary>
        public override bool Waiting()
        {
            return true;
        }

        /// <summary>
        /// Lets a caller wait on an item it already holds: skips name lookup, rewrites the
        /// instruction's WaitType to ItemTransition and parses the duration, so with no duration
        /// given only the item's DoneTransition ends the wait.
        /// </summary>
        public void BypassNormalParsingForItemTransition(IContentItem item)
        {
            _State = State.WaitCompare;
            Instruction.WaitType = WaitInstruction.WaitObjectType.ItemTransition;
            ParseDuration();
            _WaitOnContentItem = item;
        }
    }
    #endregion


}
