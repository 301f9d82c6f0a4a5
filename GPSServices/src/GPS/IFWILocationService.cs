/*
 * Defines a location source. Callers register under a Guid with separate foreground and background
 * time and distance thresholds, and later stop by the same Guid.
 */
using System;

namespace GPSServices.GPS
{
    public interface IFWILocationService
    {
        IFWILocation GetLastKnownBestLocation();
        bool StartListeningForUpdates(Guid componentKey, int minTimeIntervalMs, int minMeterInterval, bool listenInBackground, int minTimeIntervalMSBackground, int minMeterIntervalBackground);
        void StopListeningForUpdates(Guid uniqueCompKey);
    }
}
