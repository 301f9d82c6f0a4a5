using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;

using ZalvaTro.Wayfinding;
using CommonShared;

namespace AlvoNo.Wayfinding.Locations
{
    /// <summary>
    /// Draws a beacon-tracked location asset as a colored range ellipse, a small square at its
    /// position, and a label with its id and distance.
    /// </summary>
    public class BeaconLocationComponent : ScreenComponent
    {
        #region Properties

        public LocationAssetData LocationData { get; private set; }
        /// <summary>
        /// When false, Draw skips all beacon rendering and only calls the base draw.
        /// </summary>
        public bool RenderBeaconRanges = true;

        #endregion

        #region Member Variables

        SpriteFont _BasicFont;

        /// <summary>
        /// Colors carry alpha 200 so the ranges stay partly see-through over the floor map; each
        /// one matches a TrackingState in Draw.
        /// </summary>
        private Color _Color_InRangeNotUsed = new Color(255, 165, 0, 200);
        private Color _Color_InRangeUsed = new Color(0, 255, 0, 200);
        private Color _Color_OutOfRange = new Color(255, 0, 0, 200);

        /// <summary>
        /// Outline thickness for the range ellipse, while _BeaconSize is the side of the square
        /// marking the beacon itself.
        /// </summary>
        private int _LineWidth = 20;
        private int _BeaconSize = 4;

        private Vector2 _Font_Scale = new Vector2(0.5f, 0.5f);

        ImagePanelRenderInformation _FloorImageRenderInfo = null;
        CoordinateSystem _CurrentCoordinateSystem = null;

        #endregion

        #region Constructors

        public BeaconLocationComponent(IGameScreen parentScreen,
                                       IMCPContentMgr contentManager,
                                       PanelScaler panel,
                                       LocationAssetData locationData,
                                       CoordinateSystem coordinateSystem)
            : base(parentScreen,
                   contentManager,
                   panel)
        {
            LocationData = locationData;
            SetCoordinateSystem(coordinateSystem);
            // Set before the font load, so the component counts as initialized even if no font
            // comes back; Draw checks for a null font before drawing text.
            Initialized = true;

            _BasicFont = _ContentManager.Load<SpriteFont>(this, MiscUtilityFunctions.GetSystemFontNameCloseToSize(16, "Open_Sans_Bold.xnb"));
        }

        #endregion

        #region Function Calls

        /// <summary>
        /// May be set to null; Draw then skips beacon rendering until a coordinate system is given
        /// again.
        /// </summary>
        public void SetCoordinateSystem(CoordinateSystem system)
        {
            _CurrentCoordinateSystem = system;
        }
        // Assets use a coordinate system in which the root floor image is located at position [0,0] with a size of 1.0f x 1.0f.
        // But the Floor Level Image Panel might contain another image that only represents a portion of the total area that a 
        // map might want to cover.  The example we are seeing today has only one, single image panel as the PanelMap is calculating, 
        // but this is an example where we no longer want to assume that the root image position is at [0,0].  We might have dragged to 
        // another part of a map, and so we're now seeing the image in another position and/or at another scale.  
        // To more accurately display items in a position relative to the root floor image, we can use this function to envelope the 
        // transformation between the root image and the scene image (or "Panel Floor") on which we are are drawing.
        public void AdjustBeaconCoordinatesForLoadedFloorImage(ImagePanelRenderInformation renderInfo)
        {
            _FloorImageRenderInfo = renderInfo;
        }

        #endregion

        #region Draw Methods

        public override void Draw()
        {
            // Both a parsed beacon ID and a distance reading are needed; assets without a beacon
            // or without a reading draw nothing extra.
            if (RenderBeaconRanges && LocationData.HasBeaconID && LocationData.LastKnownDistanceData != null)
            {
                // We're tracking our distance to something, so let's show the user where it is and how close they are.
                if (_CurrentCoordinateSystem != null && _FloorImageRenderInfo != null)
                {
                    // Copies the shared value once, so every later step in this frame uses the
                    // same distance and state even if the tracker updates it from another thread.
                    LocationAssetData.BeaconDistanceData distance = new LocationAssetData.BeaconDistanceData(LocationData.LastKnownDistanceData);
                    if (distance != null && distance.Valid)
                    {
                        if (LocationData != null)
                        {
                            // The location data is the [Actual] position stored with the asset.
                            // We need to convert the [Actual] position (with unit size being a 
                            // few raw pixels applied to a 1024x1024 image) based on where the 
                            // Image is located (inside TransformationCanvas panel) and at what scale.
                            Vector2 rootImagePosition = _CurrentCoordinateSystem.ActualToPixelsVector(LocationData.Location.Position);

                            // All the data for adjusting the position according to what we are viewing as the [Map Image] on our screen has been stored
                            // in _FloorImageRenderInfo, so use that information to adjust the "Root" image position into what we want to [view] the
                            // location icons.  Here we're using the RenderPosition, and the RenderScale, 

                            Vector2 location = rootImagePosition * _FloorImageRenderInfo.RenderScale + _FloorImageRenderInfo.RenderPosition;

                            // We're going to use ellipses to indicate our distance from these beacons.
                            // To create the Ellipses, we need to think about the scale that was originally used to store the 
                            // information for this render. We do this because the [Distance] is based on Real world coordinates, and the rest of the
                            // information we are going to be drawing on the screen is based on pixel coordinates that correspond to the real world scale that was originally set.
                            // Tracking these beacons is still going to be based on "Pixel Real-World Scale", so we need to convert those [Android based meters] into pixels on screen.  
                            Vector2 beaconRenderingScale = new Vector2(1.0f / _CurrentCoordinateSystem.VectorScale.X, 1.0f / _CurrentCoordinateSystem.VectorScale.Y);

                            // Take into account the RenderScale that we used to set the map renderer to render in a different 
                            // scale (so we can draw bigger markers, etc, that don't get too small or [pixelate] too much) than what
                            // was loaded for us.
                            beaconRenderingScale *= _FloorImageRenderInfo.RenderScale;
                            // The cast truncates, so distances under one pixel give an ellipse
                            // with zero width or height.
                            int widthOfEllipse = (int)(distance.Distance * beaconRenderingScale.X);
                            int heightOfEllipse = (int)(distance.Distance * beaconRenderingScale.Y);

                            // Black is only used if the state is not one of the three listed
                            // cases.
                            Color theColor = Color.Black;
                            switch (distance.State)
                            {
                                case LocationAssetData.BeaconDistanceData.TrackingState.IN_RANGE_NOT_USED:
                                    theColor = _Color_InRangeNotUsed;
                                    break;
                                case LocationAssetData.BeaconDistanceData.TrackingState.IN_RANGE_USED:
                                    theColor = _Color_InRangeUsed;
                                    break;
                                case LocationAssetData.BeaconDistanceData.TrackingState.OUT_OF_RANGE:
                                    {
                                        // Let's make the out of range indicator smaller.
                                        widthOfEllipse = 6;
                                        heightOfEllipse = 6;
                                        theColor = _Color_OutOfRange;
                                    }
                                    break;
                            }

                            // We're going to need this in a second...
                            Vector2 centerOfEllipse = new Vector2(widthOfEllipse / 2f, heightOfEllipse / 2f);

                            // Render the Outline of the Location Indicator.
                            _Engine.DrawEllipseObject(Panel,
                                                      location,
                                                      widthOfEllipse,
                                                      heightOfEllipse,
                                                      theColor,
                                                      0.0f,
                                                      _LineWidth,
                                                      centerOfEllipse,
                                                      Vector2.One,
                                                      Depth,
                                                      null,
                                                      false,
                                                      false,
                                                      true);

                            _Engine.DrawRectObject(Panel,
                                                   location,
                                                   _BeaconSize,
                                                   _BeaconSize,
                                                   theColor,
                                                   0.0f,
                                                   new Vector2(_BeaconSize / 2, _BeaconSize / 2),
                                                   Vector2.One,
                                                   Depth);

                            // Render the text about the location beacon data we are seeing (name followed by distance).
                            if (_BasicFont != null)
                            {
                                // The id is null when no region data exists, and string.Format
                                // then leaves the first line empty.
                                string displayString = string.Format("{0}\n{1}m", LocationData.BeaconRegionData?.UniqueId, distance.Distance);
                                Vector2 textSize = _BasicFont.MeasureString(displayString);

                                _Engine.DrawStringObject(Panel,
                                                         _BasicFont,
                                                         displayString,
                                                         location,
                                                         theColor,
                                                         0.0f,
                                                         textSize / 2.0f,
                                                         _Font_Scale,
                                                         SpriteEffects.None,
                                                         Depth);
                            }
                        }
                    }
                }
            }

            base.Draw();
        }

        #endregion

        public override void SignalTicketOfItemReset()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
