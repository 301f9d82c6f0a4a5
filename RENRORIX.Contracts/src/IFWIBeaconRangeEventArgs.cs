using System.Collections.Generic;

namespace RENRORIX.Contracts
{
	/// <summary>
	/// Payload of a ranging notification: the beacons currently seen inside one region.
	/// </summary>
	public interface IFWIBeaconRangeEventArgs
	{
		IFWIBeaconRegionData Region { get; set; }
		System.Collections.Generic.ICollection<IFWIBeaconData> Beacons { get; set; }
	}
}
