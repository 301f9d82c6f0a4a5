/*
 * Describes a circular geofence by key, latitude, longitude and meter radius, with dwell and
 * responsiveness delays in milliseconds and flags that choose entry and exit events.
 */
namespace GPSServices.Geofencing
{
    public interface IFWIGeofence
    {
        string Key { get; set; }

        float Longitude { get; set; }

        float Latitude { get; set; }

        int MeterRadius { get; set; }

        int DwellDelayMS { get; set; }

        int ResponsivenessMS { get; set; }

        bool ListenForEntry { get; set; }

        bool ListenForExit { get; set; }
    }
}
