// Stands in for the AltBeacon library's Beacon: one beacon seen in a scan, with its ids and signal readings.
namespace AltBeaconOrg.BoundBeacon
{
    public partial class Beacon : Java.Lang.Object
    {
        public Identifier Id1 { get; internal set; }

        public Identifier Id2 { get; internal set; }

        public Identifier Id3 { get; internal set; }

        /// <summary>
        /// Estimated distance in meters.
        /// </summary>
        public double Distance { get; internal set; }

        public int Rssi { get; internal set; }

        public int TxPower { get; internal set; }

        public int BeaconTypeCode { get; internal set; }

        public int Manufacturer { get; internal set; }

        /// <summary>
        /// -1 for a beacon that advertises no service UUID.
        /// </summary>
        public int ServiceUuid { get; internal set; } = -1;

        public string BluetoothAddress { get; internal set; }

        public string BluetoothName { get; internal set; }
    }
}
