using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// An area of the screen that takes part in a hot spot sequence.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(PlayerHotSpotRectangle))]
    [XmlInclude(typeof(PlayerHotSpotRectangle))]
    public abstract class PlayerHotSpotShape : ICloneable
    {
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
