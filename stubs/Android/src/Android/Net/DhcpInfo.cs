// Stands in for Android.Net.DhcpInfo: the address the Wi-Fi connection was given.
namespace Android.Net
{
    public partial class DhcpInfo : Java.Lang.Object
    {
        /// <summary>
        /// IPv4 address with its first byte in the lowest 8 bits; 0 when there is none.
        /// </summary>
        public int IpAddress;
    }
}
