// Stands in for Java.Net.Inet4Address: an IPv4 address.
using System.Net;

namespace Java.Net
{
    public partial class Inet4Address : InetAddress
    {
        internal Inet4Address(IPAddress address) : base(address)
        {
        }
    }
}
