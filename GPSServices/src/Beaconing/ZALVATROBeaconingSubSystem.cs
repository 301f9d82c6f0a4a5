/*
 * Defines the beacon data types passed across the IFWI beacon contracts and turns beacon activity
 * into events for subscribers. Beacons and regions compare equal when UniqueId and the three Id
 * strings match, and all other readings are ignored. ZALVATROBeaconDataNotifier turns monitoring
 * and ranging callbacks into events that carry a region, a state or a beacon collection.
 * ZALVATROBeaconServiceFactory hands out the AltBeacon service and forwards pause and resume to
 * it. ZALVATROBeaconSetup and ZALVATRORegionData can be read from JSON through TryParse methods
 * that report failure by returning false instead of throwing.
 */
using RENRORIX.Contracts;
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Runtime;
using Android.Content.PM;
using Android.Content.Res;
using ContentManager.Util;

namespace GPSServices.Beaconing
{
    /// <summary>
    /// Equality covers only UniqueId, Id1, Id2 and Id3, so two sightings of the same beacon with a
    /// different Distance, Rssi or address still compare equal.
    /// </summary>
    public class ZALVATROBeaconData : IFWIBeaconData
    {
        public string UniqueId { get; set; } //if provided
        public string Id1 { get; set; }
        public string Id2 { get; set; }
        public string Id3 { get; set; }
        public string Url { get; set; } //considered to be optional;
        public double Distance { get; set; }
        public string BluetoothAddress { get; set; }
        public string BluetoothName { get; set; }
        public int HashCode { get; set; }
        public int Manufacturer { get; set; }
        public int Rssi { get; set; }
        public int ServiceUuid { get; set; }
        public int TxPower { get; set; }
        public int BeaconTypeCode { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Any other type is never equal, even a ZALVATRORegionData with the same ids; string
            // == compares by value, and two null ids count as a match.
            if (!(obj is ZALVATROBeaconData)) return false;
            var data = obj as ZALVATROBeaconData;
            return data.UniqueId == UniqueId && 
                    data.Id1 == Id1 && data.Id2 == Id2 && 
                    data.Id3 == Id3;
        }

        public override int GetHashCode()
        {
            // The hash uses the same fields as Equals, so equal beacons land in the same bucket.
            unchecked
            {
                // With all four ids null each step adds 0, so the result is 17 * 31^4 = 15699857;
                // with real strings the products wrap silently inside unchecked instead of
                // throwing.
                int h = 17;
                h = h * 31 + (UniqueId?.GetHashCode() ?? 0);
                h = h * 31 + (Id1?.GetHashCode() ?? 0);
                h = h * 31 + (Id2?.GetHashCode() ?? 0);
                h = h * 31 + (Id3?.GetHashCode() ?? 0);
                return h;
            }
        }
    }

    public class ZALVATROBeaconRangeEventArgs : EventArgs, IFWIBeaconRangeEventArgs
    {
        public IFWIBeaconRegionData Region { get; set; }
        public ICollection<IFWIBeaconData> Beacons { get; set; }
    }

    public class ZALVATROBeaconMonitorEventArgs : EventArgs, IFWIBeaconMonitorEventArgs
    {
        public IFWIBeaconRegionData Region { get; set; }
        public int State { get; set; }
    }

    /// <summary>
    /// Each Did method raises its matching event with a new args object built from its arguments;
    /// with no subscribers the call does nothing.
    /// </summary>
    public class ZALVATROBeaconDataNotifier : IFWIBeaconServiceDataNotifier, IDisposable
    {
        public event EventHandler<IFWIBeaconMonitorEventArgs> BeaconMonitoringEnteredRegion;
        public event EventHandler<IFWIBeaconMonitorEventArgs> BeaconMonitoringExitedRegion;
        public event EventHandler<IFWIBeaconRangeEventArgs> BeaconRangingRangedBeacons;

        public void BeaconMonitoringDidEnterRegion(
            IFWIBeaconRegionData region, int state)
        {
            BeaconMonitoringEnteredRegion?.Invoke(this,
                new ZALVATROBeaconMonitorEventArgs()
                {
                    Region = region,
                    State = state,
                });
        }

        public void BeaconMonitoringDidExitRegion(IFWIBeaconRegionData region, int state)
        {
            BeaconMonitoringExitedRegion?.Invoke(this,
                new ZALVATROBeaconMonitorEventArgs()
                {
                    Region = region,
                    State = state,
                });
        }

        public void BeaconRangingDidRangeBeacons(
            IFWIBeaconRegionData region, 
            ICollection<IFWIBeaconData> beacons)
        {
            BeaconRangingRangedBeacons?.Invoke(this,
                new ZALVATROBeaconRangeEventArgs()
                {
                    Region = region,
                    Beacons = beacons,
                });
        }

        /// <summary>
        /// Dropping every subscriber means later Did calls raise nothing; the notifier itself keeps
        /// working and can be subscribed to again.
        /// </summary>
        public void Dispose()
        {
            BeaconMonitoringEnteredRegion = null;
            BeaconMonitoringExitedRegion = null;
            BeaconRangingRangedBeacons = null;
        }
    }

    public static class ZALVATROBeaconServiceFactory
    {
        /// <summary>
        /// Every name, known or not, yields the same AltBeacon instance from GetInstance; a null
        /// name throws at ToUpper.
        /// </summary>
        public static IFWIBeaconService CreateBeaconService(string beaconServiceName)
        {
            IFWIBeaconService returnService;
            switch (beaconServiceName.ToUpper())
            {
                case "ALTBEACON":
                    returnService = GPSServices.Beaconing.AltBeacon.AltBeaconService.GetInstance();
                    break;
                default:
                    returnService = GPSServices.Beaconing.AltBeacon.AltBeaconService.GetInstance();
                    break;
            }
            return returnService;
        }
        
        /// <summary>
        /// Pause and resume forward to static AltBeacon methods, the only backend this factory
        /// knows.
        /// </summary>
        public static void PauseAllServices()
        {
            GPSServices.Beaconing.AltBeacon.AltBeaconService.PauseBeaconingService();
        }

        public static void ResumeAllServices()
        {
            GPSServices.Beaconing.AltBeacon.AltBeaconService.ResumeBeaconingService();
        }
    }


    /// <summary>
    /// Describe how beacons are provides to the code process
    /// </summary>
    public class ZALVATROBeaconSetup
    {
        /// <summary>
        /// Defaults to the name the factory matches; a parsed JSON setup may replace it.
        /// </summary>
        public string BeaconingBackendAPI = "ALTBEACON";

        public List<ZALVATRORegionData> BeaconRegions = new List<ZALVATRORegionData>();
        public List<string> BeaconLayouts = new List<string>();

        public bool StartMonitoringOnBeaconServiceConnect;
        public bool StartMonitoringOnEnterRegion;
        
        public bool StartRangingOnBeaconServiceConnect;
        public bool StartRangingOnEnterRegion;
        public bool StopRangingOnExitRegion;

        /// <summary>
        /// Any exception from the serializer is swallowed, leaving outParsed null and returning
        /// false; true means only that a non-null object came back, not that any field was present.
        /// </summary>
        public static bool TryParseBeaconSetup(string json, out ZALVATROBeaconSetup outParsed)
        {
            var r = false;
            outParsed = null;
            try
            {
                JsonSerializer<ZALVATROBeaconSetup> serializer = new JsonSerializer<ZALVATROBeaconSetup>();
                outParsed = serializer.Deserialize(json);
                r = outParsed != null;
            }
            catch (Exception)
            {
                //ignore - no need to log this; we would get called once...
            }
            return r;
        }
        
    }

    /// <summary>
    /// Compared like a beacon, on UniqueId and the three ids only; BluetoothAddress and the
    /// HashCode property play no part.
    /// </summary>
    public class ZALVATRORegionData : IFWIBeaconRegionData
    {
        public string UniqueId { get; set; } //if provided
        public string Id1 { get; set; }
        public string Id2 { get; set; }
        public string Id3 { get; set; }
        public string BluetoothAddress { get; set; }
        public int HashCode { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is ZALVATRORegionData)) return false;
            var data = obj as ZALVATRORegionData;
            return data.UniqueId == UniqueId &&
                data.Id1 == Id1 && data.Id2 == Id2 &&
                data.Id3 == Id3;
        }

        public override int GetHashCode()
        {
            // Every region hashes to 0, which stays consistent with Equals; hashed collections
            // then rely on Equals alone to tell regions apart.
            return 0;
        }

        public static bool TryParseRegionData(string json, out ZALVATRORegionData outParsed)
        {
            var r = false;
            outParsed = null;
            try
            {
                JsonSerializer<ZALVATRORegionData> serializer = new JsonSerializer<ZALVATRORegionData>();
                outParsed = serializer.Deserialize(json);
                r = outParsed != null;
            }
            catch (Exception)
            {
                //ignore - no need to log this; we would get called once...
            }
            return r;
        }

        /// <summary>
        /// Expects a JSON array and follows the same swallow-and-return-false rule as
        /// TryParseRegionData.
        /// </summary>
        public static bool TryParseRegionDataList(string json, out List<ZALVATRORegionData> outParsed)
        {
            var r = false;
            outParsed = null;
            try
            {
                JsonSerializer<List<ZALVATRORegionData>> serializer = new JsonSerializer<List<ZALVATRORegionData>>();
                outParsed = serializer.Deserialize(json);
                r = outParsed != null;
            }
            catch (Exception)
            {
                //ignore - no need to log this; we would get called once...
            }
            return r;
        }
    }

    /// <summary>
    /// Lets sets and lookups of IFWIBeaconRegionData use each region's own Equals and GetHashCode.
    /// </summary>
    public class BeaconRegionDataComparer : IEqualityComparer<IFWIBeaconRegionData>
    {
        public bool Equals(IFWIBeaconRegionData x, IFWIBeaconRegionData y)
        {
            // A null x is never equal to anything, not even a null y; a null y reaches x.Equals,
            // which for ZALVATRORegionData returns false.
            return x != null && x.Equals(y);
        }

        public int GetHashCode(IFWIBeaconRegionData x)
        {
            // A null argument throws here.
            return x.GetHashCode();
        }
    }
}
