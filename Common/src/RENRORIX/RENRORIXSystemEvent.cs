/*
 * Wraps one subscription to a named event in a ManualResetEvent that is set when the event fires.
 * TriggerEvent has the notifier set the events of every other subscriber in the same bag.
 * TriggerLocalEvent sets only this one. The finalizer removes the subscription from its bag.
 */
using Common.DataManagement;
using RENRORIX.Contracts;
using System;
using System.Threading;

namespace RENRORIX
{
	public class RENRORIXSystemEvent : IMCPSystemEvent
	{
		#region private variables

		protected static int _ObjectCounter = 0;

		protected int _ObjectID;

		protected RENRORIXSystemEventNotify _ParentNotify;

		protected RENRORIXEventBag _ParentBag;

		protected ManualResetEvent _Event = new ManualResetEvent(false);

		protected static object _Lock = new object();
		#endregion

		#region public properties

		public RENRORIXSystemEvent(RENRORIXSystemEventNotify parentNotify, RENRORIXEventBag parentBag)
		{
			if (parentNotify == null) throw new ArgumentException("Parent notify cannot be null.");

			if (parentBag == null) throw new ArgumentException("Parent bag cannot be null.");

			_ParentNotify = parentNotify;
			_ParentBag = parentBag;

			// The counter is static and shared across threads. The lock makes each ObjectID
			// unique, starting at 1, so it can serve as the bag's key.
			lock (_Lock)
			{
				_ObjectCounter++;
				_ObjectID = _ObjectCounter;
			}
		}

		public int ObjectID
		{
			get
			{
				return _ObjectID;
			}
		}
		
		public ManualResetEvent Event
		{
			get
			{
				return _Event;
			}
		}

		#endregion

		#region public methods

		public void TriggerEvent()
		{
			_ParentNotify.TriggerPeerEvent(_ParentBag, this);
		}

		public void TriggerLocalEvent()
		{
			_Event.Set();
		}
		#endregion

		public int TotalSubscribers
		{
			get
			{
				return _ParentBag.Count;
			}
		}

		~RENRORIXSystemEvent()
		{
			// Dropping the last entry makes the notifier remove the whole bag.
			_ParentNotify.RemoveChildEvent(_ParentBag, this);
		}
	}
}
