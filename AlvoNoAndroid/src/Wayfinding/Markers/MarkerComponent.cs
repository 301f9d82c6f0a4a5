/*
 * Base map marker that shows framed text and/or an image centred in its panel and turns taps into
 * an OnMarkerPressed notification. Child components are built on the first Update, not in the
 * constructor. After that, font-configuration callbacks and image loading only set flags, and
 * Update consumes those flags to resize the text frame or to size and reveal the image once it has
 * loaded. Taps on the marker and on associated area polygons reach the same handler, and Dispose
 * unhooks those handlers and releases the children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.DataManagement;
using Common.Engine;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using AlvoNo.LiveData;
using AlvoNo.WayFinding.Areas;
using static Logging;
using DynamicUrl = ContentManager.DataModel.DynamicUrl;

namespace AlvoNo.Wayfinding.Markers
{
    public class MarkerComponent : PanelScaler
    {
        /// <summary>
        /// Both offsets place a child's depth just below the marker's, and the image goes lower
        /// than the text.
        /// </summary>
        private const float TextDepthOffset = -0.001f;
        private const float ImageDepthOffset = -0.002f;

        private const string ImageUrlChangedEvent = "ImageUrlChanged";

        private ShimHelper _ShimHelper;

        private bool _MarkerTextFormatChanged;
        private bool _MarkerImageChanged;
        private bool _MarkerImageVisible;

        public delegate void OnMarkerPressedDelegate(MarkerData pressedMarker);

        public OnMarkerPressedDelegate OnMarkerPressed;

        public IExpandingDataHelper DataHelper { get; }

        /// <summary>
        /// The Associated Area Polygons that this Marker belongs to.
        /// </summary>
        public List<AreaPolygonComponent> AssociatedAreaPolygons = new List<AreaPolygonComponent>();

        /// <summary>
        /// Represents the wayfinding text being drawn on a mapscreen
        /// </summary>
        public MarkerData MarkerData { get; }

        protected bool SetupCompleted { get; set; }
        protected FramedTextComponent Text { get; private set; }
        protected ImageComponent Image { get; private set; }

        #region Constructors

        public MarkerComponent(
            IGameScreen parentScreen,
            IMCPContentMgr contentManager,
            PanelScaler panel,
            IExpandingDataHelper dataHelper,
            int startingWidth,
            int startingHeight,
            MarkerData markerData)
            : base(parentScreen, contentManager, panel, "MarkerComponent", startingWidth, startingHeight)
        {
            if (dataHelper == null)
            {
                throw new ArgumentNullException(nameof(dataHelper));
            }

            if (markerData == null)
            {
                throw new ArgumentNullException(nameof(markerData));
            }

            DataHelper = dataHelper;
            MarkerData = markerData;

            // Membership in a parent GroupPanel is added here and removed in RemoveComponent.
            var groupPanel = ParentScaler as GroupPanel;
            groupPanel?.AddGroupMember(this);

            OnTouchGesture += OnMarkerTouched;
        }

        #endregion

        public override void Update(GameTime gameTime)
        {
            if (!SetupCompleted)
            {
                Setup();
            }

            if (Image != null)
            {
                // Reapplied every frame so the image stays hidden until UpdateMarkerImage confirms
                // that a new image has loaded.
                Image.Visible = _MarkerImageVisible;
            }

            if (_MarkerTextFormatChanged)
            {
                UpdateMarkerTextFormat();
            }

            if (_MarkerImageChanged)
            {
                UpdateMarkerImage();
            }

            base.Update(gameTime);
        }

        public override void RemoveComponent()
        {
            var groupPanel = ParentScaler as GroupPanel;
            groupPanel?.RemoveGroupMember(this);

            base.RemoveComponent();
        }

        /// <summary>
        /// Polygons are unhooked first, then the helper and children are released, and finally the
        /// marker's own touch handler and press subscribers are detached.
        /// </summary>
        public override void Dispose()
        {
            ClearExistingAreaPolygons();

            _ShimHelper?.Dispose();
            _ShimHelper = null;

            Text?.Dispose();
            Text = null;

            Image?.Dispose();
            Image = null;

            OnTouchGesture -= OnMarkerTouched;
            OnMarkerPressed = null;

            base.Dispose();
        }

        protected virtual void Setup()
        {
            if (!string.IsNullOrWhiteSpace(MarkerData.MarkerText))
            {
                // Marker text becomes a text label when this is the you-are-here marker or has no
                // image text converter; otherwise the text is treated as an image URL.
                if (MarkerData.YouAreHere || MarkerData.ImageTextConverter == null)
                {
                    CreateMarkerText();
                }
                else
                {
                    CreateMarkerImage();
                    LoadMarkerImage(true);
                }
            }

            // The two image branches exclude each other on YouAreHere, so at most one image load
            // starts; a you-are-here marker with text gets both text and image.
            if (MarkerData.YouAreHere && MarkerData.YouAreHereImage != null)
            {
                CreateMarkerImage();
                LoadMarkerImage(true);
            }

            // Set even when neither text nor image was created, so Setup never runs again.
            SetupCompleted = true;
        }

        private void CreateMarkerText()
        {
            Text = new FramedTextComponent(Parent, _ContentManager, this)
            {
                Position = new Vector2(Width / 2f, Height / 2f),
                Depth = Depth + TextDepthOffset,
                Text = MarkerData.MarkerText
            };

            var markerProperties = MarkerData.MarkerProperties;
            _ShimHelper = new ShimHelper(Text, DataHelper.Variables, DataHelper);
            // Only a flag is set here, so remeasuring waits for the next Update.
            _ShimHelper.OnFontDataChangedEvent += () => { _MarkerTextFormatChanged = true; };
            _ShimHelper.ConfigureFont(markerProperties.TextFormat, markerProperties.Label);
        }

        private void UpdateMarkerTextFormat()
        {
            // Size is rounded up to whole pixels and the origin is centred; a measured 41.2 × 15.6
            // becomes 42 × 16 with origin (21, 8).
            var size = Text.MeasureText();

            Text.Width = (int)Math.Ceiling(size.X);
            Text.Height = (int)Math.Ceiling(size.Y);
            Text.Origin = new Vector2(Text.Width / 2f, Text.Height / 2f);

            Type frameStyle;
            Color frameBackgroundColor;
            Color frameBorderColor;
            int frameBorderThickness;

            _ShimHelper.GetLastConfiguredFrameInformation(
                out frameStyle,
                out frameBackgroundColor,
                out frameBorderColor,
                out frameBorderThickness);

            Text.SetFrameStyle(frameStyle);
            Text.FrameBackgroundColor = frameBackgroundColor;
            Text.FrameBorderColor = frameBorderColor;
            Text.FrameBorderThickness = frameBorderThickness;

            _MarkerTextFormatChanged = false;
        }

        private void CreateMarkerImage()
        {
            // This guard makes both Setup branches share a single image.
            if (Image != null)
            {
                return;
            }

            var offsetX = Width / 2f;
            var offsetY = Height / 2f;

            if (MarkerData.YouAreHere && MarkerData.YouAreHereImage != null)
            {
                offsetX += (float)MarkerData.YouAreHereImage.OffsetX;
                offsetY += (float)MarkerData.YouAreHereImage.OffsetY;
            }

            Image = new ImageComponent(Parent, _ContentManager, this)
            {
                Position = new Vector2(offsetX, offsetY),
                Depth = Depth + ImageDepthOffset,
                ScaleMode = ImageScaleMode.FitRetainingAspect.ToString()
            };
        }

        private void LoadMarkerImage(bool addWatcher)
        {
            // A you-are-here image uses its configured URL; otherwise the marker text is wrapped
            // as a dynamic URL.
            var markerImageUrl = MarkerData.YouAreHere && MarkerData.YouAreHereImage != null
                ? MarkerData.YouAreHereImage.ImageUrl
                : new DynamicUrl(MarkerData.MarkerText);

            IAssetTicket ticket = null;
            var eventCollection = new RENRORIXSystemEventCollection();

            DataHelper.AllowExpandToContent = true;
            DataHelper.ExpandFile(markerImageUrl, 30000d, ref ticket, eventCollection, false);

            // A file ticket is read directly. Any other medium holds image content that names the
            // real image URL, which a second expansion then fetches.
            if (ticket != null)
            {
                if (ticket.Storage.Medium == AssetStorageMedium.File)
                {
                    // The marker text is actually the path for an image
                    Image.Visible = _MarkerImageVisible = false;
                    Image.Read(ticket);
                    _MarkerImageChanged = true;
                }
                else
                {
                    // Extract the ImageContent from the downloaded file.
                    var imageContent = WayfindingHelper.GetImageContentFromTicket(ticket);
                    if (imageContent != null)
                    {
                        // Create an AssetUrl that points directly to the resolved url of the image and expand it.
                        var downloadUrl = new AssetUrl
                        {
                            UpdateIntervalString =
                                imageContent.UpdateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture)
                        };
                        downloadUrl.UpdatedUrl(imageContent.DynamicUrl.GetResolved());

                        // The first ticket is released and cleared before the second ExpandFile
                        // fills the same variable by ref.
                        ticket.Dispose();
                        ticket = null;

                        DataHelper.ExpandFile(downloadUrl, ref ticket, eventCollection);
                        if (ticket != null)
                        {
                            Image.Visible = _MarkerImageVisible = false;
                            Image.Read(ticket);
                            _MarkerImageChanged = true;
                        }
                    }
                }
            }

            // Events from both expansions share one collection. Only the initial load registers
            // the callback, and the callback reloads with addWatcher false, so it is never
            // registered twice.
            if (addWatcher && eventCollection.Events.Any())
            {
                ECHelper.Add(ImageUrlChangedEvent, eventCollection, ImageUrlChangedCallback);
            }
        }

        private void ImageUrlChangedCallback(IMCPSystemEventCollection eventCollection)
        {
            LoadMarkerImage(false);
        }

        private void UpdateMarkerImage()
        {
            // Until the new image reports loaded, _MarkerImageChanged stays set and this check is
            // retried on the next Update.
            if (Image.StatusCode != (int)ImageComponent.StatusCodes.NEWIMAGELOADED)
            {
                return;
            }

            int width = Image.ImageSize.X;
            int height = Image.ImageSize.Y;

            if (MarkerData.YouAreHere && MarkerData.YouAreHereImage != null)
            {
                // Limit the width/height if wayfinding config says so.

                var markerImage = MarkerData.YouAreHereImage;

                // A maximum of 0 or less means no limit; an image of 400 × 300 with MaxWidth 200
                // and no MaxHeight is sized 200 × 300.
                if (markerImage.MaxWidth > 0)
                {
                    width = Math.Min(Image.ImageSize.X, (int) markerImage.MaxWidth);
                }

                if (markerImage.MaxHeight > 0)
                {
                    height = Math.Min(Image.ImageSize.Y, (int) markerImage.MaxHeight);
                }
            }

            Image.Width = width;
            Image.Height = height;
            Image.Origin = new Vector2(width / 2f, height / 2f);

            _MarkerImageChanged = false;
            _MarkerImageVisible = true;
        }

        private void OnMarkerTouched(GestureSample sample, ref bool handled)
        {
            // Acts only on taps that an earlier handler has already marked handled.
            if (!handled || sample.GestureType != Microsoft.Xna.Framework.Input.Touch.GestureType.Tap)
            {
                return;
            }

            OnMarkerPressed?.Invoke(MarkerData);

            // The tap on the marker has been handled but we need to translate and let the map screen get the event if listening
            handled = false;
        }

        public void SetAssociatedPolygons(List<AreaPolygonComponent> areaPolygons)
        {
            ClearExistingAreaPolygons();

            // Removing before adding keeps any polygon from holding the handler twice, and a null
            // list just clears the old set.
            areaPolygons?.ForEach(a =>
            {
                a.OnTouchGesture -= OnMarkerTouched;
                a.OnTouchGesture += OnMarkerTouched;

                AssociatedAreaPolygons.Add(a);
            });
        }

        private void ClearExistingAreaPolygons()
        {
            if (AssociatedAreaPolygons != null)
            {
                // Unsubscribing before clearing stops dropped polygons from forwarding taps to
                // this marker.
                AssociatedAreaPolygons.ForEach(a => a.OnTouchGesture -= OnMarkerTouched);
                AssociatedAreaPolygons.Clear();
            }
        }
    }
}
