// Stand-in for Java.Net.InetAddress.IsSiteLocalAddress: private IPv4 ranges and IPv6 site-local addresses.
using System.Net.Sockets;

namespace Java.Net
{
    public partial class InetAddress
    {
        public bool IsSiteLocalAddress
        {
            get
            {
                if (_Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    byte[] b = _Address.GetAddressBytes();
                    return b[0] == 10 || (b[0] == 172 && (b[1] & 0xF0) == 16) || (b[0] == 192 && b[1] == 168);
                }
                return _Address.IsIPv6SiteLocal;
            }
        }
    }
}
