/*
 * Groups system events so a thread can wait until any of their ManualResetEvent handles is set,
 * and can reset them all. The Add overloads change the event list under _EventLock and drop the
 * cached handle array. WaitAny rebuilds that array on first use after a change, and ResetAll
 * resets the array or, before it exists, each event's handle directly.
 */
using System.Collections.Generic;
using System.Threading;
using CommonShared;
using RENRORIX.Contracts;

namespace Common.Engine
{
    public class RENRORIXSystemEventCollection : IMCPSystemEventCollection
    {
        /// <summary>
        /// The list constructor and the list overload of Add keep the caller's list itself, so
        /// later changes to that list show here without clearing the cached handles.
        /// </summary>
        private List<IMCPSystemEvent> _Events;

        /// <summary>
        /// Cached handles of the non-null events, in list order; null means the array must be
        /// rebuilt.
        /// </summary>
        private ManualResetEvent[] _ManualResetEvents;

        public RENRORIXSystemEventCollection(List<IMCPSystemEvent> events)
        {
            _Events = events;
        }

        private readonly object _EventLock = new object();
        public RENRORIXSystemEventCollection()
        {
            _Events = new List<IMCPSystemEvent>();
        }

        /// <summary>
        /// Copies the other collection's events into a new list, so later changes to either list
        /// stay separate.
        /// </summary>
        public RENRORIXSystemEventCollection(IMCPSystemEventCollection eventCollection)
        {
            _Events = new List<IMCPSystemEvent>();
            if (eventCollection.Events.Count == 0)
            {
                return;
            }
            _Events.AddRange(eventCollection.Events);
        }

        //Appends the events of an IMCPSystemEventCollection to the current event list
        public void Add(IMCPSystemEventCollection eventCollection)
        {
            if (eventCollection == null)
            {
                throw new System.ArgumentException("The RENRORIXSystemEventCollection parameter cannot be null");
            }
            if (_Events == null)
            {
                _Events = new List<IMCPSystemEvent>();
            }

            lock (_EventLock)
            {
                _Events.AddRange(eventCollection.Events);
                _ManualResetEvents = null;
            }
        }

        /// <summary>
        /// Clears the current event array and rebuilds it from a list of IMCPSystemEvent
        /// </summary>
        /// <param name="events"></param>
        public void Add(List<IMCPSystemEvent> events)
        {
            if (events == null)
            {
                throw new System.ArgumentException("The system event list parameter cannot be null");
            }

            lock (_EventLock)
            {
                // The caller's list is kept, not copied, and replaces the current events instead
                // of being appended.
                _Events = events;
                _ManualResetEvents = null;
            }
        }

        public void Add(IMCPSystemEvent renrorixEvent)
        {
            if (renrorixEvent == null)
            {
                throw new System.ArgumentException("The IMCPSystemEvent parameter cannot be null");
            }
            if (_Events == null)
            {
                _Events = new List<IMCPSystemEvent>();
            }

            lock (_EventLock)
            {
                _Events.Add(renrorixEvent);
                _ManualResetEvents = null;
            }
        }

        public List<IMCPSystemEvent> Events
        {
            get { return _Events; }
        }

        /// <summary>
        /// Returns WaitHandle.WaitTimeout at once when there are no events. The lock is held for
        /// the whole wait, so Add and ResetAll calls from other threads block until it ends, for up
        /// to timeOutMs. Null events are left out of the handle array, so positions in it can
        /// differ from those in Events.
        /// </summary>
        public int WaitAny(int timeOutMs)
        {
            lock (_EventLock)
            {
                if (_Events == null || _Events.Count == 0)
                    return WaitHandle.WaitTimeout;

                if (_ManualResetEvents == null)
                {
                    List<ManualResetEvent> handles = new List<ManualResetEvent>();
                    foreach (IMCPSystemEvent systemEvent in _Events)
                    {
                        if (systemEvent != null)
                        {
                            handles.Add(systemEvent.Event);
                        }
                    }
                    _ManualResetEvents = handles.ToArray();
                }

                return MiscUtilityFunctions.WaitHandle_WaitAny(_ManualResetEvents, timeOutMs);
            }
        }
        /// <summary>
        /// Resets each handle so that a following WaitAny waits for a new Set; it uses the cached
        /// array when WaitAny has built one.
        /// </summary>
        public void ResetAll()
        {
            //Locking
            lock (_EventLock)
            {
                //If there isn't already a list of mre's created for these events
                if (_ManualResetEvents == null)
                {
                    if (_Events == null)
                    {
                        return;
                    }

                    foreach (IMCPSystemEvent systemEvent in _Events)
                    {
                        systemEvent.Event.Reset();
                    }
                    return;
                }

                //If a list of ManualResetEvents has been set then just reset them.
                foreach (ManualResetEvent handle in _ManualResetEvents)
                {
                    handle.Reset();
                }
            }
        }
    }
}
