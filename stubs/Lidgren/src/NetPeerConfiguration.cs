// Stand-in for Lidgren.Network's NetPeerConfiguration: socket settings of a peer and the message kinds it delivers.
using System.Net;

namespace Lidgren.Network
{
    public class NetPeerConfiguration
    {
        private NetIncomingMessageType _Enabled;

        public NetPeerConfiguration(string appIdentifier)
        {
            AppIdentifier = appIdentifier;
            LocalAddress = IPAddress.Any;
            ConnectionTimeout = 25.0f;
            // Connected data and the error/warning reports are on unless switched off.
            _Enabled = NetIncomingMessageType.Data | NetIncomingMessageType.StatusChanged | NetIncomingMessageType.Error
                | NetIncomingMessageType.WarningMessage | NetIncomingMessageType.ErrorMessage;
        }

        public string AppIdentifier { get; private set; }

        /// <summary>Local address the socket binds to.</summary>
        public IPAddress LocalAddress { get; set; }

        /// <summary>Local port; 0 lets the system choose one.</summary>
        public int Port { get; set; }

        /// <summary>Multicast group joined by a peer bound to a fixed port.</summary>
        public IPAddress MulticastAddress { get; set; }

        /// <summary>Seconds; kept for callers, unconnected traffic has no connection to time out.</summary>
        public float ConnectionTimeout { get; set; }

        public void SetMessageTypeEnabled(NetIncomingMessageType type, bool enabled)
        {
            if (enabled)
                _Enabled |= type;
            else
                _Enabled &= ~type;
        }

        public bool IsMessageTypeEnabled(NetIncomingMessageType type)
        {
            return (_Enabled & type) == type;
        }
    }
}
