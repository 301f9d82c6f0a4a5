using System;
using System.Collections.Generic;
using System.Text;
using RENRORIX.Contracts;
using System.Collections;
using System.Threading;

namespace RENRORIX
{
	/// <summary>
	/// Subscribers of one event name, keyed by ObjectID and held weakly so they do not stop
	/// collection.
	/// </summary>
	public class RENRORIXEventBag : SortedList<int, WeakReference>
	{
		#region private fields

		protected string _BagName = string.Empty; 
		#endregion

		public string BagName
		{
			get
			{
				return _BagName;
			}
		}

		public RENRORIXEventBag(string bagName)
		{
			if (String.IsNullOrEmpty(bagName))
			{
				throw new ArgumentException("Event Name cannot be null");
			}

			//force it to use uppercase
			bagName = bagName.ToUpper();

			_BagName = bagName;
		}
	}

	/// <summary>
	/// Registry of named events. All bag changes and walks over bags happen under _EventListLock,
	/// because finalizers remove entries from other threads.
	/// </summary>
	public class RENRORIXSystemEventNotify : IMCPSystemEventNotify
	{
		#region private fields

		protected object _EventListLock = new object();

		protected Dictionary<string, RENRORIXEventBag> _EventBagDictionary = new Dictionary<string, RENRORIXEventBag>();

		private static int _EventGCWeakReferenceCounter = 0;
		#endregion

		#region private methods

		/// <summary>
		/// Called only inside _EventListLock. A full collection every 2000 subscribe or remove
		/// calls lets dead subscribers be finalized, and their finalizers take their entries out of
		/// the bags.
		/// </summary>
		private void IncrementGCCounter()
		{
			_EventGCWeakReferenceCounter++;
			if (_EventGCWeakReferenceCounter > 1999)
			{
				//auto run the garbage collector every once and a while to clean up dangling event pointers.
				GC.Collect();
				_EventGCWeakReferenceCounter = 0;
			}
		}
		#endregion

		#region public methods

		#region IMCPSystemEventNotify members

		/// <summary>
		/// Returns false with a null event on an empty name or any exception. A new bag is created
		/// the first time a name is seen.
		/// </summary>
		public bool Subscribe(string eventName, out IMCPSystemEvent systemEvent)
		{
			try
			{
				lock (_EventListLock)
				{
					if (String.IsNullOrEmpty(eventName))
					{
						systemEvent = null;
						return false;
					}

					//force it to use uppercase
					eventName = eventName.ToUpper();
					RENRORIXEventBag eventBag = null;

					//check main collection first
					if (!_EventBagDictionary.TryGetValue(eventName, out eventBag))
					{
						eventBag = new RENRORIXEventBag(eventName);
						_EventBagDictionary.Add(eventName, eventBag);
					}

					//generate the event object
					systemEvent = new RENRORIXSystemEvent(this, eventBag);

					//add the child event reference 
					eventBag.Add(systemEvent.ObjectID, new WeakReference(systemEvent));

					//kick off the garbage collector just in case
					IncrementGCCounter();

					return true;
				}
			}
			catch (Exception)
			{
				systemEvent = null;
				return false;
			}
		}

		public int GetTotalSubscribers(string eventName)
		{
			lock (_EventListLock)
			{
				if (String.IsNullOrEmpty(eventName))
				{
					return 0;
				}

				//force it to use uppercase
				eventName = eventName.ToUpper();
				RENRORIXEventBag eventBag = null;
				//get the event
				_EventBagDictionary.TryGetValue(eventName, out eventBag);

				//if it exists return the total 
				if (eventBag != null)
				{
					//perform the notify, and return the results
					return eventBag.Count;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Triggers a system event as long as it exists
		/// </summary>
		/// <param name="eventName"></param>
		/// <returns></returns>
		public bool TriggerEvent(string eventName)
		{
			try
			{
				//early bail
				if (String.IsNullOrEmpty(eventName))
				{
					return false;
				}

				lock (_EventListLock) //critical section
				{
					//force it to use uppercase
					eventName = eventName.ToUpper();
					RENRORIXEventBag eventBag = null;
					//get the event if it exists
					if (_EventBagDictionary.TryGetValue(eventName, out eventBag))
					{
						foreach (KeyValuePair<int, WeakReference> evtRef in eventBag)
						{
							RENRORIXSystemEvent evt = (RENRORIXSystemEvent)evtRef.Value.Target;
							if (evt != null)
							{
								// Set is never reset here; waiters have to reset their own events,
								// for example with ResetEventsInList.
								evt.TriggerLocalEvent();
							}
						}
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Triggers all events except for the one of the referencing child
		/// </summary>
		/// <param name="childEvent"></param>
		/// <returns></returns>
		public bool TriggerPeerEvent(SortedList<int, WeakReference> bag, IMCPSystemEvent childEvent)
		{
			try
			{
				WeakReference childReference;

				lock (_EventListLock) //critical section
				{
					if (bag == null)
					{
						return false;
					}

					childReference = new WeakReference(childEvent);

					foreach (KeyValuePair<int, WeakReference> evtRef in bag)
					{
						if (evtRef.Key != childEvent.ObjectID)
						{
							RENRORIXSystemEvent evt = (RENRORIXSystemEvent)evtRef.Value.Target;
                            if (evt != null)
                            {
                                evt.TriggerLocalEvent();
                            }
						}
					}
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns whether the ID was in the bag. When the bag becomes empty its name is removed
		/// from the dictionary, so a later Subscribe creates a new bag.
		/// </summary>
		public bool RemoveChildEvent(RENRORIXEventBag bag, IMCPSystemEvent childEvent)
		{
			try
			{
				lock (_EventListLock)
				{
					if (bag == null)
					{
						return false;
					}

					bool found = bag.Remove(childEvent.ObjectID);

					//if this was the last event in the bag -> remove the bag.
					if (bag.Count == 0 && _EventBagDictionary.ContainsKey(bag.BagName))
					{
						_EventBagDictionary.Remove(bag.BagName);
					}

					//kick off the garbage collector just in case
					IncrementGCCounter();

					return found;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// This method returns ManualRestEvent[] that is associated with a list of systemEvents.  It is used to generate the events 
		/// that can be passed to a WaitHandle.
		/// </summary>
		/// <param name="eventList"></param>
		/// <returns>Returns null if eventList is null or empty, or returns ManualResetEvent[] that contains the events of the list</returns>
		public static ManualResetEvent[] GetManualResetEvents(List<IMCPSystemEvent> eventList)
		{
			// Null or empty input gives null rather than an empty array, so callers have to check
			// before handing it to WaitHandle.WaitAny or WaitAll.
			if (eventList == null || eventList.Count == 0)
			{
				return null;
			}

			List<ManualResetEvent> returnValues = new List<ManualResetEvent>();

			foreach (IMCPSystemEvent evt in eventList)
			{
				if (evt != null)
				{
					returnValues.Add(evt.Event);
				}
			}

			return returnValues.ToArray();
		}

		/// <summary>
		/// This method is used to reset the ManualResetEvents of the events that are in a system event list.
		/// </summary>
		/// <param name="eventList"></param>
		public static void ResetEventsInList(List<IMCPSystemEvent> eventList)
		{
			if (eventList == null || eventList.Count == 0)
			{
				return;
			}

			foreach (IMCPSystemEvent evt in eventList)
			{
                if (evt != null && evt.Event != null)
				    evt.Event.Reset();
			}
		}

		public static void ResetManualEventsInArray(ManualResetEvent[] events)
		{
			foreach(ManualResetEvent evt in events)
			{
				if (evt != null)
				{
					evt.Reset();
				}
			}
		}

		public string PrintCollection()
		{
			lock (_EventListLock)
			{
				if (_EventBagDictionary == null || _EventBagDictionary.Count <= 0)
				{
					return "System Event Notifier does not have any events.";
				}

				StringBuilder sb = new StringBuilder(2048);

				sb.AppendLine(String.Format("System Event Collection {0} events.", _EventBagDictionary.Count));

				foreach (KeyValuePair<string, RENRORIXEventBag> bag in _EventBagDictionary)
				{
					RENRORIXEventBag actualBag = bag.Value;

					sb.AppendLine(String.Format("   {0} has {1} references.", actualBag.BagName, actualBag.Count));
				}

				sb.AppendLine("-------------------------------------------------------------");

				return sb.ToString();
			}
		}
		#endregion //IMCPSystemEventNotify members

		#endregion
	}
}
