// Stands in for Android.App.Application: the platform's connectivity broadcast, sent to the app's receivers when
// a network interface of this machine gains or loses an address.
using System.Net.NetworkInformation;
using Android.Content;

namespace Android.App
{
    public partial class Application
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        static Application()
        {
            NetworkChange.NetworkAddressChanged += (sender, e) => _Context.SendBroadcast(new Intent(ConnectivityAction));
        }
    }
}
