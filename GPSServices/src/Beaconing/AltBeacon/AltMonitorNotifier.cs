/*
 * Turns the AltBeacon library's monitor callbacks into three .NET events that carry
 * AltMonitorEventArgs. Only the determine-state callback fills State; enter and exit events leave
 * it at 0. Dispose drops all subscribers, so callbacks after it raise nothing.
 */
using System;
using AltBeaconOrg.BoundBeacon;

namespace GPSServices.Beaconing.AltBeacon
{
    public class AltMonitorNotifier : Java.Lang.Object, IMonitorNotifier
    {
        public event EventHandler<AltMonitorEventArgs> DetermineStateForRegionComplete;
        public event EventHandler<AltMonitorEventArgs> EnterRegionComplete;
        public event EventHandler<AltMonitorEventArgs> ExitRegionComplete;

        public void DidDetermineStateForRegion(int state, Region region)
        {
            DetermineStateForRegionComplete?.Invoke(this, new AltMonitorEventArgs() { State = state, Region = region });
        }

        public void DidEnterRegion(Region region)
        {
            EnterRegionComplete?.Invoke(this, new AltMonitorEventArgs() { Region = region });
        }

        public void DidExitRegion(Region region)
        {
            ExitRegionComplete?.Invoke(this, new AltMonitorEventArgs() { Region = region });
        }

        void IDisposable.Dispose()
        {
            DetermineStateForRegionComplete = null;
            EnterRegionComplete = null;
            ExitRegionComplete = null;
        }

	}
}
