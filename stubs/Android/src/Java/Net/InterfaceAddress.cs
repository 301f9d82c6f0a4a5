// Stands in for Java.Net.InterfaceAddress: an address of a network interface with its broadcast address.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Java.Net
{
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
    }
}
