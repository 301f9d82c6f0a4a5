/*
 * Shows a screenshot of a region while its old content is torn down. Initialize marks the supplied
 * stack collection and a new running ActionStack as Destruction, then queues a script that creates
 * the screenshot item and waits. Each Step runs that script and then moves a three-state machine
 * forward: it pauses the region's main stack, resets the old stack collection one call later and
 * finally ends the path after MaxScreenShotTime. Dispose resets whatever stacks are still held,
 * and AlternativeActionPath calls it once Step returns ScriptEnd or ScriptMajorError.
 */
using RENRORIX.Contracts;
using System;
using RENRORIX.ScriptEngineLib.StatementStacks;
using RENRORIX.ScriptEngineLib.Instructions;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.AlternativePaths
{
    public class DestructionAlternativeActionPathWrapper : IAlternativeActionPathWrapper
    {
        protected static int _Counter;
        /// <summary>
        /// Each instance takes the next value of the shared counter, so the screenshot names of
        /// successive instances get distinct suffixes such as _ScreenShot1 and _ScreenShot2.
        /// </summary>
        protected int _Index = ++_Counter;
        /// <summary>
        /// Set when the object is constructed, not in Initialize, so the timeout in Step counts
        /// from construction.
        /// </summary>
        protected DateTime _StartTime = DateTime.UtcNow;
        /// <summary>
        /// In milliseconds: Step ends the path after this long, and half of it, 3000, is passed to
        /// the parent wait in the screenshot script.
        /// </summary>
        protected const int MaxScreenShotTime = 6000;
        public RegionStack RgnStack { get; protected set; }
        protected ActionStack _StackCollection;
        protected ActionStack _RunningStack;
        private TerminialState _State;

        private enum TerminialState
        {
            Initialized,
            DestroyOld,
            Waiting
        }

        public DestructionAlternativeActionPathWrapper()
        {
        }

        public void Initialize(RegionStack region, ActionStack stackCollection)
        {
            RgnStack = region;
            _State = TerminialState.Initialized;
            _StackCollection = stackCollection;
            _RunningStack = new ActionStack(RgnStack);

            // The stack collection may be null, and then only the running stack is marked.
            if (_StackCollection != null)
            {
                _StackCollection.Function = ActionStack.StackCollectionFunction.Destruction;
            }
            _RunningStack.Function = ActionStack.StackCollectionFunction.Destruction;


            CreateScreenShotScript();
        }

        protected void CreateScreenShotScript()
        {
            string screenShotName;
            BlockInstruction screenShotInstructions = new BlockInstruction();
            // store the screen layer...
            screenShotInstructions.AddInstruction(BuildCreateScreenShotInstruction(out screenShotName));
            //kick the command out so that it can run before we wait...
            screenShotInstructions.AddInstruction(new DelayInstruction());
            screenShotInstructions.AddInstruction(new DelayInstruction());
            // The wait on parent receives "3000" (MaxScreenShotTime / 2) and is followed by a
            // fixed wait of 200.
            screenShotInstructions.AddInstruction(BuildWaitScreenShotInstruction());
            screenShotInstructions.AddInstruction(BuildSafetyWaitScreenShotInstruction());
            _RunningStack.Add(null, screenShotInstructions);
        }

        protected ItemCreateInstruction BuildCreateScreenShotInstruction(out string name)
        {
            name = string.Empty;
            // Copies the region's initialize attributes into the new item, rewriting NAME and
            // DEPTH and skipping TYPE, which is set after the loop.
            ItemCreateInstruction createImage = new ItemCreateInstruction();
            //override name, translate and type attribute to take the channel issue our of the mix...
            foreach (var attribute in RgnStack._Region.RegionInitializeInstruction.Attributes)
            {
                if (attribute.Key.Equals("NAME"))
                {
                    ScriptAttribute newNameAttr = new ScriptAttribute();
                    // For a region NAME of "Main" and _Index 3 this gives "Main_ScreenShot3";
                    // without a NAME attribute the out name stays empty.
                    name = $"{attribute.Value.Value}_ScreenShot{_Index}";
                    newNameAttr.SetAttribute(attribute.Key, name);
                    createImage.TryAddAttribute("NAME", newNameAttr);
                }
                else if (attribute.Key.Equals("DEPTH"))
                {
                    float depth;
                    // Parsed with the invariant culture: "0.5" becomes 0.4, "0.15" becomes 0.05
                    // and is raised to the 0.1 floor, and an unparsable value gives 0.4.
                    if (float.TryParse(attribute.Value.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out depth))
                    {
                        depth -= 0.1f;
                        if (depth < 0.1f)
                        {
                            depth = 0.1f;
                        }
                    }
                    else
                    {
                        depth = 0.4f;
                    }

                    ScriptAttribute newDepth = new ScriptAttribute();
                    newDepth.SetAttribute(attribute.Key, depth.ToString(CultureInfo.InvariantCulture));
                    createImage.TryAddAttribute("DEPTH", newDepth);
                }
                else if (!attribute.Key.Equals("TYPE"))
                {
                    createImage.TryAddAttribute(attribute.Key, attribute.Value);
                }
            }

            // VISIBLE and TYPE are added after the copy loop; TYPE was skipped there, so no copied
            // TYPE competes with SCREENSHOT.
            ScriptAttribute visibleAttr = new ScriptAttribute();
            visibleAttr.SetAttribute("VISIBLE", true.ToString());
            createImage.TryAddAttribute("VISIBLE", visibleAttr);


            ScriptAttribute typeAttr = new ScriptAttribute();
            typeAttr.SetAttribute("TYPE", "SCREENSHOT");
            createImage.TryAddAttribute("TYPE", typeAttr);

            return createImage;
        }

        protected WaitInstruction BuildWaitScreenShotInstruction()
        {
            WaitInstruction script = new WaitInstruction();
            script.SetWaitOnParent($"{MaxScreenShotTime/2}");
            return script;
        }

        private ScriptInstruction BuildSafetyWaitScreenShotInstruction()
        {
            WaitInstruction script = new WaitInstruction();
            script.SetWait($"{200}");
            return script;
        }

        private void DelayMainStackUpdate()
        {
            // Pushes a DelayStack onto the region's main action stack; Step does this once, on its
            // first call.
            RgnStack._ActionStack.Push(new DelayStack(RgnStack, null, null));
        }

        public ScriptRunResults Step()
        {
            // The running stack is advanced on every call before the state is checked, and its
            // result is returned unless the Waiting timeout replaces it with ScriptEnd.
            ScriptRunResults status = ProcessRunningStack();
            switch (_State)
            {
                case TerminialState.Initialized:
                    DelayMainStackUpdate();
                    _State = TerminialState.DestroyOld;
                    break;
                case TerminialState.DestroyOld:
                    // One call after the delay was pushed, the old stack collection is reset and
                    // released, so Dispose does not reset it a second time.
                    _StackCollection?.Reset(); // reset the screen...
                    _StackCollection = null;
                    _State = TerminialState.Waiting;
                    break;
                case TerminialState.Waiting:
                    // Only this state ends the path by time. Until the time passes, the running
                    // stack's result, which may itself be ScriptEnd, decides.
                    if ((DateTime.UtcNow - _StartTime).TotalMilliseconds > MaxScreenShotTime)
                    {
                        status = ScriptRunResults.ScriptEnd;
                    }
                    break;
                default:
                    status = ScriptRunResults.ScriptEnd;
                    break;
            }

            return status;
        }
        
        public ScriptRunResults ProcessRunningStack()
        {
            // Count starts at 5 and is tested after each step, so the stack is stepped at most six
            // times per call, stopping at the first result other than ScriptReady.
            const int MaxStackRunTimes = 5;
            int count = MaxStackRunTimes;
            ScriptRunResults runResults;
            do
            {
                runResults = _RunningStack.Step();
            } while (count-- > 0 && runResults == ScriptRunResults.ScriptReady);

            return runResults;
        }

        public void Dispose()
        {
            // The null-conditional calls let Dispose run more than once. If a reset throws, the
            // exception is swallowed and the references are still dropped.
            try
            {
                _StackCollection?.Reset(); // reset the screen...
                _StackCollection = null;
                _RunningStack?.Reset();
                _RunningStack = null;
            }
            catch (Exception)
            {
                _StackCollection = null;
                _RunningStack = null;
            }
        }
    }
}
