/*
 * Lets a bound client reach the geofencing service directly through the reference given at
 * construction.
 */
using Android.OS;

namespace GPSServices.Geofencing
{
    public class ZALVATROGeofencingBinder : Binder
    {
        ZALVATROGeofencingService _Serivce;

        public ZALVATROGeofencingBinder(ZALVATROGeofencingService service)
        {
            _Serivce = service;
        }

        public ZALVATROGeofencingService GetGeofencingService()
        {
            return _Serivce;
        }
    }
}
