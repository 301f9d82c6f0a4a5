<<<<<<< HEAD
// Stands in for Java's java.net.InterfaceAddress (Android): one address of a network interface and,
// for IPv4, its broadcast address.
=======
// Stands in for Java.Net.InterfaceAddress: an address of a network interface with its broadcast address.
>>>>>>> main
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Java.Net
{
<<<<<<< HEAD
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
=======
    public partial class InterfaceAddress : Java.Lang.Object
    {
        internal InterfaceAddress(UnicastIPAddressInformation information)
        {
            Address = InetAddress.From(information.Address);

            // IPv4 only: the address with every host bit set. IPv6 has no broadcast address.
            if (information.Address.AddressFamily == AddressFamily.InterNetwork && information.IPv4Mask != null)
            {
                byte[] address = information.Address.GetAddressBytes();
                byte[] mask = information.IPv4Mask.GetAddressBytes();
                for (int i = 0; i < address.Length; i++)
                {
                    address[i] = (byte)(address[i] | ~mask[i]);
                }
                Broadcast = InetAddress.From(new IPAddress(address));
            }
        }

        public InetAddress Address { get; }

        public InetAddress Broadcast { get; }
>>>>>>> main
    }
}
