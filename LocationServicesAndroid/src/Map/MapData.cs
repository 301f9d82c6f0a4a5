using ZalvaTro.Contracts.Players;
using ZalvaTro.Download;
using CommonShared;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
namespace LocationServices.Map
{
    /// <summary>
    /// Holds the map's geographic corners, image file names, tracker focal point and location
    /// update settings. Latitude and longitude are decimal degrees, as in the property names.
    /// </summary>
    public class MapData
    {
        #region Properties
        /// <summary>
        /// Top left longitude
        /// </summary>
        public double TopLeftLongitudeDecimalValue { get; set; }
        /// <summary>
        /// Top left latitude
        /// </summary>
        public double TopLeftLatitudeDecimalValue { get; set; }
        /// <summary>
        /// Bottom right longitude
        /// </summary>
        public double BotRightLongitudeDecimalValue { get; set; }
        /// <summary>
        /// Bottom right latitude
        /// </summary>
        public double BotRightLatitudeDecimalValue { get; set; }
        /// <summary>
        /// map file name
        /// </summary>
        public string MapImage { get; set; }
        /// <summary>
        /// tracker file name
        /// </summary>
        public string TrackerImage { get; set; }
        /// <summary>
        /// Tracker origin called "Focal Point" on Dashboard
        /// </summary>
        public float TrackerOriginX { get; set; }
        
        /// <summary>
        /// Tracker origin called "Focal Point" on Dashboard
        /// </summary>
        public float TrackerOriginY { get; set; }

        /// <summary>
        /// Whether the map may be rotated and zoomed.
        /// </summary>
        public bool AllowRotation { get; set; }

        public bool AllowZoom { get; set; }
        /// <summary>
        /// Minimum time between location updates, in milliseconds.
        /// </summary>
        public int MinTimeIntervalMS { get; set; }
        /// <summary>
        /// Minimum distance setting for location updates. The "MS" suffix is part of the name as it
        /// stands.
        /// </summary>
        public int MinMeterIntervalMS { get; set; }
        #endregion
    }
}
