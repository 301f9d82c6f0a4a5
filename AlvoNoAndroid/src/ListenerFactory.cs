using System;
using System.Collections.Generic;
using System.Threading;
using CommonShared;
using Lidgren.Network;

namespace AlvoNo
{
	/// <summary>
	/// Shares one started NetServer per AppIdentifier, compared without case, with a static
	/// reference count.
	/// </summary>
	public class ListenerFactory
	{
		public NetServer Listener
		{
			get
			{
				return _Listener;
			}
		}

		protected static List<NetServer> _listeners = new List<NetServer>();
		protected static Dictionary<String, Int32> _ReferenceCount = new Dictionary<String, Int32>();

		NetServer _Listener;

		public ListenerFactory(NetPeerConfiguration config, SendOrPostCallback callback)
		{
			Boolean found = false;

			// A reused server also gets the callback passed here registered.
			foreach(NetServer netServer in _listeners)
			{
				//if the listener has a parameter that matches our constructor variable, we can make it our _Listener member variable so that users can address it.  
				//Increment Reference on the static reference dictionary for this app identifier
				//if the app identifier cannot be found on the static listener's configuration, we will have to create one later
				if(String.Compare(netServer.Configuration.AppIdentifier, config.AppIdentifier, StringComparison.OrdinalIgnoreCase) == 0)
				{
					found = true;
					_Listener = netServer;
					_Listener.RegisterReceivedCallback(callback);

					Int32 refCnt = 0;
					_ReferenceCount.TryGetValue(config.AppIdentifier,out refCnt);

					refCnt++;

					_ReferenceCount.Remove(config.AppIdentifier);
					_ReferenceCount.Add(config.AppIdentifier, refCnt);

					break;
				}
			}


			//if we did not find a matching app id in the static list of listeners, we need to add a new entry in the dictionary with a ref count of 1 and then start collecting the network listener
			if(!found)
			{
				NetServer listener = new NetServer(config);
				_Listener = listener;
				// Started before the callback is registered, so messages arriving in between are
				// only queued, not signalled.
				_Listener.Start();

				_Listener.RegisterReceivedCallback(callback);

				_listeners.Add(listener);

				_ReferenceCount.Add(config.AppIdentifier, 1);
			}
		}

		/// Decrements the reference count for this network listener, removing the listener parameter from the static list container, and destroying the static listener resource if there are no more references
		public void RemoveListener(String appIdentifier, SendOrPostCallback callback)
		{
			Int32 index = 0;
			Boolean found = false;

			//Find the index we are referring to in the static list
			for(index = 0; index <= _listeners.Count -1; ++index)
			{
				if(String.Compare(_listeners[index].Configuration.AppIdentifier, appIdentifier, StringComparison.OrdinalIgnoreCase) == 0)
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
					Int32 refCnt = 0;
					_ReferenceCount.TryGetValue(appIdentifier, out refCnt);
					_listeners[index].UnregisterReceivedCallback(callback);

					if(refCnt > 0)
					{
						refCnt--;
						_ReferenceCount.Remove(appIdentifier);
						_ReferenceCount.Add(appIdentifier, refCnt);
					}

					if(refCnt <= 0)
					{
						// After shutdown the entry is removed, so the next constructor with this
						// identifier starts a fresh server.
						_listeners[index].Shutdown("Shutdown: " + appIdentifier);

						_listeners.RemoveAt(index);
						_ReferenceCount.Remove(appIdentifier);
					}
				}
				catch(Exception ex)
				{
					Logging.Logger.Error("Exception thrown trying to remove a NetworkListener from static list of listeners", ex);
				}
			}
		}

	}
}
