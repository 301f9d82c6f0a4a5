/*
 * Holds the string key for the Google beacon backend provider.
 */
namespace GPSServices.Beaconing.BeaconingBackendApi
{
    public static class BeaconBackendApiProviders
    {
        public const string Google = "GOOGLE";
    }
}
