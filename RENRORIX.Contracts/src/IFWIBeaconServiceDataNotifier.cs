using System;
using System.Collections.Generic;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Fan-out point for beacon results: the Did methods raise the matching events for subscribers.
    /// </summary>
    public interface IFWIBeaconServiceDataNotifier
    {
        /// Region monitoring events
        event EventHandler<IFWIBeaconMonitorEventArgs> BeaconMonitoringEnteredRegion;
        event EventHandler<IFWIBeaconMonitorEventArgs> BeaconMonitoringExitedRegion;

        /// Beacon ranging events
        event EventHandler<IFWIBeaconRangeEventArgs> BeaconRangingRangedBeacons;

        /// <summary>
        /// Raises BeaconMonitoringEnteredRegion with the given region and state.
        /// </summary>
        void BeaconMonitoringDidEnterRegion(IFWIBeaconRegionData region, int state);
        void BeaconMonitoringDidExitRegion(IFWIBeaconRegionData region, int state);
        /// <summary>
        /// Raises BeaconRangingRangedBeacons; the collection may hold no beacons.
        /// </summary>
        void BeaconRangingDidRangeBeacons(IFWIBeaconRegionData region, System.Collections.Generic.ICollection<IFWIBeaconData> beacons);
    }
}
