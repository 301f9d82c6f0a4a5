/*
 * Mutable value type: a timestamped X/Y point, copied on each assignment.
 */
using System;

namespace ContentManager.DataModel
{
    public struct PlayerHotSpotSample
    {
        public DateTime TimeStamp;
        public double X;
        public double Y;
    }
}
