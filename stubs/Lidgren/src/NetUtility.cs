// Stand-in for Lidgren.Network's NetUtility: host name or dotted address to an IPv4 address.
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Lidgren.Network
{
    public static class NetUtility
    {
        /// <summary>Returns the address of a host, or null when it cannot be resolved.</summary>
        public static IPAddress Resolve(string ipOrHost)
        {
            if (string.IsNullOrWhiteSpace(ipOrHost))
                return null;
            ipOrHost = ipOrHost.Trim();
            IPAddress address;
            if (IPAddress.TryParse(ipOrHost, out address))
                return address;
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(ipOrHost);
                return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }
}
