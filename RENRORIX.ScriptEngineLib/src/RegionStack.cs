/*
 * Runs one script region and its child regions on every update. RunCommandsTillBlock drains the
 * queued commands, re-checks qualification when asked, steps the alternative path and the action
 * stack, and then runs each child stack held by _CreateObjects. It resets any child that ends or
 * reports a major error. NotifyCommand routes a command along the region names in its RegionList,
 * and parks it in _CommandsForNotCreatedYet while the target stack does not exist yet;
 * ProcessCommands retries it on each update. Engine events reach ProcessEvent, which can replace
 * the action stack with an event block. Reset rebuilds all per-run state and tells the parent
 * stack.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using log4net;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using RENRORIX.ScriptEngineLib.AlternativePaths;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.ScriptEngineLib.Instructions;
using RENRORIX.ScriptEngineLib.StatementStacks;

#endregion

namespace RENRORIX.ScriptEngineLib
{
    public class RegionStack : IDisposable, IContentItemNotify
    {
        /// <summary>
        /// Null for a top-level stack. It receives commands this stack cannot route, the reset
        /// notice from Reset, and the no-more-items notice.
        /// </summary>
        private RegionStack _ParentScriptStack;
        public log4net.ILog Log { get; protected set; }

        public ScriptRegion _Region;
        public ScriptEngine _ScriptEngine;
        /// <summary>
        /// While false, RunCommandsTillBlock returns ScriptWaiting and events are ignored. Start
        /// and restart commands wait in _NotRunningCommands until they run.
        /// </summary>
        public bool RegionRunning = true;

        public IContentItem ParentPanel;
        public ScriptCreateObjects _CreateObjects;

        public ActionStack _ActionStack;
        internal AlternativeActionPath AltActionPath;

        public ConstructorData Constructor;

        /// <summary>
        /// ProcessCommands runs these only when no constructor is running.
        /// </summary>
        private ConcurrentQueue<IScriptEngineCommand> _Commands;
        /// <summary>
        /// Drained first by ProcessCommands, even while a constructor is running, so start and
        /// restart requests are not held back.
        /// </summary>
        private ConcurrentQueue<IScriptEngineCommand> _NotRunningCommands;
        /// <summary>
        /// Holds commands whose target child stack did not exist yet, with the RegionList position
        /// reached. They are retried on each update.
        /// </summary>
        private ConcurrentQueue<ScriptCommandHolder> _CommandsForNotCreatedYet;

        /// <summary>
        /// Set by StartErrorBlock and cleared only by Reset. While set, ErrorSinceLastUpdate is
        /// false, so the ERROR block is not restarted, and child stacks are not run.
        /// </summary>
        public bool RunningError;
        private List<string> _MajorErrorList;
        public bool MajorErrorEncountered;

        public int CountWaitingOnThisDone
        {get;set;}

        protected bool PauseRegion;
        public bool Qualified
        { get; set; }

        public bool PlayedAtLeastOneContent;
        public bool SignalledRegionDone, SignalledInfiniteWait;

        private bool _RegionRanOnce; 

        public GameTime LastGameTime{get;set;}
        
        public bool CheckQualifications
        { get; set; }

        /// <summary>
        /// True once this region has run once, and all child regions have run once. A region
        /// stopped by a command has not run: a wait on it (a template's on its sequence region)
        /// goes on until it is started again and runs. The setter only latches to true; Reset is
        /// the only thing that clears it.
        /// </summary>
        public bool RunOnceDone
        {
            get
            {
                return _RegionRanOnce && _CreateObjects.AllRegionRunOnce();
            }
            set
            {
                // Latches: assigning false keeps an earlier true.
                _RegionRanOnce = _RegionRanOnce || value;
            }
        }

        public bool DoneTransition
        {
            get
            {
                // With no panel, the transition counts as done.
                bool retVal = true;
                if (ParentPanel != null)
                {
                    retVal = ParentPanel.DoneTransition;
                }
                return retVal;
            }
        }
        
        public RegionStack(RegionStack parentScriptStack, ScriptRegion region, ScriptEngine scriptEngine)
        {
            _ParentScriptStack = parentScriptStack;
            _Region = region;
            _ScriptEngine = scriptEngine;
            // Log must be set before Reset runs. Reset(false) skips only the logging, so building
            // a stack also notifies the parent through ChildStackReset.
            Log = scriptEngine.Log;
            Reset(false);
        }

        public void Reset(bool logReset = true)
        {
            if (logReset)
            {
                Log.DebugFormat("........................................... Reset {0} ({1})...........................", _Region.Name, _Region.FriendlyName);
                Log.InfoFormat("Resetting region {0}", _Region.Name);
            }
            // The action stack, alternative path and constructor data are reused and reset.
            // _CreateObjects and the three command queues are rebuilt, so commands still pending
            // are dropped.
            if(_ActionStack == null)
            {
                _ActionStack = new ActionStack(this);
            }
            else
            { 
                _ActionStack.Reset();
            }

            if (AltActionPath == null)
            {
                AltActionPath = new AlternativeActionPath(this);
            }           
            else
            {
                AltActionPath.Reset();
            }
            // Assigned after both objects exist, so the action stack always points at the current
            // alternative path.
            _ActionStack.AltActionPath = AltActionPath;

            if(Constructor == null)
            {
                Constructor = new ConstructorData();
            }
            else
            {
                Constructor.Reset();
            }
            if(_CreateObjects != null)
            {
                // Child stacks and created objects are disposed, not reused.
                _CreateObjects.Dispose();
            }
            _CreateObjects = new ScriptCreateObjects(this);

            _Commands = new ConcurrentQueue<IScriptEngineCommand>();
            _NotRunningCommands = new ConcurrentQueue<IScriptEngineCommand>();
            _CommandsForNotCreatedYet = new ConcurrentQueue<ScriptCommandHolder>();
            
            _MajorErrorList = new List<string>();
            MajorErrorEncountered = false;
            CountWaitingOnThisDone = 0;

            Qualified = true;
            PauseRegion = false;
            RegionRunning = true;
            RunningError = false;
            MajorErrorEncountered = false;
            PlayedAtLeastOneContent = false;
            SignalledRegionDone = false;
            SignalledInfiniteWait = false;
            _RegionRanOnce = false;
            CheckQualifications = true;
            CountWaitingOnThisDone = 0;
            
            //Reset the parent
            if(_ParentScriptStack != null)
            {
                // Lets a ScriptWaitStack at the top of the parent's action stack react to this
                // child restarting.
                _ParentScriptStack.ChildStackReset(this);
            }

            // Pushed last, so the first step after any reset runs the startup stack.
            _ActionStack.Push(new StartupStack(this));
        }

        //Called when parent is running waitstack and is reset
        private void ChildStackReset(RegionStack regionStack)
        {
            // Only the top of the stack is checked. A wait stack lower down is not told.
            if (_ActionStack.Any())
            {
                ScriptWaitStack sws = _ActionStack.Peek() as ScriptWaitStack;
                if(sws != null) 
                {
                    sws.RegionSignaledReset(regionStack);
                }
            }
        }

        public void ContentItemNameAdded(IContentItem obj)
        {
            if (_CreateObjects != null)
            {
                _CreateObjects.ContentItemNameAdded(obj);
            }
        }

        public void ContentItemNameRemoved(IContentItem obj)
        {
            if (_CreateObjects != null)
            {
                _CreateObjects.ContentItemNameRemoved(obj);
            }
        }

        public void DestroyContentItem(string name)
        {
            if (_CreateObjects != null)
            {
                _CreateObjects.DestroyContentItem(name);
            }
        }
        
        public void TriggerEvents(ConcurrentBag<IScriptEventData> eventCollection)
        {
            // LocalNotify is set to this stack, so LOCAL-scope events in the collection are
            // handled only by this stack in ProcessEvent. GLOBAL and RPC events reach any region
            // that lists them.
            _ScriptEngine.TriggerEvents(new ScriptEventHelper()
            {
                EventCollection = eventCollection,
                LocalNotify = this
            });
        }

        public void ReportMajorError(string errorMessage)
        {
            _MajorErrorList.Add(errorMessage);
            MajorErrorEncountered = true;
        }

        public string[] GetMajorErrors()
        {
            // Returns null, not an empty array, when no major error was reported.
            string[] retVal = null;
            if(MajorErrorEncountered)
            {
                retVal = _MajorErrorList.ToArray(); 
            }
            return retVal;
        }

        public bool ErrorSinceLastUpdate()
        {
            // True only after a report and before StartErrorBlock sets RunningError. Later reports
            // therefore do not restart the error block.
            return MajorErrorEncountered && !RunningError; 
        }

        public ScriptRunResults RunCommandsTillBlock(GameTime gametime)
        {
            if (PauseRegion)
            {
                // A paused region processes no commands and does not update LastGameTime.
                return ScriptRunResults.ScriptWaiting;
            }

            LastGameTime = gametime;
            // Commands run before the RegionRunning check, because that is how a stopped region
            // receives its start command.
            ProcessCommands();
            if (CheckQualifications)
            {
                // EvalutateQualifications clears the flag, so this runs once per request (see
                // DoneSoClearForceQualify).
                EvalutateQualifications();
            }
            if (!RegionRunning || !Qualified)
            {
                return ScriptRunResults.ScriptWaiting;
            }
            ScriptRunResults retVal = RunLocalStacks();

            // Children run only while this stack is neither ended nor in error handling.
            if(retVal != ScriptRunResults.ScriptMajorError && retVal != ScriptRunResults.ScriptEnd && !RunningError)
            {
                foreach(KeyValuePair<string,RegionStack> kvp in _CreateObjects._RegionStackList)
                {
                    ScriptRunResults srr = kvp.Value.RunCommandsTillBlock(gametime);
                    if(srr == ScriptRunResults.ScriptMajorError || srr == ScriptRunResults.ScriptEnd)
                    {
                        // A finished or failed child is reset in place, so it starts again from
                        // its startup stack on a later update.
                        kvp.Value.Reset(true);
                    }
                }
            }

            return retVal;
        }

        private ScriptRunResults RunLocalStacks()
        {
            // Caps the ScriptNextBlock chain. With the post-decrement test, the loop runs at most
            // 51 steps in one update: one first step plus 50 passing checks.
            int maxCount = 50;
            ScriptRunResults retVal;
            if (ErrorSinceLastUpdate())
            {
                retVal = StartErrorBlock();
            }
            else
            {
                // The alternative path gets one step before the action stack on every update.
                AltActionPath.Step();
                do
                {
                    retVal = _ActionStack.Step();

                    if (retVal == ScriptRunResults.ScriptMajorError && !RunningError)
                    {
                        retVal = StartErrorBlock();
                    }

                    // When a step adds an alternative-path element, that element is stepped at
                    // once and the loop stops, returning the last step's result.
                    if (AltActionPath.ElementAdded)
                    {
                        AltActionPath.Step();
                        break;
                    }
                } while (retVal == ScriptRunResults.ScriptNextBlock && maxCount-- > 0);
            }

            return retVal;
        }

        /// <summary>
        /// Clears the action stack and leaves constructor mode. If the region has an ERROR block,
        /// that block is queued and ScriptWaiting is returned. Otherwise ScriptMajorError is
        /// returned, which makes the parent reset this stack. RunningError stays set until Reset.
        /// </summary>
        private ScriptRunResults StartErrorBlock()
        {
            ScriptRunResults retVal = ScriptRunResults.ScriptMajorError;
            Constructor.RunningConstructor = false;
            RunningError = true;
            _ActionStack.Reset();
            BlockInstruction errorBlockInstr = _Region.FindBlock("ERROR");

            if(errorBlockInstr != null)
            {
                _ActionStack.Add(null, errorBlockInstr);
                retVal = ScriptRunResults.ScriptWaiting;
            }
            return retVal;
        }
        
        internal void ProcessEvent(ScriptEventHelper eventData)
        {
            // Children of a stopped region get no events either, because _CreateObjects is reached
            // only from here.
            if(!RegionRunning)
                return;

            ProcessEvent(eventData, this);
            _CreateObjects.ProcessEvent(eventData);
        }
        /// <summary>
        /// myStack is compared with LocalNotify so that LOCAL events are handled only by the stack
        /// that raised them. RPC events are treated as GLOBAL. Event names are upper-cased before
        /// each lookup.
        /// </summary>
        internal void ProcessEvent(ScriptEventHelper eventData, RegionStack myStack)
        {
            if(_Region.GlobalEventList.Count == 0 && _Region.LocalEventList.Count == 0)
            {
                return;
            }

            foreach(IScriptEventData info in eventData.EventCollection)
            {
                if( info.Scope == ScopeType.GLOBAL || info.Scope == ScopeType.RPC)
                {
                    EventInstruction eventInstr;
                    if (_Region.GlobalEventList.TryGetValue(info.Name.ToUpper(), out eventInstr))
                    {
                        ProcessEvent(eventInstr);
                    }
                }
                else if( info.Scope == ScopeType.LOCAL && myStack == eventData.LocalNotify)
                {
                    EventInstruction eventInstr;
                    if(_Region.LocalEventList.TryGetValue(info.Name.ToUpper(), out eventInstr))
                    {
                        ProcessEvent(eventInstr);
                    }
                }
            }
        }

        private void ProcessEvent(EventInstruction eventInstruct)
        {
            if(eventInstruct == null)
            {
                return;
            }
            // An event whose block name is not found in the region is ignored.
            BlockInstruction block = _Region.FindBlock(eventInstruct.BlockName);
            if(block != null)
            {
                bool process = false;
                // The event runs only if its Priority is not greater than CurrentStackPriority.
                // For example, at priority 5 an event of priority 3 runs and sets the priority to
                // 3. After that, an event of priority 4 is ignored while that priority holds.
                if(_ActionStack.CurrentStackPriority >= eventInstruct.Priority)
                {
                    process = true;
                    // A Threshold event whose block is already the base statement is skipped, so
                    // it does not restart itself.
                    if(_ActionStack.BaseStatement != null && _ActionStack.BaseStatement == block 
                        && eventInstruct.TrigType == EventInstruction.TriggerType.Threshold)
                    {
                        process = false;
                    }
                }
                
                if(process)
                {
                    _ActionStack.Reset();
                    _ActionStack.CurrentStackPriority = eventInstruct.Priority;
                    _ActionStack.Add(null, block);
                }
            }
        }

        #region Dispose

        /// <summary>
        /// Tears down the stacks, the created objects and the owned ParentPanel, then drops
        /// references. Any exception during teardown is caught and ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _ActionStack.Reset();
                AltActionPath.Reset();
                Constructor.Dispose();
                _CreateObjects?.Dispose();
                _CreateObjects = null;
                if (ParentPanel != null)
                {
                    ParentPanel.Dispose();
                    ParentPanel = null;
                }
                _ParentScriptStack = null;
                _Region = null;
                _ScriptEngine = null;
                Log = null;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Qualification Evaluating

        public void EvalutateQualifications()
        {
            // Cleared first, so a qualification check is requested again only through
            // DoneSoClearForceQualify.
            CheckQualifications = false;
            if(!RegionRunning)
            {
                return;
            }
            bool curQualification;
            curQualification = _Region.RegionInitializeInstruction.QualifiedCmd(ParentPanel?.Variables);
            // Reset sets Qualified to true, so the new value is assigned after it. For example,
            // true turning false goes through Reset and then Qualified = false, and
            // RunCommandsTillBlock then returns ScriptWaiting.
            if(curQualification != Qualified)
            {
                Reset();
                Qualified = curQualification;
            }
            if (Qualified)
            {
                bool keepEvaluating = true;
                // Each pass pops at most one statement stack, so this repeats until a pass pops
                // none.
                while (keepEvaluating)
                {
                    keepEvaluating = EvalStackQualifications();
                }
                _CreateObjects.EvalChildQualifications();
            }
        }

        /// <summary>
        /// Walks the action stack in enumeration order and stops at the first forced-run stack,
        /// which leaves it and later stacks unchecked. It pops the first stack that fails its
        /// qualification, clears the played-content flag up the parent chain, and returns true.
        /// </summary>
        private bool EvalStackQualifications()
        {
            bool retVal = false;
            foreach (StatementStack curStack in _ActionStack)
            {
                if (curStack.IsForcedRun())
                {
                    break;
                }
                if (!curStack.EvalutateQualifications())
                {
                     _ActionStack.Pop(curStack);
                    retVal = true;
                    break;
                }
            }
            if (retVal)
            {
                NoMoreItemsToPlay();
            }
            return retVal;
        }

        public void DoneSoClearForceQualify()
        {
            CheckQualifications = true;
        }

        #endregion

        #region Stop/Start/Pause

        public void Stop(bool done = false)
        {
            if(!RegionRunning)
            {
                return;
            }
            // Reset comes before clearing RegionRunning, because Reset sets RegionRunning to true.
            // A stopped region is therefore already reset when it is started again.
            Reset();
            RegionRunning = false;
            SetPanelVisibleState(false);
            if(done)
            {
                // Child regions are stopped only when done is true.
                _CreateObjects.Stop();
            }
        }

        private void SetPanelVisibleState(bool visible) //Start here do restart
        {
            if (ParentPanel != null)
            {
                var values = new ConcurrentDictionary<string, IScriptAttribute>();
                IScriptAttribute atr = new ScriptAttribute();
                // bool.ToString gives "True" or "False" as the VISIBLE value.
                atr.SetAttribute("VISIBLE", visible.ToString());
                values.TryAdd("VISIBLE", atr);
                ParentPanel.Alter(values);
            }
        }

        /// <summary>
        /// Always unpauses and shows the panel, even if the region is already running. Only a
        /// stopped region also restarts its child objects.
        /// </summary>
        public void Start()
        {
            PauseRegion = false;
            SetPanelVisibleState(true);
            if (RegionRunning)
            {
                return;
            }
            RegionRunning = true;
            _CreateObjects.Start();
        }

        public void Restart()
        {
            // Stop returns early on a stopped region, so there Restart only starts it.
            Stop();
            Start();
        }

        public void Pause()
        {
            PauseRegion = true;
        }

        #endregion

        #region Notify Commands

        /// <summary>
        /// Matches the name against FormatGuid or FriendlyName, ignoring case. For a template with
        /// a known index and a ScheduledTemplateIndex panel variable, the index must also match as
        /// text: index 2 matches "2" but not "3".
        /// </summary>
        public bool EqualsCommandName(string name, int templateIndex)
        {
            bool indexVar = true;
            string tmp;
            if (_Region.Template && templateIndex != ScriptCommandStrings.UnknownTemplateIndex && ParentPanel.Variables.TryGet("ScheduledTemplateIndex", out tmp))
            {
                indexVar = templateIndex.ToString().Equals(tmp);
            }

            return indexVar && (string.Equals(name, _Region.FormatGuid, StringComparison.OrdinalIgnoreCase) || string.Equals(name, _Region.FriendlyName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// RegionList[0] names the first region on the path. If it names this stack, delivery
        /// continues from here at position 1. If it names a direct child, delivery continues at
        /// position 0. Otherwise the command goes to the parent, and a top-level stack parks it.
        /// </summary>
        public void NotifyCommand(IScriptEngineCommand cmd)
        {
            if (cmd?.RegionList == null || cmd.RegionList.Any() == false || string.IsNullOrEmpty(cmd.RegionList[0]))
            {
                //Uh oh
                Log.Error("Script engine command is invalid since no region specified.");
                return;
            }

            if (!EqualsCommandName(cmd.RegionList[0], cmd.TemplateIndex))
            {
                //Is this a template which we match FORMAT = templateIndex
                if (!_Region.Template || !Guid.Empty.ToString().Equals(cmd.RegionList[0], StringComparison.OrdinalIgnoreCase)) //Slow? better way? 
                {
                    if (_CreateObjects.LookupStackbyCommandName(cmd.RegionList[0], cmd.TemplateIndex) != null)
                    {
                        NotifyChildofCommand(cmd, 0, true);
                    }
                    else
                    {
                        if (_ParentScriptStack != null)
                        {
                                _ParentScriptStack.NotifyCommand(cmd);
                        }
                        else
                        {
                            _CommandsForNotCreatedYet.Enqueue(new ScriptCommandHolder()
                            {
                                Command = cmd,
                                RegionIndex = 0
                            });
                        }
                    }
                    return;
                }
            }

            NotifyChildofCommand(cmd, 1, true); //no since doesn't save.
        }

        public bool HasActiveContentItem()
        {
            IContentItem firstItem = _ActionStack?.GetFirstControlledContentItem();
            return firstItem != null;
        }

        /// <summary>
        /// regionIndex is the RegionList position of the next name to match below this stack. For
        /// example, with RegionList {A, B} and A's stack called at position 1, child B is found and
        /// called at position 2. That equals the length, so B handles the command. Returns false
        /// only when a retry (saveCommand false) still finds no child.
        /// </summary>
        private bool NotifyChildofCommand(IScriptEngineCommand cmd, int regionIndex, bool saveCommand)
        {
            bool retVal = false;
            
            //we at us... 
            if (regionIndex == cmd.RegionList.Length || string.IsNullOrEmpty(cmd.RegionList[regionIndex]))
            {
                // Running regions queue the command for the next ProcessCommands.
                if (RegionRunning)
                {
                    AddCommand(cmd);
                }
                else if (cmd is StartRegionCommand || cmd is RestartRegionCommand)
                {
                    _NotRunningCommands.Enqueue(cmd);
                }
                else if (StartRegionOnthisCommand(cmd))
                {
                    StartRegionCommand startCmd = new StartRegionCommand()
                    {
                        RegionList = new string[] {_Region.FormatGuid} //required explicity here
                    };
                    _NotRunningCommands.Enqueue(startCmd);

                    if (!(cmd is AdvanceRegionContentCommand))
                    {
                        PlayRegionCommand castReg = cmd as PlayRegionCommand;
                        if(castReg != null)
                        {
                            castReg.RegionDoneOnNoChange = false;
                        }
                        _CommandsForNotCreatedYet.Enqueue(new ScriptCommandHolder()
                        {
                            Command = cmd,
                            RegionIndex = regionIndex
                        }); //< This is if the content is already on?
                    }
                }
                    
                // True in every branch of this case. A command that fits none of them is dropped,
                // and the retry loop still counts it as handled.
                retVal = true;
                    
            }
            else
            {
                RegionStack childStack = _CreateObjects.LookupStackbyCommandName(cmd.RegionList[regionIndex], cmd.TemplateIndex); 

                if(childStack == null)
                {
                    // During a retry nothing is queued and false is returned, so ProcessCommands
                    // keeps the holder for the next update.
                    if (saveCommand)
                    {
                        KeepNewCommandForNotCreated(cmd, regionIndex);
                        retVal = true;
                    }
                }
                else
                { 
                    retVal = childStack.NotifyChildofCommand(cmd, regionIndex + 1, saveCommand);
                }
            }
            return retVal; 
        }

        //I don't like the hard coding of this, but need a fix for which command starts regions later
        private bool StartRegionOnthisCommand(IScriptEngineCommand cmd)
        {
            return cmd is PlayRegionContentCommand || cmd is RewindRegionContentCommand || cmd is AdvanceRegionContentCommand;
        }

        private void KeepNewCommandForNotCreated(IScriptEngineCommand cmd, int regionIndex)
        {
            // The part of the command that applies at this depth runs now. The full command is
            // parked for the missing child.
            var partCmd = cmd.GetPartialCommand(regionIndex);
            if (partCmd != null)
            {
                AddCommand(partCmd);
            }
            _CommandsForNotCreatedYet.Enqueue(new ScriptCommandHolder()
            {
                Command = cmd, RegionIndex = regionIndex
            });
        }

        public void AddCommand(IScriptEngineCommand cmd)
        {
            _Commands.Enqueue(cmd);
        }

        public void ProcessCommands()
        {
            IScriptEngineCommand cmd;
            while(_NotRunningCommands.TryDequeue(out cmd))
            {
                RunCommand(cmd);
            }

            if(Constructor.RunningConstructor)
            {
                //We don't have to falback on commands... just normal behavior since we came here due object creation so objects need to be updated.
                return; 
            }

            // Commands queued while a retried command is delivered run on the next update, because
            // the retries below come after this drain.
            while (_Commands.TryDequeue(out cmd))
            {
                RunCommand(cmd);
            }

            List<ScriptCommandHolder> backupList = null;
            ScriptCommandHolder cmdHolder;
            while (_CommandsForNotCreatedYet.TryDequeue(out cmdHolder))
            {
                // Timed-out holders are dropped. Unhandled ones are collected and re-queued after
                // the loop, so the dequeue loop ends instead of taking them again.
                if (!cmdHolder.Timedout && !NotifyChildofCommand(cmdHolder.Command, cmdHolder.RegionIndex, false))
                {
                    if (backupList == null)
                    {
                        backupList = new List<ScriptCommandHolder>();
                    }
                    backupList.Add(cmdHolder); //push back backup
                }
            }
            if (backupList != null)
            {
               foreach(var item in backupList)
                {
                    _CommandsForNotCreatedYet.Enqueue(item);
                }
            }
        }

        //Taking out try catches works better for debugging.
        private void RunCommand(IScriptEngineCommand cmd)
        {
            // Commands that are not IScriptStackCommand are ignored. Stack is bound only for the
            // duration of Process.
            IScriptStackCommand scriptCmd = cmd as IScriptStackCommand;
            if (scriptCmd != null)
            {
                scriptCmd.Stack = this;
                scriptCmd.Process();
                scriptCmd.Stack = null;
            }
        }

        //Should be called last after 
        //Should be called via Destroy
        public bool SpecialDestroyBehavior()
        {
            //Destroy on a template should kill children also but not actually destroy. 
            return _Region.Template;
        }

        public bool IsRevvedUp()
        {
            bool retVal = false;

            // Stopped or unqualified regions count as revved up. Otherwise the action stack must
            // be waiting outside constructor mode, and then the child objects decide.
            if(!RegionRunning || !Qualified)
            {
                retVal = true;
            }
            else if(!Constructor.RunningConstructor && _ActionStack.IsWaiting())
            {
                retVal = _CreateObjects.AreObjectsRevvedUp();
            }

            return retVal;
        }

        public void TransitionOutItem(IContentItem contentItem)
        {
            if(AltActionPath != null)
            {
                TransitionOutDestroyPath destroyPath = new TransitionOutDestroyPath();
                destroyPath.SetDetails(contentItem);
                // Keeps only the last pending transition-out path and adds the new one, so at most
                // two wait at once. Without an alternative path, the item is disposed immediately.
                AltActionPath.RemoveAllOfTypeButLast<TransitionOutDestroyPath>();
                AltActionPath.AddPath(destroyPath);
            }
            else
            {
                contentItem.Dispose();
            }
        }

        public void TransitionOutRegion(RegionStack rgn)
        {
            if (AltActionPath != null)
            {
                TransitionOutDestroyPath destroyPath = new TransitionOutDestroyPath();
                destroyPath.SetDetails(rgn);
                AltActionPath.RemoveAllOfTypeButLast<TransitionOutDestroyPath>();
                AltActionPath.AddPath(destroyPath);
            }
            else
            {
                rgn.Dispose();
            }
        }

        public IContentItem GetWaitingTransitionOutItem()
        {
            // Returns the first item, in path order, that still needs its transition out, or null.
            foreach(var curItem in AltActionPath)
            {
                TransitionOutDestroyPath sacWrap = curItem as TransitionOutDestroyPath;
                if(sacWrap != null)
                {
                    var cntItem = sacWrap.GetItemNeedTransition();
                    if(cntItem != null)
                    {
                        return cntItem;
                    }
                }
            }
            return null;
        }
        public void CreateObjectButNextNotTransition()
        {
            // Drops all pending transition-out paths.
            AltActionPath.RemoveAllOfType<TransitionOutDestroyPath>();
        }

        #endregion

        #region GetRunHistory

        public bool ItemPlayableOrWaitSinceStarting()
        {
            // True once something has played. It is also true while some child region has not yet
            // had time to play an item.
            var retVal = AnyItemPlayable();

            if (!retVal)
            {
                retVal = retVal || !_CreateObjects.AllRegionsHadTimeToPlayedItem();
            }

            return retVal;
        }

        public bool AnyItemPlayable()
        {
           return PlayedAtLeastOneContent || _CreateObjects.AnyRegionPlayedItem();
        }

        public bool HadTimeToPlayItems()
        {
            // Requires that this region signalled done or an infinite wait, and that every child
            // region had time to play.
            return ((SignalledInfiniteWait || SignalledRegionDone) && _CreateObjects.AllRegionsHadTimeToPlayedItem());
        }

        protected void NoMoreItemsToPlay()
        {
            PlayedAtLeastOneContent = false;
            // Clears the played-content flag on this stack and on every ancestor. Each ancestor
            // also tells its created objects.
            _ParentScriptStack?.ChildNoMoreItemsToPlay();
        }

        protected void ChildNoMoreItemsToPlay()
        {
            PlayedAtLeastOneContent = false;
            _CreateObjects.ChildSignaledNoMoreItems();
            _ParentScriptStack?.ChildNoMoreItemsToPlay();
        }

        public bool CommandsWaitingForConstruction()
        {
            return _CommandsForNotCreatedYet != null && !_CommandsForNotCreatedYet.IsEmpty;
        }

        public void RegionDoneByNoChangeOnCommand()
        {
            // Template and playlist regions are not marked done here.
            if (!_Region.Template && !_Region.Playlist)
            {
                RunOnceDone = true;
                SignalledRegionDone = true;  
            }
        }



        #endregion
    }
}
