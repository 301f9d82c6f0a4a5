using System;

namespace RENRORIX.Contracts
{
	/// <summary>
	/// Beacon reading reported by the beacon service; identifiers, signal strength and estimated
	/// distance arrive together with each ranging result.
	/// </summary>
	public interface IFWIBeaconData
	{
		string UniqueId { get; set; }
		string Id1 { get; set; }
		string Id2 { get; set; }
		string Id3 { get; set; }
		string Url { get; set; }
        double Distance { get; set; }
        string BluetoothAddress { get; set; }
        string BluetoothName { get; set; }
        int HashCode { get; set; }
		int Manufacturer { get; set; }
		int Rssi { get; set; }
		int ServiceUuid { get; set; }
		int TxPower { get; set; }
		int BeaconTypeCode { get; set; }
	}
}
