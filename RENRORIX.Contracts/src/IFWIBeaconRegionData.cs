using System;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Region definition used to match beacons by their identifiers; UniqueId names the region.
    /// </summary>
    public interface IFWIBeaconRegionData
    {
        string UniqueId { get; set; }
        string Id1 { get; set; }
        string Id2 { get; set; }
        string Id3 { get; set; }
        string BluetoothAddress { get; set; }
        int HashCode { get; set; }
    }
}
