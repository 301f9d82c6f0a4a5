using System;
using System.Runtime.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// A rectangular hot spot, in screen pixels.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PlayerHotSpotRectangle : PlayerHotSpotShape
    {
        /// <summary>
        /// Leaves all four values at zero.
        /// </summary>
        public PlayerHotSpotRectangle()
        {
        }

        /// <summary>
        /// No checks are made, so a negative width or height is stored as given.
        /// </summary>
        public PlayerHotSpotRectangle(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        [DataMember]
        public double Left { get; set; }

        [DataMember]
        public double Top { get; set; }

        [DataMember]
        public double Width { get; set; }

        [DataMember]
        public double Height { get; set; }
    }
}
