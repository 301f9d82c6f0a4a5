// Stands in for Java's java.net.InetAddress (Android), over a .NET IPAddress.
using System.Net;

namespace Java.Net
{
    public partial class InetAddress
    {
        private readonly IPAddress _address;

        public InetAddress(IPAddress address)
        {
            _address = address;
        }

        /// <summary>
        /// True for the wildcard address (0.0.0.0 or ::).
        /// </summary>
        public bool IsAnyLocalAddress
        {
            get { return _address.Equals(IPAddress.Any) || _address.Equals(IPAddress.IPv6Any); }
        }

        /// <summary>
        /// The address in text form, e.g. "192.168.1.20".
        /// </summary>
        public string HostAddress
        {
            get { return _address.ToString(); }
        }

        /// <summary>
        /// The raw address bytes, network order: 4 for IPv4, 16 for IPv6.
        /// </summary>
        public byte[] GetAddress()
        {
            return _address.GetAddressBytes();
        }
    }
}
