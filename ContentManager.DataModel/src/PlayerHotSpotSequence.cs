using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Touches on hot spots of the screen that, followed by the access code, run a script on the
    /// player.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PlayerHotSpotSequence : ICloneable
    {
        /// <summary>
        /// The access code to enter after the spots are touched.
        /// </summary>
        [DataMember]
        public string AccessCode { get; set; }

        /// <summary>
        /// The spots to touch, in order.
        /// </summary>
        [DataMember]
        public PlayerHotSpotShape[] Spots { get; set; }

        /// <summary>
        /// The script to run.
        /// </summary>
        [DataMember]
        public string Script { get; set; }

        /// <summary>
        /// The spots are cloned too.
        /// </summary>
        public object Clone()
        {
            return new PlayerHotSpotSequence
            {
                AccessCode = AccessCode,
                Spots = Spots?.Select(spot => (PlayerHotSpotShape)spot.Clone()).ToArray(),
                Script = Script
            };
        }
    }
}
