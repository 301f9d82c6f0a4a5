// Stands in for the AltBeacon library's Region: the beacons whose ids match the given ones (a null id matches any),
// named by a unique id; two regions with the same unique id are the same region.
namespace AltBeaconOrg.BoundBeacon
{
    public partial class Region : Java.Lang.Object
    {
        public Region(string uniqueId, Identifier id1, Identifier id2, Identifier id3)
        {
            UniqueId = uniqueId;
            Id1 = id1;
            Id2 = id2;
            Id3 = id3;
        }

        public string UniqueId { get; }

        public Identifier Id1 { get; }

        public Identifier Id2 { get; }

        public Identifier Id3 { get; }

        public string BluetoothAddress { get; }

        internal bool Matches(Beacon beacon)
        {
            return (Id1 == null || Id1.Equals(beacon.Id1))
                && (Id2 == null || Id2.Equals(beacon.Id2))
                && (Id3 == null || Id3.Equals(beacon.Id3))
                && (BluetoothAddress == null || BluetoothAddress == beacon.BluetoothAddress);
        }

        public override bool Equals(object obj)
        {
            return obj is Region other && other.UniqueId == UniqueId;
        }

        public override int GetHashCode()
        {
            return UniqueId?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return "id1: " + Id1 + " id2: " + Id2 + " id3: " + Id3;
        }
    }
}
