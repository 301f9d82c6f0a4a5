/*
 * Carries a library Region and an integer state from AltMonitorNotifier to its subscribers.
 */
using System;
using AltBeaconOrg.BoundBeacon;

namespace GPSServices.Beaconing.AltBeacon
{
    public class AltMonitorEventArgs : EventArgs
    {
        public Region Region { set; get; }
        public int State { set; get; }
    }
}
