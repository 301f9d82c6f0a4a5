// Stands in for the AltBeacon library's BeaconParser: a beacon layout; the beacon type code its matcher term
// ("m:2-3=beac") names decides which beacons the parser accepts.
using System;
using System.Globalization;

namespace AltBeaconOrg.BoundBeacon
{
    public partial class BeaconParser : Java.Lang.Object
    {
        /// <summary>
        /// Null when the layout has no matcher term.
        /// </summary>
        internal int? MatchingBeaconTypeCode { get; private set; }

        public BeaconParser SetBeaconLayout(string beaconLayout)
        {
            MatchingBeaconTypeCode = null;
            foreach (string term in beaconLayout.Split(','))
            {
                int equals = term.IndexOf('=');
                int code;
                if (term.Trim().StartsWith("m:", StringComparison.Ordinal) && equals > 0
                    && int.TryParse(term.Substring(equals + 1).Trim(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                {
                    MatchingBeaconTypeCode = code;
                }
            }
            return this;
        }
    }
}
