// Stand-in for Java.Net.NetworkInterface display name, MTU and virtual flag, read through .NET.
using System.Net.NetworkInformation;

namespace Java.Net
{
    public partial class NetworkInterface
    {
        public string DisplayName => _Interface.Description;

        /// <summary>The IPv4 MTU, or the IPv6 one for an interface without IPv4; -1 when neither is known.</summary>
        public int MTU
        {
            get
            {
                IPInterfaceProperties properties = _Interface.GetIPProperties();
                try
                {
                    return properties.GetIPv4Properties().Mtu;
                }
                catch (NetworkInformationException)
                {
                }
                try
                {
                    return properties.GetIPv6Properties().Mtu;
                }
                catch (NetworkInformationException)
                {
                    return -1;
                }
            }
        }

        /// <summary>Java reports only sub-interfaces (eth0:1) as virtual.</summary>
        public bool IsVirtual => _Interface.Name.Contains(':');
    }
}
