using System;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Beacon service shared by listeners; each start and stop call is keyed by the caller's
    /// listener id.
    /// </summary>
    public interface IFWIBeaconService
    {
        IFWIBeaconServiceDataNotifier BeaconDataNotifier { get; }

        void StartBeaconingService(Guid listenerID, BeaconServiceConfigurationData data);
        void StopBeaconingService(Guid listenerID);

        /// <summary>
        /// These flags decide which monitoring and ranging steps run automatically on connect and
        /// on region entry or exit.
        /// </summary>
        bool StartMonitoringOnBeaconServiceConnect { get; }
        bool StartRangingOnBeaconServiceConnect { get; }
        bool StartRangingOnEnterRegion { get; }
        bool StopRangingOnExitRegion { get; }
        void AddLayout(String layout);
        void AddRegion(String uniqueId, String id1, String id2, String id3);
        void AddRegion(IFWIBeaconRegionData regionBeaconData);
        void RemoveRegion(String uniqueId);
        void RemoveRegion(IFWIBeaconRegionData regionBeaconData);
        void ClearRegions();
        /// <summary>
        /// Regions are addressed by UniqueId, so a region must be added before it can be monitored
        /// or ranged.
        /// </summary>
        void StartMonitoringInRegion(String uniqueId);
        void StartMonitoringInAllRegions();
        void StopMonitoringInRegion(String uniqueId);
        void StopMonitoringInAllRegions();
        void StartRangingInRegion(String uniqueId);
        void StartRangingInAllRegions();
        void StopRangingInRegion(String uniqueId);
        void StopRangingInAllRegions();
    }
}
