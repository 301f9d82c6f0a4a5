// Stands in for Java.Net.InetAddress: an IP address, made from this machine's .NET address.
using System.Net;
using System.Net.Sockets;

namespace Java.Net
{
    public partial class InetAddress : Java.Lang.Object
    {
        protected readonly IPAddress _Address;

        protected InetAddress(IPAddress address)
        {
            _Address = address;
        }

        internal static InetAddress From(IPAddress address)
        {
            return address.AddressFamily == AddressFamily.InterNetwork ? new Inet4Address(address) : new InetAddress(address);
        }

        /// <summary>
        /// IPv6 comes out compressed here (::1); Java writes every group (0:0:0:0:0:0:0:1).
        /// </summary>
        public string HostAddress => _Address.ToString();

        public bool IsAnyLocalAddress => _Address.Equals(IPAddress.Any) || _Address.Equals(IPAddress.IPv6Any);

        public bool IsLoopbackAddress => IPAddress.IsLoopback(_Address);

        public bool IsLinkLocalAddress =>
            _Address.IsIPv6LinkLocal
            || (_Address.AddressFamily == AddressFamily.InterNetwork && _Address.GetAddressBytes()[0] == 169 && _Address.GetAddressBytes()[1] == 254);

        /// <summary>
        /// The raw address bytes, in network order.
        /// </summary>
        public byte[] GetAddress()
        {
            return _Address.GetAddressBytes();
        }
    }
}
