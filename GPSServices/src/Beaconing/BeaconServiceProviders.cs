/*
 * Holds the string key for the AltBeacon beacon service provider.
 */
namespace GPSServices.Beaconing
{
    public static class BeaconServiceProviders
    {
        public const string AltBeacon = "ALTBEACON";
    }
}
