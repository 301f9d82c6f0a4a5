/*
 * Links named system events from IMCPSystemEventNotify to the regions that subscribe to them. Each
 * name gets one SseEntry holding its subscription and its regions. The wait handles sit in an
 * array in _Entries order, rebuilt whenever entries change. GetSystemEvents polls those handles
 * without blocking and turns each signaled one into a GLOBAL script event, resetting the handle.
 * Every access to the entries takes _HandlerLock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using RENRORIX.Contracts;
using RENRORIX.Contracts.BaseClasses;

using System.Threading;

using Microsoft.Xna.Framework;

namespace RENRORIX.ScriptEngineLib
{
    class ScriptSystemEventHandler
    {
        /// <summary>
        /// One subscribed event name and the region stacks that registered for it. The same stack
        /// can be added more than once.
        /// </summary>
        public class SseEntry
        {
            public IMCPSystemEvent SystemEvent;
            public string Name;
            public List<RegionStack> Stacks = new List<RegionStack>();

            public void AddRegion(RegionStack rs)
            {
                Stacks.Add(rs);
            }

            /// <summary>
            /// Returns true when no stacks remain, which tells the caller to drop the entry.
            /// </summary>
            public bool RemoveRegion(RegionStack rs)
            {
                if(Stacks.Any())
                {
                    Stacks.Remove(rs);
                }
                return !Stacks.Any();
            }
        }

        private readonly object _HandlerLock = new object();

        private readonly IMCPSystemEventNotify _EventNotify;
        private WaitHandle[] _WaitHandleCollection;
        private List<SseEntry> _Entries = new List<SseEntry>();

        public ScriptSystemEventHandler(IMCPSystemEventNotify eventNotify)
        {
            _EventNotify = eventNotify;
        }

        //Can get empty
        public ScriptEventHelper GetSystemEvents()
        {
            ScriptEventHelper retVal = null;
            lock(_HandlerLock)
            { 
                if(AnySignaledEvent())
                {
                    retVal = new ScriptEventHelper
                    {
                         EventCollection = new ConcurrentBag<IScriptEventData>()
                    };
                    foreach (var entry in _Entries)
                    {
                        // WaitOne(0) tests the handle without blocking. Resetting it at once means
                        // each signal is reported a single time.
                        if(entry.SystemEvent.Event.WaitOne(0))
                        {
                                entry.SystemEvent.Event.Reset();
                            retVal.EventCollection.Add (new ScriptEventDataImpl(ScopeType.GLOBAL) { Name = entry.Name,
                            Scope = ScopeType.GLOBAL});
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// A zero-timeout WaitAny answers whether any handle is set. The index test also requires
        /// the index to fall within the current entry count.
        /// </summary>
        private bool AnySignaledEvent()
        {
            bool retVal = false;
            if(_WaitHandleCollection != null && _WaitHandleCollection.Any())
            {
                var index = WaitHandle.WaitAny(_WaitHandleCollection, 0);
                retVal = index != WaitHandle.WaitTimeout && index >= 0 && index < _Entries.Count;
            }
            return retVal;
        }

        public void AddRegionGlobalEvent(RegionStack rs, string eventName)
        {
            if(string.IsNullOrEmpty(eventName))
            {
                return;
            }
            bool found = false;
            lock (_HandlerLock)
            {
                foreach (var entry in _Entries)
                {
                    // Names are compared case-sensitively here but without case in
                    // TriggerGlobalEvent.
                    if (entry.Name == eventName)
                    {
                        entry.AddRegion(rs);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    SseEntry newEntry = new SseEntry()
                    {
                        Name = eventName
                    };
                    // If the subscription fails, the entry is not kept and the region gets no
                    // events for that name.
                    if (_EventNotify.Subscribe(eventName, out newEntry.SystemEvent))
                    {
                        newEntry.AddRegion(rs);
                        _Entries.Add(newEntry);
                        
                    }
                    
                    CreateHandleArray();
                }
            }
        }
        /// <summary>
        /// Signals the local subscription for the name when there is one. Otherwise the name goes
        /// straight to the event notifier, outside the lock.
        /// </summary>
        public void TriggerGlobalEvent(string eventName)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            bool found = false;
            lock (_HandlerLock)
            {
                if(_Entries.Any() && !string.IsNullOrEmpty(eventName))
                {
                    foreach (var entry in _Entries.Where(sseEntry => string.Equals(sseEntry.Name, eventName, StringComparison.OrdinalIgnoreCase)))
                    {
                        if (entry.SystemEvent != null)
                        {
                            entry.SystemEvent.TriggerEvent();
                            found = true;
                            break;
                        }
                    }
                }
            }

            if (!found)
            {
                _EventNotify.TriggerEvent(eventName); 
            }
        }

        //While holding lock
        public void RemoveAllRegionGlobalEvents(RegionStack rs)
        {
            lock (_HandlerLock)
            {
                if (_Entries.Any())
                {
                    List<SseEntry> removeList = null;
                    foreach (var entry in _Entries)
                    {
                        if (entry.RemoveRegion(rs))
                        {
                            if (removeList == null)
                            {
                                removeList = new List<SseEntry>();
                            }
                            removeList.Add(entry);
                        }
                    }

                    if (removeList != null)
                    {
                        foreach (var entRm in removeList)
                        {
                            _Entries.Remove(entRm);
                        }

                        CreateHandleArray();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the array in _Entries order and sets it to null when there are no entries.
        /// AnySignaledEvent treats null as nothing signaled.
        /// </summary>
        private void CreateHandleArray()
        {
            _WaitHandleCollection = null;
            if (_Entries.Any())
            {
                _WaitHandleCollection = new WaitHandle[_Entries.Count];
                int idx = 0;
                foreach (var entry in _Entries)
                {
                    _WaitHandleCollection[idx++] = entry.SystemEvent.Event;
                }
            }
        }

    }
}
