/*
 * Relays the library's ranging callback as a .NET event, passing the beacon collection and the
 * region through unchanged. With no subscriber, the callback is dropped.
 */
using System;
using System.Collections.Generic;
using AltBeaconOrg.BoundBeacon;

namespace GPSServices.Beaconing.AltBeacon
{
    public class AltRangeNotifier : Java.Lang.Object, IRangeNotifier
    {
        public event EventHandler<AltRangeEventArgs> DidRangeBeaconsInRegionComplete;

        public void DidRangeBeaconsInRegion(ICollection<Beacon> beacons, Region region)
        {
            OnDidRangeBeaconsInRegion(beacons, region);
        }

        private void OnDidRangeBeaconsInRegion(ICollection<Beacon> beacons, Region region)
        {
            DidRangeBeaconsInRegionComplete?.Invoke(this, new AltRangeEventArgs() { Beacons = beacons, Region = region });   
        }

    }
}
