namespace RENRORIX.Contracts
{
	/// <summary>
	/// Payload of a region enter or exit notification, carrying the region and its monitoring
	/// state.
	/// </summary>
	public interface IFWIBeaconMonitorEventArgs
	{
		IFWIBeaconRegionData Region { get; set; }
		int State { get; set; }
	}
}
