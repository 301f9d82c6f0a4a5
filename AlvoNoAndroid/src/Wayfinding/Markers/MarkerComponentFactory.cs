/*
 * Builds map markers for a panel from marker data. The constructor rejects a null screen, content
 * manager or data helper, and keeps them to pass to every marker it creates. Create sizes a square
 * component from the end diameter, centres its origin and cancels the panel's scale, then picks
 * the beacon or plain marker type from the animated flag. Both types get the same position, origin
 * and scale.
 */
using System;
using ContentManager.DataModel.Wayfinding;
using Microsoft.Xna.Framework;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;

namespace AlvoNo.Wayfinding.Markers
{
    /// <summary>
    /// Builds markers sized to their end diameter and placed at the map location. Animated markers
    /// become beacon markers.
    /// </summary>
    public class MarkerComponentFactory
    {
        public IGameScreen MarkerParentScreen { get; }

        public IMCPContentMgr MarkerContentManager { get; }

        public IExpandingDataHelper DataHelper { get; }

        #region Constructors

        public MarkerComponentFactory(IGameScreen markerParentScreen, IMCPContentMgr markerContentManager, IExpandingDataHelper dataHelper)
        {
            if (markerParentScreen == null)
            {
                throw new ArgumentNullException(nameof(markerParentScreen));
            }

            if (markerContentManager == null)
            {
                throw new ArgumentNullException(nameof(markerContentManager));
            }

            if (dataHelper == null)
            {
                throw new ArgumentNullException(nameof(dataHelper));
            }

            MarkerParentScreen = markerParentScreen;
            MarkerContentManager = markerContentManager;
            DataHelper = dataHelper;
        }

        #endregion

        /// <summary>
        /// Only null arguments are rejected here. The beacon constructor clamps its own
        /// out-of-range ring values.
        /// </summary>
        public MarkerComponent Create(PanelScaler markerPanel, MarkerData markerData)
        {
            if (markerPanel == null)
            {
                throw new ArgumentNullException(nameof(markerPanel));
            }

            if (markerData == null)
            {
                throw new ArgumentNullException(nameof(markerData));
            }

            MarkerComponent returnComponent;

            // The marker is square, with the end diameter as both sides, so the largest beacon
            // ring fits in it.
            var markerWidth = markerData.MarkerProperties.EndDiameter;
            var markerHeight = markerWidth;

            var position = new Vector2((float)markerData.Data.Location.X, (float)markerData.Data.Location.Y);
            // With the origin at the centre, the marker is centred on the map location. For
            // example, an end diameter of 40 gives an origin of (20, 20).
            var origin = new Vector2(markerWidth / 2f, markerHeight / 2f);
            // The inverse of the panel scale keeps markers at a constant on-screen size whatever
            // the panel's zoom.
            var scale = Vector2.Divide(Vector2.One, markerPanel.Scale);

            // The object initializer runs after the constructor. For a beacon, the rings are
            // already built from the width and height when Position, Origin and Scale are
            // assigned.
            if (markerData.MarkerProperties.IsAnimated)
            {
                returnComponent = new BeaconMarkerComponent(MarkerParentScreen, MarkerContentManager,
                    markerPanel, DataHelper, markerWidth, markerHeight, markerData)
                {
                    Position = position,
                    Origin = origin,
                    Scale = scale
                };
            }
            else
            {
                returnComponent = new MarkerComponent(MarkerParentScreen, MarkerContentManager,
                    markerPanel, DataHelper, markerWidth, markerHeight, markerData)
                {
                    Position = position,
                    Origin = origin,
                    Scale = scale
                };
            }

            // Setup of text or image is deferred to the marker's first Update, so the caller must
            // add the returned marker to an updating screen.
            return returnComponent;
        }
    }
}
