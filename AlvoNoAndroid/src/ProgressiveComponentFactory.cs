using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lidgren.Network;
using CommonShared;
using RENRORIX.Contracts;

namespace AlvoNo
{
	/// <summary>
	/// Shares one receiver per multicast address, port and interface across all factory instances,
	/// counting how many callers hold each one.
	/// </summary>
	public class ProgressiveComponentFactory: IDisposable
	{
		public ProgressiveReceiverComponent ProgressiveComponent
		{
			get
			{
				return _ProgressiveComponent;
			}
		}

		public Int32 Count
		{
			get
			{
				Int32 count = 0;

				if(_ProgressiveComponents != null)
				{
					count = _ProgressiveComponents.Count;
				}

				return count;
			}
		}

		IGameScreen _AttachedScreen;
		IMCPContentMgr _ContentManager;
		ProgressiveReceiverComponent _ProgressiveComponent;

		/// <summary>
		/// Static, so every factory sees the same receivers and counts; disposing any factory nulls
		/// both for all of them.
		/// </summary>
		protected static List<ProgressiveReceiverComponent> _ProgressiveComponents = new List<ProgressiveReceiverComponent>();
		protected static Dictionary<String, UInt32> _ReferenceCount = new Dictionary<String, UInt32>();

		public ProgressiveComponentFactory(IGameScreen screen, IMCPContentMgr contentManager)
		{
			_AttachedScreen = screen;
			_ContentManager = contentManager;

			if(_ProgressiveComponents == null)
			{
				_ProgressiveComponents = new List<ProgressiveReceiverComponent>();
			}

			if(_ReferenceCount == null)
			{
				_ReferenceCount = new Dictionary<String, UInt32>();
			}
		}

		public void AddProgressiveComponent(Int32 port, IPAddress networkInterface, Single timeout, IPAddress multicastIPAddress, NetIncomingMessageType messageType)
		{
			Boolean found = false;
			String appIdentifier = multicastIPAddress.ToString() + ":" + port.ToString() + "," + networkInterface.ToString();

			foreach(ProgressiveReceiverComponent progComponent in _ProgressiveComponents)
			{
				//If the current listener is the one we are wanting to use, increment the reference counter for that listener and break
				if(String.Compare(progComponent._Config.AppIdentifier, appIdentifier, StringComparison.OrdinalIgnoreCase) == 0)
				{
					found = true;
					_ProgressiveComponent = progComponent;

					UInt32 refCnt = 0;
					_ReferenceCount.TryGetValue(appIdentifier,out refCnt);
					refCnt++;

					// Remove then Add rewrites the count; Add alone would throw because the key
					// already exists.
					_ReferenceCount.Remove(appIdentifier);
					_ReferenceCount.Add(appIdentifier, refCnt);
					break;
				}
			}

			//If we could not find the right listener, make one
			if(!found)
			{
				ProgressiveReceiverComponent progReceiver = new ProgressiveReceiverComponent(_AttachedScreen, _ContentManager, port, networkInterface, timeout, multicastIPAddress, messageType);
				_ProgressiveComponent = progReceiver;
				_ProgressiveComponents.Add(progReceiver);

				// Add throws if a count for this key outlives its receiver, for example after an
				// earlier remove failed partway.
				_ReferenceCount.Add(appIdentifier, 1);
			}
		}

		/// <summary>
		/// Only the last release disposes the receiver; earlier calls just decrement. An unknown
		/// identifier is ignored.
		/// </summary>
		public void RemoveListener(String appIdentifier)
		{
			if(_ProgressiveComponents == null)
			{
				return;
			}

			Int32 index = 0;
			Boolean found = false;

			//Find the index we are referring to in the static list
			for(index = 0; index <= _ProgressiveComponents.Count -1; ++index)
			{
				if(String.Compare(_ProgressiveComponents[index]._Config.AppIdentifier, appIdentifier, StringComparison.OrdinalIgnoreCase) == 0)
				{
					found = true;
					break;
				}
			}		 

			//If we found that index, we can decrement the reference counter for that listener.  Only if the reference count is 0 do we remove the listener from the IP port
			if(found)
			{
				try
				{
					UInt32 refCnt = 0;
					_ReferenceCount.TryGetValue(appIdentifier, out refCnt);

					if(refCnt > 0)
					{
						refCnt--;
						_ReferenceCount.Remove(appIdentifier);
						_ReferenceCount.Add(appIdentifier, refCnt);

					}

					// A missing count reads as zero, so a receiver without one is disposed on the
					// first call.
					if(refCnt <= 0)
					{
						_ProgressiveComponents[index].Dispose();

						_ProgressiveComponents.RemoveAt(index);
						_ReferenceCount.Remove(appIdentifier);
					}
				}
				catch(Exception ex)
				{
					Logging.Logger.Error("Exception thrown trying to remove a ProgressiveRecieverComponent from static list of components", ex);
				}
			}
		}

		public void Dispose()
		{
			// The receivers still registered are disposed, so their network listeners close.
			if(_ProgressiveComponents != null)
			{
				foreach(ProgressiveReceiverComponent progComponent in _ProgressiveComponents)
				{
					progComponent.Dispose();
				}
			}

			// After this, AddProgressiveComponent throws on the null list until nulls are replaced
			// by a new factory.
			_ProgressiveComponents = null;
			_ReferenceCount = null;

			System.Console.WriteLine("Disposing of Progressive component factory");
		}
	}
}
