/*
 * Sends named events as unconnected Lidgren string messages to a multicast group or to a list of
 * resolved addresses on one port. Callers queue names through SetEvent; Update removes finished
 * send tasks and, once none are left, starts one long-running task for the next queued name, so at
 * most one send runs at a time. The task builds the receiver endpoint list the first time it needs
 * it and reuses it afterwards, writes the event name into each message and encrypts it when asked
 * to. The constructor falls back to a default configuration if the configured one does not start,
 * and StatusCode reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using System.Net;

namespace RENRORIX.Component
{
    /// <summary>
    /// Represents a component that can pass events from processes running on a PC with one another
    /// </summary>
    public class EventSenderComponent : IOEventComponent
    {
        #region Fields

        /// <summary>
        /// enums that map to the current status of this component
        /// </summary>
        public enum StatusCodes
        {
            /// <summary>
            /// Value in case error handling fails
            /// </summary>
            NULL =-1,
            /// <summary>
            /// Critical Error handling
            /// </summary>
            ERROR = 0,
            /// <summary>
            /// Code signifying the component is working and networkcapable
            /// </summary>
            WORKING = 1
        }

        /// <summary>
        /// Created and started in the constructor, possibly with the default configuration; Dispose
        /// shuts it down.
        /// </summary>
        private NetClient _NetClient;

        /// <summary>
        /// Raw text of target hosts, separated by semicolons, commas or spaces; it is resolved only
        /// when the first event is sent.
        /// </summary>
        private string _SendToIpAddress;
        private List<IPAddress> _ReslovedSendToIPAddresses = new List<IPAddress>();
        private IPAddress _MulticastIPAddress;

        /// <summary>
        /// Event names wait here until Update sends them, one per idle frame.
        /// </summary>
        private Queue<string> _eventList = new Queue<string>();

        private int _Port;

        //All things sent should exist in a special thread, these lists facilitate this
        private List<IPEndPoint> _ReceiverEndpoints = new List<IPEndPoint>();
        /// <summary>
        /// Send tasks started by SendEvent; Update waits until this list is empty before starting
        /// another send.
        /// </summary>
        private List<Task> _TaskListOfEventsFired = new List<Task>();

        private bool _UseEncryption;
        private INetEncryption _EncryptionAlgorithm;

        #endregion

        #region Properties

        /// <summary>
        /// An EventCommandComponent will initiate whatever command the event name is assigned when 
        /// this property is set
        /// </summary>
        public string SetEvent
        {
            // Returns the next event waiting to be sent, without removing it, or an empty string
            // when none is queued.
            get
            {
                string currentEvent = String.Empty;
                if (_eventList.Count > 0)
                {
                    currentEvent = _eventList.Peek();
                }
                return currentEvent;
            }
            set
            {
                // Null or empty names are ignored; each other value is queued, so setting the same
                // name twice sends it twice.
                if (!String.IsNullOrEmpty(value))
                {
                    _eventList.Enqueue(value);
                    _Log.Info(String.Format("Adding Sender Event: {0}", value));
                }
            }
        }

        /// <summary>
        /// Creates a network event sender
        /// </summary>
        public EventSenderComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, int port, string sendToIpAddress,
            string eventname, IPAddress networkInterface, float timeout, IPAddress multicastIPAddress, bool useEncryption,
            INetEncryption encryptionAlgorithm)
            : base(parentScreen, contentManager)
        {       
            _UseEncryption = useEncryption;
            _EncryptionAlgorithm = encryptionAlgorithm;
            _SendToIpAddress = sendToIpAddress;
            _Port = port;
            _MulticastIPAddress = multicastIPAddress;

            // Create new config
            NetPeerConfiguration config = new NetPeerConfiguration("EventSender");
            // The configured interface and multicast address apply only to the first attempt; the
            // fallback below uses a default configuration.
            config.LocalAddress = networkInterface;
            config.MulticastAddress = multicastIPAddress;

            // Set config
            if (timeout > 0.0f)
            {
                config.ConnectionTimeout = timeout;
            }

            // Create new client, with previously created configuration
            _NetClient = new NetClient(config);

            // A failed start logs the error, shuts the client down and clears it, so the block
            // below retries with the default configuration.
            try
            {
                // Start it
                _NetClient.Start();
            }
            catch (Exception ex)
            {
                _Log.Error(String.Format("Network Client could not start. Probably bad configuration. NetworkInterface: {0}", networkInterface.ToString()), ex);
                _NetClient.Shutdown("Failed to start, shutting down to try default configuration");
                _NetClient = null;
                StatusCode = (int)StatusCodes.ERROR;
            }

            // The fallback runs only when the first start failed; StatusCode is already ERROR at
            // that point.
            if (_NetClient == null)
            {
                NetPeerConfiguration defaultConfig = new NetPeerConfiguration("EventSender");

                try
                {
                    // Create new client, with previously created configuration
                    _NetClient = new NetClient(defaultConfig);

                    // Start it
                    _NetClient.Start();
                }
                catch (Exception ex)
                {
                    _Log.Error("Network Client could not start with default configuration", ex);
                    _NetClient.Shutdown("Failed to start, shutting down for good, recreate event source component to try again");
                    StatusCode = (int)StatusCodes.ERROR;
                } 
            }

            // Because the first failure set ERROR, a sender that started only with the default
            // configuration still reports ERROR.
            if (StatusCode != (int)StatusCodes.ERROR)
            {
                StatusCode = (int)StatusCodes.WORKING;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Removes finished send tasks, then starts at most one new send per frame and only when no
        /// send is still running.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            foreach (Task t in _TaskListOfEventsFired.ToArray())
            {
                if (t.IsCompleted)
                {
                    _TaskListOfEventsFired.Remove(t);
                    t.Dispose();
                }
            }

            // Waiting for the task list to empty keeps events going out one at a time and in the
            // order they were queued.
            if (_TaskListOfEventsFired.Count == 0)
            {
                if (_eventList.Count > 0)
                {
                    SendEvent(_eventList.Dequeue());
                }
            }
            base.Update(gameTime);
        }

        private void SendEvent(string eventName)
        {
            if (!String.IsNullOrEmpty(eventName))
            {
                _Log.Info(String.Format("Removing Sender Event so send: {0}", eventName));
                // Runs the send as a long-running task so resolving names and sending do not block
                // the Update loop.
                var t = Task.Factory.StartNew(() => SendEventThread(eventName),
                                               TaskCreationOptions.LongRunning);
                _TaskListOfEventsFired.Add(t);
            }
        }

        /// <summary>
        /// Sends the message corresponding to the current value of EventName
        /// </summary>
        private void SendEventThread(string eventName)
        {
            // Runs on the task's thread and fills _ReceiverEndpoints the first time; later sends
            // reuse that list.
            _Log.Info(String.Format("Sending Sender Event: {0}", eventName));
            try
            {
                // Endpoints are built only while the list is empty, so if nothing resolves, the
                // next send tries again.
                if (_ReceiverEndpoints.Count <= 0)
                {
                    byte[] addrBytes = _MulticastIPAddress.GetAddressBytes();
                
                    // if it is multicast
                    if ((addrBytes[0] >= 224) && (addrBytes[0] <= 239))
                    {
                        _ReceiverEndpoints.Add(new IPEndPoint(_MulticastIPAddress, _Port));
                    }
                    else
                    {
                        // Names that do not resolve are skipped; once some resolve, the resolved
                        // list is not rebuilt even when the endpoint list is.
                        if ((_ReslovedSendToIPAddresses.Count <= 0 && !String.IsNullOrEmpty(_SendToIpAddress)))
                        {
                            String[] delimiters = { ";", ",", " " };
                            String[] splitstring = _SendToIpAddress.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            foreach (String ipa in splitstring)
                            {
                                IPAddress resolved = NetUtility.Resolve(ipa);
                                if (resolved != null)
                                {
                                    _ReslovedSendToIPAddresses.Add(resolved);
                                }
                            }

                            foreach (IPAddress ipa in _ReslovedSendToIPAddresses)
                            {
                                _ReceiverEndpoints.Add(new IPEndPoint(ipa, _Port));
                            }
                        }
                    }
                }

                // With no endpoints the event is dropped after the log line, and StatusCode is not
                // changed.
                if (_ReceiverEndpoints.Count > 0)
                {
                    foreach (IPEndPoint ep in _ReceiverEndpoints)
                    {
                        try
                        {
                            // Each endpoint gets its own message inside its own try, so a failure
                            // for one endpoint does not stop the others.
                            NetOutgoingMessage message = _NetClient.CreateMessage();
                            message.Write(eventName);
                            if (_UseEncryption)
                            {
                                message.Encrypt(_EncryptionAlgorithm);
                            }

                            _NetClient.SendUnconnectedMessage(message, ep);

                            // StatusCode reflects whichever endpoint was tried last, so an earlier
                            // failure can be overwritten by WORKING.
                            StatusCode = (int)StatusCodes.WORKING;
                        }
                        catch (Exception ex)
                        {
                            _Log.Error("SendEventThread failed to send message: " + ex.Message);
                            StatusCode = (int)StatusCodes.ERROR;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures while building endpoints, for example from the multicast check,
                // and marks the sender as ERROR.
                _Log.Error(String.Format("Event Source component failed to send event: {0}", eventName), ex);
                StatusCode = (int)StatusCodes.ERROR;
            }
        }

        /// <summary>
        /// Clean up dispose statement
        /// </summary>
        public override void Dispose()
        {

            // Every task is removed from the list, but only completed tasks are disposed; running
            // tasks are left to finish on their own.
            foreach (Task t in _TaskListOfEventsFired.ToArray())
            {
                _TaskListOfEventsFired.Remove(t);
                if (t != null && t.IsCompleted) { t.Dispose(); }
            }
            _NetClient.Shutdown("Network Sender Shutdown");
            base.Dispose();
        }

        /// <summary>
        /// Does nothing; queued events and resolved endpoints are kept when an item reset is
        /// signalled.
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
        }
        #endregion Methods
    }
}
