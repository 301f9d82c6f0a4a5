// Stands in for Android.Net.Wifi.WifiManager: the state of this machine's wireless interface.
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Android.Content;

namespace Android.Net.Wifi
{
    [SystemService(Context.WifiService)]
    public partial class WifiManager : Java.Lang.Object
    {
        /// <summary>
        /// The IPv4 address of the first wireless interface that is up.
        /// </summary>
        public DhcpInfo DhcpInfo
        {
            get
            {
                var info = new DhcpInfo();
                var address = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && n.OperationalStatus == OperationalStatus.Up)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                if (address != null)
                {
                    byte[] bytes = address.Address.GetAddressBytes();
                    info.IpAddress = bytes[0] | bytes[1] << 8 | bytes[2] << 16 | bytes[3] << 24;
                }
                return info;
            }
        }
    }
}
