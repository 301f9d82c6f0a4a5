// Stands in for Java.Net.NetworkInterface: this machine's network interfaces, read through .NET.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Java.Util;

namespace Java.Net
{
    public partial class NetworkInterface : Java.Lang.Object
    {
        private readonly System.Net.NetworkInformation.NetworkInterface _Interface;

        private NetworkInterface(System.Net.NetworkInformation.NetworkInterface networkInterface)
        {
            _Interface = networkInterface;
        }

        /// <summary>
        /// Every interface of the machine, in the order the system lists them.
        /// </summary>
        public static IEnumeration NetworkInterfaces =>
            new Enumeration(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => (Java.Lang.Object)new NetworkInterface(n)).ToList());

        public string Name => _Interface.Name;

        public bool IsUp => _Interface.OperationalStatus == OperationalStatus.Up;

        public bool IsLoopback => _Interface.NetworkInterfaceType == NetworkInterfaceType.Loopback;

        public bool IsPointToPoint => _Interface.NetworkInterfaceType == NetworkInterfaceType.Ppp;

        public bool SupportsMulticast()
        {
            return _Interface.SupportsMulticast;
        }

        /// <summary>
        /// The MAC address, or null when the interface has none (loopback).
        /// </summary>
        public byte[] GetHardwareAddress()
        {
            byte[] address = _Interface.GetPhysicalAddress().GetAddressBytes();
            return address.Length == 0 ? null : address;
        }

        public IList<InterfaceAddress> InterfaceAddresses =>
            _Interface.GetIPProperties().UnicastAddresses.Select(a => new InterfaceAddress(a)).ToList();

        private sealed class Enumeration : Java.Lang.Object, IEnumeration
        {
            private readonly List<Java.Lang.Object> _Items;
            private int _Next;

            public Enumeration(List<Java.Lang.Object> items)
            {
                _Items = items;
            }

            public bool HasMoreElements => _Next < _Items.Count;

            /// <summary>
            /// Past the end this throws ArgumentOutOfRangeException, where Java throws
            /// NoSuchElementException.
            /// </summary>
            public Java.Lang.Object NextElement()
            {
                return _Items[_Next++];
            }
        }
    }
}
