/*
 * Pairs the ranged Beacon collection with its Region for AltRangeNotifier subscribers.
 */
using System;
using System.Collections.Generic;
using AltBeaconOrg.BoundBeacon;

namespace GPSServices.Beaconing.AltBeacon
{
    public class AltRangeEventArgs : EventArgs
    {
        public Region Region { get; set; }
        public ICollection<Beacon> Beacons { get; set; }
    }
}
