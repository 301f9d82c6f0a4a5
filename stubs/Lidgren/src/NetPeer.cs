// Stand-in for Lidgren.Network's NetPeer, NetServer and NetClient: a UDP socket with a receive thread that queues
// each datagram as a message and signals the registered callbacks with the peer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public class NetPeer
    {
        private readonly ConcurrentQueue<NetIncomingMessage> _Received = new ConcurrentQueue<NetIncomingMessage>();
        private readonly List<KeyValuePair<SendOrPostCallback, SynchronizationContext>> _Callbacks =
            new List<KeyValuePair<SendOrPostCallback, SynchronizationContext>>();
        private Socket _Socket;
        private Thread _ReceiveThread;
        private volatile bool _Running;

        public NetPeer(NetPeerConfiguration config)
        {
            Configuration = config;
        }

        public NetPeerConfiguration Configuration { get; private set; }

        /// <summary>Port the socket is bound to once started.</summary>
        public int Port { get; private set; }

        /// <summary>Binds the socket (throws on a bad address or a port in use) and starts receiving.</summary>
        public void Start()
        {
            if (_Running)
                return;
            IPAddress local = Configuration.LocalAddress ?? IPAddress.Any;
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _Socket.EnableBroadcast = true;
            IPAddress group = Configuration.MulticastAddress;
            bool joinGroup = Configuration.Port != 0 && group != null && IsMulticast(group);
            // Multicast goes out of (and is joined on) the local address when one is set; a member socket binds to
            // any address, as one bound to a unicast address gets no group datagrams.
            if (!local.Equals(IPAddress.Any))
                _Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, local.GetAddressBytes());
            _Socket.Bind(new IPEndPoint(joinGroup ? IPAddress.Any : local, Configuration.Port));
            Port = ((IPEndPoint)_Socket.LocalEndPoint).Port;
            if (joinGroup)
            {
                try
                {
                    _Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(group, local));
                }
                catch (SocketException ex)
                {
                    Report(NetIncomingMessageType.WarningMessage, "Could not join multicast group " + group + ": " + ex.Message);
                }
            }
            _Running = true;
            _ReceiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "NetPeer " + Configuration.AppIdentifier };
            _ReceiveThread.Start();
        }

        public void Shutdown(string bye)
        {
            _Running = false;
            Socket socket = _Socket;
            _Socket = null;
            if (socket != null)
                socket.Close();
            if (_ReceiveThread != null && _ReceiveThread != Thread.CurrentThread)
                _ReceiveThread.Join(1000);
            _ReceiveThread = null;
        }

        /// <summary>The callback is posted to the synchronisation context current at registration, or called on the
        /// receive thread when there is none, with this peer as its argument.</summary>
        public void RegisterReceivedCallback(SendOrPostCallback callback)
        {
            lock (_Callbacks)
                _Callbacks.Add(new KeyValuePair<SendOrPostCallback, SynchronizationContext>(callback, SynchronizationContext.Current));
            if (!_Received.IsEmpty)
                Signal();
        }

        public void UnregisterReceivedCallback(SendOrPostCallback callback)
        {
            lock (_Callbacks)
                _Callbacks.RemoveAll(c => c.Key == callback);
        }

        public int ReadMessages(IList<NetIncomingMessage> addTo)
        {
            int count = 0;
            NetIncomingMessage msg;
            while (_Received.TryDequeue(out msg))
            {
                addTo.Add(msg);
                count++;
            }
            return count;
        }

        public NetIncomingMessage ReadMessage()
        {
            NetIncomingMessage msg;
            return _Received.TryDequeue(out msg) ? msg : null;
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        public void SendUnconnectedMessage(NetOutgoingMessage msg, IPEndPoint recipient)
        {
            Socket socket = _Socket;
            if (socket == null)
                throw new InvalidOperationException("The peer is not started");
            socket.SendTo(msg.GetBytes(), recipient);
        }

        public void SendDiscoveryResponse(NetOutgoingMessage msg, IPEndPoint recipient)
        {
            SendUnconnectedMessage(msg ?? CreateMessage(), recipient);
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[65536];
            while (_Running)
            {
                Socket socket = _Socket;
                if (socket == null)
                    break;
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = socket.ReceiveFrom(buffer, ref from);
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (SocketException ex)
                {
                    if (!_Running)
                        break;
                    // An ICMP port-unreachable from an earlier send shows up here; keep receiving.
                    Report(NetIncomingMessageType.WarningMessage, ex.Message);
                    continue;
                }
                NetIncomingMessageType type = DatagramType();
                if (type == NetIncomingMessageType.Unknown)
                    continue;
                byte[] data = new byte[length];
                Buffer.BlockCopy(buffer, 0, data, 0, length);
                _Received.Enqueue(new NetIncomingMessage(type, data, (IPEndPoint)from));
                Signal();
            }
        }

        /// <summary>There are no connections: a datagram is unconnected data when that (or raw packets) is enabled,
        /// else a received raw packet, else data; when none is enabled it is dropped.</summary>
        private NetIncomingMessageType DatagramType()
        {
            if (Configuration.IsMessageTypeEnabled(NetIncomingMessageType.UnconnectedData)
                || Configuration.IsMessageTypeEnabled(NetIncomingMessageType.RawPacket))
                return NetIncomingMessageType.UnconnectedData;
            if (Configuration.IsMessageTypeEnabled(NetIncomingMessageType.ReceivedRawPacket))
                return NetIncomingMessageType.ReceivedRawPacket;
            if (Configuration.IsMessageTypeEnabled(NetIncomingMessageType.Data))
                return NetIncomingMessageType.Data;
            return NetIncomingMessageType.Unknown;
        }

        private void Report(NetIncomingMessageType type, string text)
        {
            if (!Configuration.IsMessageTypeEnabled(type))
                return;
            _Received.Enqueue(new NetIncomingMessage(type, System.Text.Encoding.UTF8.GetBytes(text), null));
            Signal();
        }

        private void Signal()
        {
            KeyValuePair<SendOrPostCallback, SynchronizationContext>[] callbacks;
            lock (_Callbacks)
                callbacks = _Callbacks.ToArray();
            foreach (var callback in callbacks)
            {
                if (callback.Value != null)
                    callback.Value.Post(callback.Key, this);
                else
                    callback.Key(this);
            }
        }

        private static bool IsMulticast(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            return address.AddressFamily == AddressFamily.InterNetwork && bytes[0] >= 224 && bytes[0] <= 239;
        }
    }

    public class NetServer : NetPeer
    {
        public NetServer(NetPeerConfiguration config) : base(config)
        {
        }
    }

    public class NetClient : NetPeer
    {
        public NetClient(NetPeerConfiguration config) : base(config)
        {
        }
    }
}
