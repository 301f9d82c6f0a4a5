// Stands in for the AltBeacon library's IBeaconConsumer, IMonitorNotifier and IRangeNotifier: the app object that
// binds to the beacon service, and the callbacks for region monitoring and ranging.
using System;
using System.Collections.Generic;
using Android.Content;

namespace AltBeaconOrg.BoundBeacon
{
    public partial interface IBeaconConsumer : IDisposable
    {
        Context ApplicationContext { get; }

        bool BindService(Intent intent, IServiceConnection serviceConnection, Bind flags);

        void OnBeaconServiceConnect();

        void UnbindService(IServiceConnection serviceConnection);
    }

    public partial interface IMonitorNotifier : IDisposable
    {
        /// <summary>
        /// state is 1 inside the region, 0 outside.
        /// </summary>
        void DidDetermineStateForRegion(int state, Region region);

        void DidEnterRegion(Region region);

        void DidExitRegion(Region region);
    }

    public partial interface IRangeNotifier
    {
        void DidRangeBeaconsInRegion(ICollection<Beacon> beacons, Region region);
    }
}
