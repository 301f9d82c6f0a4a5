// Stands in for Java's java.net.InterfaceAddress (Android): one address of a network interface and,
// for IPv4, its broadcast address.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Java.Net
{
    public partial class InterfaceAddress
    {
        public InterfaceAddress(UnicastIPAddressInformation info, bool isLoopback)
        {
            Address = new InetAddress(info.Address);
            if (!isLoopback && info.Address.AddressFamily == AddressFamily.InterNetwork && info.IPv4Mask != null)
            {
                byte[] address = info.Address.GetAddressBytes();
                byte[] mask = info.IPv4Mask.GetAddressBytes();
                var broadcast = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    broadcast[i] = (byte)(address[i] | ~mask[i]);
                }
                Broadcast = new InetAddress(new IPAddress(broadcast));
            }
        }

        public InetAddress Address { get; private set; }

        /// <summary>
        /// Null for IPv6 addresses and on the loopback interface.
        /// </summary>
        public InetAddress Broadcast { get; private set; }
    }
}
