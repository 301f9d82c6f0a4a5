// Stands in for Android.Bluetooth.BluetoothManager and BluetoothAdapter: the device's Bluetooth radio. Beacon scans
// read the beacon feed file (see AltBeaconOrg.BoundBeacon.BeaconManager), which is always available, so the
// adapter is on.
using Android.Content;

namespace Android.Bluetooth
{
    [SystemService(Context.BluetoothService)]
    public partial class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
    }

    public partial class BluetoothAdapter : Java.Lang.Object
    {
        public bool IsEnabled => true;
    }
}
