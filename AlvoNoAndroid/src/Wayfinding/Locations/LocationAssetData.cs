/*
 * Wraps one map asset for wayfinding. The constructor copies the asset's location and pairs its
 * attribute values with caller-supplied names by index. It then treats a parseable BEACONID
 * attribute as the beacon region to track. LastKnownDistanceData is a lock-guarded slot that
 * tracking code writes and drawing code, such as BeaconLocationComponent, copies before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ContentManager.DataModel.Wayfinding;

using RENRORIX.Contracts;

using GPSServices.Beaconing;

namespace AlvoNo.Wayfinding.Locations
{
    public class LocationAssetData
    {
        #region Nested Class

        /// <summary>
        /// Holds one distance reading and its tracking state. The setters are private, so a reading
        /// can only be built through the constructors.
        /// </summary>
        public class BeaconDistanceData
        {
            public TrackingState State { get; private set; }
            public float Distance { get; private set; }
            public bool Valid { get; private set; }

            public enum TrackingState
            {
                OUT_OF_RANGE,
                IN_RANGE_NOT_USED,
                IN_RANGE_USED
            };

            private BeaconDistanceData()
            {
            }
            public BeaconDistanceData(float distance, TrackingState state)
            {
                Distance = distance;
                State = state;
                Valid = true;
            }
            /// <summary>
            /// Copy constructor used by readers of LastKnownDistanceData. A null source gives Valid
            /// false, Distance 0 and State OUT_OF_RANGE, the enum's zero member, so callers test
            /// Valid rather than null.
            /// </summary>
            public BeaconDistanceData(BeaconDistanceData data)
            {
                if (data != null)
                {
                    Distance = data.Distance;
                    State = data.State;
                    Valid = true;
                }
                else
                {
                    Valid = false;
                }
            }
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (!(obj is BeaconDistanceData))
                {
                    return false;
                }
                BeaconDistanceData data = obj as BeaconDistanceData;

                // Equality uses exact float comparison of Distance plus State and ignores Valid.
                return data.Distance == Distance && data.State == State;
            }
            public override int GetHashCode()
            {
                return 0;
            }
        }
        #endregion
        
        #region Member Variables

        // internal variables needed to access data
        private Asset _LocationAsset;

        // pre-defined attributes of an asset
        public const string BEACON_ID_ATTRIBUTE = "BEACONID";

        // secondary cache variables used to track last known distance data (when being asked by another component), differenciated from internal used variable and locked with object
        private BeaconDistanceData _LastKnowDistanceData;
        /// <summary>
        /// The getter and setter share this lock, so a reader never sees a half-assigned reference
        /// from another thread.
        /// </summary>
        private object _DistanceDataLock = new object();

        #endregion

        #region Properties

        public MapLocation Location { get; private set; }
        public Dictionary<string, string> Attributes { get; private set; } = new Dictionary<string, string>();

        public string BeaconID { get; private set; }
        public bool HasBeaconID { get; private set; }
        public IFWIBeaconRegionData BeaconRegionData { get; private set; }

        public BeaconDistanceData LastKnownDistanceData
        {
            get
            {
                lock (_DistanceDataLock)
                {
                    return _LastKnowDistanceData;
                }
            }
            set
            {
                lock (_DistanceDataLock)
                {
                    // This is a reference comparison, because the class overloads no operator. A
                    // new but value-equal reading still replaces the stored one.
                    if (_LastKnowDistanceData != value)
                    {
                        _LastKnowDistanceData = value;
                    }
                }
            }
        }

        #endregion

        #region Constructors

        public LocationAssetData(Asset locationAsset, List<string> attributeNames)
        {
            _LocationAsset = locationAsset;

            // With a null asset, Location stays null and Attributes stays empty, so the beacon
            // check below fails and HasBeaconID remains false.
            if (_LocationAsset != null)
            {
                Location = _LocationAsset.Location;

                // asset attribute list might not have any names assigned, so assume an empty list can be assigned and skip
                // assume the length of the given attribute name list and given asset attribute list are equal and will allow
                // for a 1-to-1 relationship between asset index and attribute name index
                if (attributeNames != null && attributeNames.Any() &&
                    locationAsset.Attributes != null && locationAsset.Attributes.Any() &&
                    attributeNames.Count == locationAsset.Attributes.Count())
                {
                    // Pairing happens only when both lists are non-empty and equal in length; any
                    // mismatch leaves Attributes empty.
                    for (int index = 0; index < attributeNames.Count; index++)
                    {
                        // Names are uppercased so the BEACONID lookup ignores the case of the
                        // supplied name. If two names collapse to one key, the first index wins.
                        // For example, "BeaconId" and "beaconid" with values "a" and "b" store
                        // only BEACONID = "a".
                        string attributeName = attributeNames[index].ToUpper();
                        if (!Attributes.ContainsKey(attributeName))
                        {
                            Attributes.Add(attributeName, locationAsset.Attributes.ElementAt(index));
                        }
                    }
                }
            }
            
            if (Location != null && Attributes != null && Attributes.Any() && Attributes.ContainsKey(BEACON_ID_ATTRIBUTE))
            {
                BeaconID = Attributes[BEACON_ID_ATTRIBUTE];
                // BeaconID keeps the raw string even if parsing fails. HasBeaconID and
                // BeaconRegionData are set only on a successful, non-null parse.
                if (ZALVATRORegionData.TryParseRegionData(BeaconID, out ZALVATRORegionData region) && region != null)
                {
                    HasBeaconID = true;
                    BeaconRegionData = region;
                }
            }
        }

        #endregion
    }
}
