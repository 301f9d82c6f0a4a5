/*
 * Holds the variable names for GPS settings and last-fix values, the default update thresholds and
 * the service availability strings. The background defaults are coarser than the foreground ones,
 * 3000 ms and 8 m against 2000 ms and 5 m, so background updates are requested less often.
 */
namespace GPSServices
{
    public static class LocationServicesConsts
    {
        public const string VAR_MIN_TIME_INTERVAL_MS = "MINTIMEINTERVALMS";
        public const string VAR_MIN_METER_INTERVAL = "MINMETERINTERVAL";
        public const string VAR_RUN_GPS_IN_BACKGROUND = "RUNGPSINBACKGROUND";
        public const string VAR_BG_MIN_TIME_INTERVAL_MS = "BACKGROUNDMINTIMEINTERVALMS";
        public const string VAR_BG_MIN_METER_INTERVAL = "BACKGROUNDMINMETERINTERVAL";
        public const string LASTGPS_LATITUDE = "_LASTGPS_LATITUDE";
        public const string LASTGPS_LONGITUDE = "_LASTGPS_LONGITUDE";
        public const string LASTGPSSTATUS_GPS = "_LASTGPS_STATUS_GPS";
        public const string LASTGPSSTATUS_WIFI = "_LASTGPS_STATUS_WIFI";
        public const int DEFAULT_GPS_FOREGROUND_UPDATE_MIN_TIME_INTERVAL = 2000;	// 2 secs
        public const int DEFAULT_GPS_FOREGROUND_UPDATE_MIN_METER_INTERVAL = 5;		// 5 meters
        public const int DEFAULT_GPS_BACKGROUND_UPDATE_MIN_TIME_INTERVAL = 3000;	// 3 secs
        public const int DEFAULT_GPS_BACKGROUND_UPDATE_MIN_METER_INTERVAL = 8;		// 8 meters

        public const string SERVICE_AVAILABLE = "AVAILABLE";
        public const string SERVICE_UNAVAILABLE = "UNAVAILABLE";

    }
}
