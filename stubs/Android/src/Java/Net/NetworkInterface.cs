// Stands in for Java's java.net.NetworkInterface (Android), over this machine's
// System.Net.NetworkInformation interfaces.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Java.Net
{
    public partial class NetworkInterface
    {
        private readonly System.Net.NetworkInformation.NetworkInterface _nic;

        private NetworkInterface(System.Net.NetworkInformation.NetworkInterface nic)
        {
            _nic = nic;
        }

        /// <summary>
        /// Every interface of this machine.
        /// </summary>
        public static Java.Util.IEnumeration NetworkInterfaces
        {
            get
            {
                return new Enumeration(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .Select(nic => (object)new NetworkInterface(nic)).ToList());
            }
        }

        private bool IsLoopback
        {
            get { return _nic.NetworkInterfaceType == NetworkInterfaceType.Loopback; }
        }

        /// <summary>
        /// Loopback counts as up, as it does on Android, although this platform may report its
        /// state as unknown.
        /// </summary>
        public bool IsUp
        {
            get { return _nic.OperationalStatus == OperationalStatus.Up || IsLoopback; }
        }

        public IList<InterfaceAddress> InterfaceAddresses
        {
            get
            {
                return _nic.GetIPProperties().UnicastAddresses
                    .Select(info => new InterfaceAddress(info, IsLoopback)).ToList();
            }
        }

        public bool SupportsMulticast()
        {
            return _nic.SupportsMulticast;
        }

        /// <summary>
        /// The MAC address, or null when the interface has none (as loopback).
        /// </summary>
        public byte[] GetHardwareAddress()
        {
            byte[] mac = _nic.GetPhysicalAddress().GetAddressBytes();
            return mac.Length == 0 ? null : mac;
        }

        private sealed class Enumeration : Java.Util.IEnumeration
        {
            private readonly IList<object> _items;
            private int _next;

            public Enumeration(IList<object> items)
            {
                _items = items;
            }

            public bool HasMoreElements
            {
                get { return _next < _items.Count; }
            }

            public object NextElement()
            {
                return _items[_next++];
            }
        }
    }
}
