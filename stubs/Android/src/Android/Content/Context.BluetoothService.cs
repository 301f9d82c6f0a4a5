// Stands in for Android.Content.Context: the Bluetooth service name.
namespace Android.Content
{
    public partial class Context
    {
        public const string BluetoothService = "bluetooth";
    }
}
