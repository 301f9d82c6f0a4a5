namespace RENRORIX.Contracts
{
    /// <summary>
    /// Settings a listener passes when it starts the beacon service.
    /// </summary>
    public class BeaconServiceConfigurationData
    {
        /// <summary>
        /// Private setters fix all five values at construction.
        /// </summary>
        public bool RunInBackground { get; private set; }
        public bool StartMonitoringOnBeaconServiceConnect { get; private set; }
        public bool StartRangingOnBeaconServiceConnect { get; private set; }
        public bool StartRangingOnEnterRegion { get; private set; }
        public bool StopRangingOnExitRegion { get; private set; }

        /// <summary>
        /// runInBackground comes last here but is the first property. The arguments are all bools,
        /// so a swapped position compiles silently.
        /// </summary>
        public BeaconServiceConfigurationData(bool startMonitoringOnBeaconServiceConnect, bool startRangingOnBeaconServiceConnect,
                                              bool startRangingOnEnterRegion, bool stopRangingOnExitRegion,
                                              bool runInBackground)
        {
            RunInBackground = runInBackground;
            StartMonitoringOnBeaconServiceConnect = startMonitoringOnBeaconServiceConnect;
            StartRangingOnBeaconServiceConnect = startRangingOnBeaconServiceConnect;
            StartRangingOnEnterRegion = startRangingOnEnterRegion;
            StopRangingOnExitRegion = stopRangingOnExitRegion;
        }
    }
}
