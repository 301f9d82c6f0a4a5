using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// This class represents Map content and maintains a list of 
    /// content properties associated with the corresponding player component.
    /// </summary>
    public class MapContent : InteractiveContent
    {
        /// <summary>
        /// Marker effects are on by default; when false, markers are still drawn but without
        /// effects.
        /// </summary>
        private bool _animateMarkers = true;
        /// <summary>
        /// Spacing between floors in the building plan view. The setter ignores negative values, so
        /// this default stays until a value of zero or more is set.
        /// </summary>
        private int _buildingPlanFloorSpacing = 20;
        /// <summary>
        /// Shear for the building plan view. As with the spacing, the setter ignores negative
        /// values.
        /// </summary>
        private int _buildingPlanShear = 300;
        private bool _canShowBuildingPlan = true;
        private bool _canUserClose;
        private bool _canUserZoom = true;
        private string _floorFieldName;
        /// <summary>
        /// Empty padding by default, so floor plans use the full viewer area unless padding is
        /// configured.
        /// </summary>
        private ZalvaTro.Base.PaddingI _floorPlanPadding = ZalvaTro.Base.PaddingI.Empty;
        private Color _interactiveControlBackColor = Color.White;
        private bool _isInteractive = true;
        private MapLocation _youAreHereLocation;
        private IList<DynamicUrl> _floorUrls = new List<DynamicUrl>();
        private IList<TextConverter> _converters = new List<TextConverter>();
        private string _markerFieldName;
        /// <summary>
        /// This is the fallback text format for destination markers. FindMarkerTextFormat returns
        /// it when MarkerProperties or its TextFormat is null.
        /// </summary>
        private TextFormat _markerTextFormat = new TextFormat("Arial", 12, FontStyle.Bold, Color.White, ContentAlignment.MiddleCenter);
        private YouAreHereMarkerProperties _markerProperties;
        private bool _showBuildingPlanInitially = true;
        private string _xFieldName;
        private string _yFieldName;
        private YouAreHereMarkerProperties _youAreHereProperties;
        private string _youAreHereVariableName;
        private Point _zoomControlLocation = new Point(4, 4);
        /// <summary>
        /// The sign of each coordinate is stored as given. Nothing in this class normalizes the
        /// negative X value.
        /// </summary>
        private Point _closeControlLocation = new Point(-4, 4);
        private FloorData _floorData = new FloorData();
        private TransitionData _inTransition;
        private RouteAnimation _routeAnimation;
        /// <summary>
        /// The path color is stored as text, and PathColor converts it on every get and set. The
        /// text form is what gets serialized.
        /// </summary>
        private string _pathColorHtml = Forms.ColorToText(Color.Lime);
        private float _pathThickness = 6f;
        private LineDashStyle _pathStyle = LineDashStyle.Dash;
        private string _egressColorHtml = Forms.ColorToText(Color.Yellow);
        private float _egressThickness = 6f;
        private LineDashStyle _egressStyle = LineDashStyle.Dot;
        /// <summary>
        /// The default of five seconds is stored as ticks: 5 × 10,000,000 = 50,000,000.
        /// </summary>
        private long _interFloorDurationTicks = TimeSpan.FromSeconds(5).Ticks;
        private string _scaleSystemVariableName;
        private ZalvaTro.Wayfinding.RouteOptimizationMethod _optimizationMethod;
        private bool _useCustomViewerBounds;
        private Rectangle _customViewerBounds = Rectangle.Empty;
        /// <summary>
        /// Each background URL starts out as a non-null DynamicUrl with CopySource deployment. This
        /// means Urls and DependentPersistentItems include all three backgrounds unless they are
        /// set to null.
        /// </summary>
        private DynamicUrl _busyBackgroundUrl = new DynamicUrl(DeploymentBehavior.CopySource);
        private DynamicUrl _floorPlanBackgroundUrl = new DynamicUrl(DeploymentBehavior.CopySource);
        private DynamicUrl _buildingPlanBackgroundUrl = new DynamicUrl(DeploymentBehavior.CopySource);
        private PointAppearance _pathPointAppearance;
        private bool _drawAnnotatedPathPointsOnly = true;
        private MarkerImage _youAreHereMarkerImage;


        /// <summary>
        /// The constructor gives the default marker text format a circular green frame with a black
        /// border. Assign does not copy this field, so every instance keeps its own default frame.
        /// </summary>
        public  MapContent()
        {
            _markerTextFormat.Frame = new CircleLabelFrame()
                                          {
                                              BackColor = System.Drawing.Color.Green,
                                              BorderColor = System.Drawing.Color.Black
                                          };
        }


        /// <summary>
        /// Changes a content ID in the <see cref="AssociatedEventListUniqueId">associated 
        /// Event List</see> if it is in the <paramref name="idMapping"/> list.
        /// </summary>
        /// <param name="idMapping">
        /// A dictionary that maps the old content unique ID to a new content
        /// unique ID.
        /// </param>
        public virtual void UpdateReferences(IDictionary<Guid, Guid> idMapping)
        {
            // The same variable receives the parsed GUID and then the mapped one. If the ID does
            // not parse as a GUID, or has no entry in idMapping, the association is left
            // unchanged.
            Guid value;
            if (Guid.TryParse(this.AssociatedEventListUniqueId, out value) &&
                idMapping.TryGetValue(value, out value))
                this.AssociatedEventListUniqueId = value.ToString();
        }


        /// <summary>
        /// Gets the default duration.
        /// </summary>
        /// <value>The <see cref="T:TimeSpan"/> value indicating the default duration.</value>
        [XmlIgnore]
        public override TimeSpan DefaultDuration
        {
            // The default duration is fixed at ten minutes and is not persisted.
            get { return TimeSpan.FromMinutes(10); }
        }


        /// <summary>
        /// Gets or sets the dynamic URL.
        /// </summary>
        /// <value>The dynamic URL.</value>
        [XmlIgnore]
        public override DynamicUrl DynamicUrl
        {
            get { return base.DynamicUrl; }
            set { base.DynamicUrl = value; }
        }

        /// <summary>
        /// Gets or sets the idle timer duration.
        /// </summary>
        /// <value>The idle timer duration.</value>
        [XmlIgnore]
        public override TimeSpan IdleTimerDuration
        {
            get { return base.IdleTimerDuration; }
            set { base.IdleTimerDuration = value; }
        }


        /// <summary>
        /// Gets or sets the location of the You-Are-Here marker on the map.
        /// </summary>
        /// <value><see cref="MapLocation">Location</see> of the floor/position
        /// marking the user's current position.</value>
        [ExternalProperty("property_wayfindingYouAreHereLocation", false, false, 100, "youAreHere", false)]
        public virtual MapLocation YouAreHereLocation
        {
            get { return _youAreHereLocation; }
            // Changes go through ProcessChange so that they are recorded under the given
            // description. The setters that pass BaseLevel.Changed are the ones holding object
            // references rather than plain values.
            set { ProcessChange(ref _youAreHereLocation, value, "You Are Here location", BaseLevel.Changed); }
        }


        /// <summary>
        /// Gets or sets the name of a variable containing the You-Are-Here
        /// marker location in <see cref="MapLocationContentTypeConverter"/>
        /// format.
        /// </summary>
        /// <value>
        /// The name of the variable containing the You-Are-Here marker
        /// location.
        /// </value>
        [ExternalProperty("property_youAreHereVariable", false, false, 110, "youAreHere", false)]
        public virtual string YouAreHereVariableName
        {
            get { return _youAreHereVariableName; }
            set { ProcessChange(ref _youAreHereVariableName, value, "You Are Here variable"); }
        }

        /// <summary>
        /// <para>Gets or sets the information needed to manage deployment of the
        /// busy background image.</para>
        /// </summary>
        /// <remarks>
        /// By default, this object indicates that the image is located at the
        /// same directory as the map file, the image file is copied to the
        /// target deploy directory, and the image file remains in the target
        /// deploy directory after the map is shown.
        /// </remarks>
        [ExternalProperty("property_busyImageLocation")]
        public virtual DynamicUrl BusyBackgroundUrl
        {
            get { return _busyBackgroundUrl; }
            set { ProcessChange(ref _busyBackgroundUrl, value, "Busy background", BaseLevel.Changed); }
        }


        /// <summary>
        /// Gets or sets the paths to the image files of the several floors.
        /// </summary>
        /// <value>The list of <see cref="DynamicUrl"/> objects representing
        /// paths to the floor plan images.</value>
        [ExternalProperty("property_floorPlanLocations", false, true)]
        [XmlIgnore]
        public virtual IEnumerable<DynamicUrl> FloorUrls
        {
            get { return _floorUrls; }
            // A null value is replaced by an empty list, so _floorUrls is never null.
            // ProcessListChange updates the existing list object instead of replacing it.
            set
            {
                IEnumerable<DynamicUrl> floorUrls = value ?? new List<DynamicUrl>();
                ProcessListChange(_floorUrls, floorUrls, "Floor plans");
            }
        }

        /// <include file="AtomRenderer.xml" path="Documentation/ContentManager/Serializing/Member[@name='Serializable']/value/string" />
        [XmlArray("FloorUrls")]
        public virtual DynamicUrl[] SerializableFloorUrls
        {
            get { return new List<DynamicUrl>(FloorUrls).ToArray(); }
            // Deserialized values go through FloorUrls, so they take the same change-tracked path
            // as any other assignment.
            set { FloorUrls = new List<DynamicUrl>(value); }
        }


        /// <summary>
        /// Gets or sets converters used to convert You-Are-Here marker location
        /// text into a <see cref="MapLocation"/> object.
        /// </summary>
        /// <value>The converters.</value>
        [XmlIgnore]
        public virtual IEnumerable<TextConverter> Converters
        {
            get { return _converters; }
            // A null value becomes an empty list, which keeps _converters non-null for
            // DependentPersistentItems and for Assign.
            set
            {
                IEnumerable<TextConverter> converters = value ?? new List<TextConverter>();
                ProcessListChange(_converters, converters, "Map converters");
            }
        }

        /// <include file="AtomRenderer.xml" path="Documentation/ContentManager/Serializing/HelperProperty/string[@suffix='Converters']/value/string" />
        [XmlArray("Converters")]
        public virtual TextConverter[] SerializableConverters
        {
            get { return new List<TextConverter>(Converters).ToArray(); }
            set { Converters = new List<TextConverter>(value); }
        }


        /// <summary>
        /// Find the index of the floor image used in the map.
        /// </summary>
        /// <param name="url">
        /// The absolute or relative path to the floor plan image.
        /// </param>
        /// <param name="context">The playback context.</param>
        /// <returns>
        /// The zero-based index of the floor plan image at the
        /// <see cref="FloorUrls">floor plan image list</see> whose
        /// <see cref="DynamicUrl.GetResolved">resolved URL</see> equals the
        /// value of the <paramref name="url"/> parameter. -1 on not found.
        /// </returns>
        public virtual int IndexOfFloorUrl(DynamicUrl url, IPlayerContext context)
        {
            for (int index = 0; index < _floorUrls.Count; index++)
                if (_floorUrls[index].GetResolved(context).Equals(url))
                    return index;
            return -1;
        }


        /// <summary>
        /// Gets or sets the appearance information for the You-Are-Here marker.
        /// </summary>
        /// <value>A <see cref="YouAreHereMarkerProperties"/> object.</value>
        /// <remarks>
        /// The <see cref="YouAreHereMarkerProperties.TextFormat">
        /// TextFormat</see> and
        /// <see cref="YouAreHereMarkerProperties.Symbology">Symbology</see>
        /// properties allow you to configure settings when the
        /// <see cref="MarkerImage"/> property is not used or IsEnabled is
        /// set to <b>false</b>.
        /// </remarks>
        public virtual YouAreHereMarkerProperties YouAreHereProperties
        {
            get { return _youAreHereProperties; }
            set { ProcessChange(ref _youAreHereProperties, value, "You Are Here properties", BaseLevel.Changed); }
        }


        /// <summary>
        /// Gets or sets the appearance information for destination markers.
        /// </summary>
        /// <value>A <see cref="YouAreHereMarkerProperties"/> object.</value>
        /// <remarks>
        /// The <see cref="YouAreHereMarkerProperties.TextFormat">
        /// TextFormat</see> and
        /// <see cref="YouAreHereMarkerProperties.Symbology">Symbology</see>
        /// properties allow you to configure settings when the
        /// <see cref="DestinationMarkerImage"/> property is not used or
        /// IsEnabled is set to <b>false</b>.
        /// </remarks>
        public virtual YouAreHereMarkerProperties MarkerProperties
        {
            get { return _markerProperties; }
            set { ProcessChange(ref _markerProperties, value, "Destination marker properties", BaseLevel.Changed); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to animate markers.
        /// </summary>
        /// <value>
        /// <b>true</b> to animate markers; otherwise <b>false</b>.
        /// The default is <b>true</b>.
        /// </value>
        /// <remarks>
        /// If set to <b>false</b>, the map's You-Are-Here marker
        /// and destination markers are still shown (if applicable)
        /// but do not have any effects applied to them.
        /// </remarks>
        [ExternalProperty("property_animateMarkers")]
        public virtual bool AnimateMarkers
        {
            get { return _animateMarkers; }
            set { ProcessChange(ref _animateMarkers, value, "Animate markers"); }
        }


        /// <summary>
        /// Gets or sets the unique ID of the content associated with this
        /// MapContent object.
        /// </summary>
        /// <value>
        /// A string representing a globally unique ID that associates
        /// this content to other content.
        /// </value>
        /// <remarks>
        /// The associated content should be an <see cref="EventListContent"/>
        /// that you want to play back with the map content.
        /// </remarks>
        [ExternalProperty("property_associatedContent")]
        public virtual string AssociatedEventListUniqueId
        {
            // The association is held in the base Contents table under the key "Event List" rather
            // than in a field of its own.
            get
            {
                Guid uniqueId;
                // When the key is absent, TryGetValue leaves uniqueId as Guid.Empty, and the
                // getter then reports no association as null.
                Contents.TryGetValue("Event List", out uniqueId);
                if (Guid.Empty != uniqueId)
                    return uniqueId.ToString();
                return null;
            }
            set
            {
                // The string form of Guid.Empty is treated the same as null, so both clear the
                // association.
                var tempValue = value == Guid.Empty.ToString() ? null : value;
                // SetContent is skipped when the value is unchanged. A non-empty string that is
                // not a GUID makes the Guid constructor throw FormatException.
                if (tempValue != AssociatedEventListUniqueId)
                    SetContent("Event List",
                               String.IsNullOrEmpty(tempValue) ? Guid.Empty : new Guid(tempValue),
                               tempValue);
            }
        }


        /// <summary>
        /// Find the properties appropriate for the player behavior you want to change.
        /// </summary>
        /// <returns>A <see cref="TextFormat"/> object.</returns>
        /// <remarks>
        /// If your purpose is to configure the destination marker text format,
        /// the <see cref="MarkerProperties"/> object is used when the
        /// <see cref="MarkerProperties"/> object is not <b>null</b> and its
        /// <see cref="YouAreHereMarkerProperties.TextFormat"/> property is not
        /// <b>null</b>; otherwise, the <see cref="MarkerTextFormat"/>
        /// object is used.
        /// </remarks>
        public virtual TextFormat FindMarkerTextFormat()
        {
            // The TextFormat on MarkerProperties takes precedence. The constructor-built default
            // is used only when MarkerProperties or its TextFormat is null.
            if(MarkerProperties != null && MarkerProperties.TextFormat != null)
                return MarkerProperties.TextFormat;
            return _markerTextFormat;
        }


        /// <summary>
        /// References the field containing marker information.
        /// </summary>
        /// <value>
        /// The name of the <see cref="Channel"/> field containing marker
        /// information to use.
        /// </value>
        [ExternalProperty("property_markerFieldName", false, false, 100, "marker", false)]
        public virtual string MarkerFieldName
        {
            get { return _markerFieldName; }
            set { ProcessChange(ref _markerFieldName, value, "Marker Field"); }
        }

        /// <summary>
        /// References the field containing X coordinates.
        /// </summary>
        /// <value>
        /// The name of the <see cref="Channel"/> field containing the X
        /// coordinates to use when you need to store x, y, and floor number in
        /// three separate fields.
        /// </value>
        [ExternalProperty("property_xFieldName", false, false, 110, "marker", false)]
        public virtual string XFieldName
        {
            get { return _xFieldName; }
            set { ProcessChange(ref _xFieldName, value, "X field"); }
        }

        /// <summary>
        /// References the field containing Y coordinates.
        /// </summary>
        /// <value>
        /// The name of the <see cref="Channel"/> field containing the Y
        /// coordinates to use when you need to store x, y, and floor number in
        /// three separate fields.
        /// </value>
        [ExternalProperty("property_yFieldName", false, false, 120, "marker", false)]
        public virtual string YFieldName
        {
            get { return _yFieldName; }
            set { ProcessChange(ref _yFieldName, value, "Y field"); }
        }

        /// <summary>
        /// References the field containing floor information.
        /// </summary>
        /// <value>
        /// The name of the <see cref="Channel"/> field containing floor
        /// information to use if you need to store x, y, and floor number in
        /// three separate fields.
        /// </value>
        [ExternalProperty("property_floorFieldName", false, false, 130, "fieldName", false)]
        public virtual string FloorFieldName
        {
            get { return _floorFieldName; }
            set { ProcessChange(ref _floorFieldName, value, "Floor field"); }
        }


        /// <summary>
        /// Gets or sets a value indicating whether is interactive.
        /// </summary>
        /// <value><c>true</c> if this instance allows user interaction;
        /// otherwise, <c>false</c>.</value>
        [ExternalProperty("property_isInteractive")]
        public virtual bool IsInteractive
        {
            get { return _isInteractive; }
            set { ProcessChange(ref _isInteractive, value, "Map interactive"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether user may zoom.
        /// </summary>
        /// <value>
        /// <c>true</c> if this user is allowed to zoom; otherwise,
        /// <c>false</c>.
        /// </value>
        [ExternalProperty("property_canUserZoom", false, false, 100, "interactiveControl", false)]
        public virtual bool CanUserZoom
        {
            get { return _canUserZoom; }
            set { ProcessChange(ref _canUserZoom, value, "User may zoom"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether user may close.
        /// </summary>
        /// <value>
        /// <c>true</c> if this user is allowed to close; otherwise,
        /// <c>false</c>.
        /// </value>
        [ExternalProperty("property_canUserClose", false, false, 120, "interactiveControl", false)]
        public virtual bool CanUserClose
        {
            get { return _canUserClose; }
            set { ProcessChange(ref _canUserClose, value, "User may close"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether building plan view is accessible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to access the building plan view;
        /// otherwise, <c>false</c>.
        /// </value>
        public virtual bool CanShowBuildingPlan
        {
            get { return _canShowBuildingPlan; }
            set { ProcessChange(ref _canShowBuildingPlan, value, "Show building plan"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether building plan is initially shown.
        /// </summary>
        /// <value>
        /// <c>true</c> if building plan is initially shown;
        /// otherwise, <c>false</c>.
        /// </value>
        public virtual bool ShowBuildingPlanInitially
        {
            get { return _showBuildingPlanInitially; }
            set { ProcessChange(ref _showBuildingPlanInitially, value, "Building plan initially"); }
        }

        /// <summary>
        /// Gets or sets floor plan padding.
        /// </summary>
        /// <value><see cref="PaddingI"/> structure that holds the floor plan padding value.</value>
        [ExternalProperty("property_floorPlanPadding", false, false, 110, "floorPlan", false)]
        public virtual ZalvaTro.Base.PaddingI FloorPlanPadding
        {
            get { return _floorPlanPadding; }
            set { ProcessChange(ref _floorPlanPadding, value, "Floor plan padding"); }
        }

        /// <summary>
        /// <para>Gets or sets the information needed to manage deployment of the
        /// floor plan background image.</para>
        /// </summary>
        /// <remarks>
        /// By default, this object indicates that the image is located at the
        /// same directory as the map file, the image file is copied to the
        /// target deploy directory, and the image file remains in the target
        /// deploy directory after the map is shown.
        /// </remarks>
        [ExternalProperty("property_floorPlanImageLocation", false, false, 100, "floorPlan", false)]
        public virtual DynamicUrl FloorPlanBackgroundUrl
        {
            get { return _floorPlanBackgroundUrl; }
            set { ProcessChange(ref _floorPlanBackgroundUrl, value, "Floor plan background URL", BaseLevel.Changed); }
        }

        /// <summary>
        /// Gets or sets the information needed to manage deployment of the
        /// building plan background image.
        /// </summary>
        public virtual DynamicUrl BuildingPlanBackgroundUrl
        {
            get { return _buildingPlanBackgroundUrl; }
            set { ProcessChange(ref _buildingPlanBackgroundUrl, value, "Building plan background URL", BaseLevel.Changed); }
        }

        /// <summary>
        /// Gets or sets zoom control location.
        /// </summary>
        /// <value>A <see cref="Point"/> structure holding the zoom control location.</value>
        [ExternalProperty("property_zoomControlLocation", false, false, 110, "interactiveControl", false)]
        public virtual Point ZoomControlLocation
        {
            get { return _zoomControlLocation; }
            set { ProcessChange(ref _zoomControlLocation, value, "Zoom control location"); }
        }

        /// <summary>
        /// Gets or sets close control location.
        /// </summary>
        /// <value>A <see cref="Point"/> structure holding the close control location.</value>
        [ExternalProperty("property_closeControlLocation", false, false, 130, "interactiveControl", false)]
        public virtual Point CloseControlLocation
        {
            get { return _closeControlLocation; }
            set { ProcessChange(ref _closeControlLocation, value, "Close control location"); }
        }

        /// <summary>
        /// Gets or sets the display interval of the floor maps included in the building plan view.
        /// </summary>
        public virtual int BuildingPlanFloorSpacing
        {
            get { return _buildingPlanFloorSpacing; }
            // Negative values are dropped silently and the previous spacing stays in place. Zero
            // is accepted.
            set { if (value >= 0) ProcessChange(ref _buildingPlanFloorSpacing, value, "Building plan floor spacing"); }
        }


        /// <summary>
        /// Gets or sets the <see cref="ContentManager.DataModel.Wayfinding.FloorData"/>
        /// object that provides information about the floor images used in this
        /// <see cref="ContentManager.DataModel.Wayfinding.MapContent"/>.
        /// </summary>
        /// <value>A <see cref="FloorData"/> object that provides information
        /// about the floor images used in this MapContent.</value>
        [ExternalProperty("property_floorData")]
        public virtual FloorData FloorData
        {
            get { return _floorData; }
            // FloorData goes through ProcessAssociationChange rather than ProcessChange, unlike
            // the other object-valued properties.
            set { ProcessAssociationChange(ref _floorData, value, "Floor data"); }
        }

        /// <summary>
        /// Gets or sets the <see cref="ContentManager.DataModel.Wayfinding.SlideTransitionData"/>
        /// object that contains information associated with the animation that
        /// displays when a map is initially shown.
        /// </summary>
        /// <value>A <see cref="SlideTransitionData"/> object that contains
        /// information associated with the animation that displays when a map
        /// is initially shown.</value>
        public virtual TransitionData InTransition
        {
            get { return _inTransition; }
            set { ProcessChange(ref _inTransition, value, "In transistion data", BaseLevel.Changed); }
        }

        /// <summary>
        /// Gets or sets the <see cref="RouteAnimation"/> object.
        /// </summary>
        /// <value>A <see cref="RouteAnimation"/> object that determines which
        /// animated character to show as the person moves along the routed path
        /// between locations.</value>
        [ExternalProperty("property_routeAnimation", true)]
        public virtual RouteAnimation RouteAnimation
        {
            get { return _routeAnimation; }
            set { ProcessChange(ref _routeAnimation, value, "Route animation", BaseLevel.Changed); }
        }

        /// <summary>
        /// Gets or sets the color associated with the
        /// <see cref="PathColorHtml">PathColorHtml</see>.
        /// </summary>
        /// <value>
        /// A color value containing the currently-set color.
        /// </value>
        [XmlIgnore]
        public virtual Color PathColor
        {
            get { return Forms.ColorFromText(PathColorHtml); }
            set { PathColorHtml = Forms.ColorToText(value); }
        }

        /// <summary>
        /// Gets or sets the HTML color value of the path.
        /// </summary>
        /// <value>
        /// An HTML color code in the form of RGBA.
        /// </value>
        [ExternalProperty("property_pathColor", false, false, 100, "path", false)]
        public virtual string PathColorHtml
        {
            get { return _pathColorHtml; }
            set { ProcessChange(ref _pathColorHtml, value, "Path color"); }
        }

        /// <summary>
        /// Gets or sets the path thickness. This value is ignored if
        /// <see cref="PointAppearance"/> is specified and its
        /// PathRendering property is set to PathRendering.BitmapsOnly.
        /// </summary>
        /// <value>A float value indicating the thickness of the path line.</value>
        [ExternalProperty("property_pathThickness", false, false, 100, "path", false)]
        public virtual float PathThickness
        {
            get { return _pathThickness; }
            set
            {
                // Thickness must be between 1 and 100 inclusive. For example, 0.5 or 150 throws
                // ArgumentException before any change is recorded, so the previous value is kept.
                if (value < 1.0 || value > 100.0)
                    throw new ArgumentException(
                        "Invalid path thickness value " + value + ". The value must be between 1 and 100.",
                        "PathThickness");
                ProcessChange(ref _pathThickness, value, "Path thickness");
            }
        }

        /// <summary>
        /// Gets or sets the path style.
        /// </summary>
        /// <value>
        /// A <see cref="LineDashStyle"/> value indicating the style of the
        /// path, such as <b>Dot</b>.
        /// </value>
        [ExternalProperty("property_pathStyle", false, false, 100, "path", false)]
        public virtual LineDashStyle PathStyle
        {
            get { return _pathStyle; }
            set { ProcessChange(ref _pathStyle, value, "Path style"); }
        }


        /// <summary>
        /// Gets or sets the color associated with the
        /// <see cref="EgressColorHtml">EgressColorHtml</see>.
        /// </summary>
        /// <value>
        /// A color value containing the currently-set color.
        /// </value>
        [XmlIgnore]
        public virtual Color EgressColor
        {
            get { return Forms.ColorFromText(EgressColorHtml); }
            set { EgressColorHtml = Forms.ColorToText(value); }
        }

        /// <summary>
        /// Gets or sets the HTML color value of the egress path.
        /// </summary>
        /// <value>
        /// An HTML color code in the form of RGBA.
        /// </value>
        [ExternalProperty("property_egressColor", false, false, 100, "egress", false)]
        public virtual string EgressColorHtml
        {
            get { return _egressColorHtml; }
            set { ProcessChange(ref _egressColorHtml, value, "Egress color"); }
        }

        /// <summary>
        /// Gets or sets the egress path thickness. This value is ignored if
        /// <see cref="PointAppearance"/> is specified and its
        /// PathRendering property is set to PathRendering.BitmapsOnly.
        /// </summary>
        /// <value>A float value indicating the thickness of the egress path
        /// line.</value>
        [ExternalProperty("property_egressThickness", false, false, 100, "egress", false)]
        public virtual float EgressThickness
        {
            get { return _egressThickness; }
            set { ProcessChange(ref _egressThickness, value, "Egress thickness"); }
        }

        /// <summary>
        /// Gets or sets the egress path style.
        /// </summary>
        /// <value>
        /// A <see cref="LineDashStyle"/> value indicating the style of the
        /// egress path, such as <b>Dot</b>.
        /// </value>
        [ExternalProperty("property_egressStyle", false, false, 100, "egress", false)]
        public virtual LineDashStyle EgressStyle
        {
            get { return _egressStyle; }
            set { ProcessChange(ref _egressStyle, value, "Egress style"); }
        }

        /// <summary>
        /// Gets or sets the duration of the flash map feature, which
        /// plays when the map moves between floors.
        /// </summary>
        /// <value>
        /// A <see cref="TimeSpan">TimeSpan</see> that represents
        /// the number of seconds for the flash map animation.
        /// </value>
        [ExternalProperty("property_interFloorDuration", true)]
        [XmlIgnore]
        public virtual TimeSpan InterFloorDuration
        {
            get { return TimeSpan.FromTicks(InterFloorDurationTicks); }
            // Duration() takes the absolute value, so the stored ticks are never negative when set
            // through this property. For example, -3 s is stored as 30,000,000 ticks, which is 3
            // s.
            set { InterFloorDurationTicks = value.Duration().Ticks; }
        }

        /// <summary>
        /// This is the serialized form of InterFloorDuration. A value written here directly is
        /// stored without the sign normalization that InterFloorDuration applies.
        /// </summary>
        public virtual long InterFloorDurationTicks
        {
            get { return _interFloorDurationTicks; }
            set { ProcessChange(ref _interFloorDurationTicks, value, "Inter-floor duration"); }
        }

        /// <summary>
        /// Gets or sets the value indicating the route optimization method.
        /// </summary>
        /// <value>The value indicating the route optimization method.</value>
        [ExternalProperty("property_routeOptimizationMethod")]
        public virtual ZalvaTro.Wayfinding.RouteOptimizationMethod OptimizationMethod
        {
            get { return _optimizationMethod; }
            set
            {
                ProcessChange(ref _optimizationMethod, value, "Route optimization method");
            }
        }
        
        /// <summary>
        /// Gets or sets the <see cref="CoordinateSystem"/> associated with this
        /// map.
        /// </summary>
        /// <value>The coordinate system.</value>
        [ExternalProperty("property_coordinateSystemVariableName", true)]
        public virtual string ScaleSystemVariableName
        {
            get { return _scaleSystemVariableName; }
            set
            {
                ProcessChange(ref _scaleSystemVariableName, value, "Coordinate system variable");
            }
        }


        /// <summary>
        /// Gets or sets the appearance of individual points along the path.
        /// </summary>
        /// <value>
        /// A <see cref="PointAppearance"/> object.
        /// </value>
        public virtual PointAppearance PathPointAppearance
        {
            get { return _pathPointAppearance; }
            set { ProcessChange(ref _pathPointAppearance, value, "Path point appearance", BaseLevel.Changed); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to draw annotated path points only.
        /// </summary>
        /// <value>
        /// <b>true</b> to draw annotated path points only; otherwise
        /// <b>false</b>.
        /// </value>
        /// <remarks>
        /// You can control the way each path point is drawn by using the
        /// <see cref="PathPointAppearance"/> property.
        /// </remarks>
        public virtual bool DrawAnnotatedPathPointsOnly
        {
            get { return _drawAnnotatedPathPointsOnly; }
            set { ProcessChange(ref _drawAnnotatedPathPointsOnly, value, "Show annotated path points only"); }
        }


        /// <summary>
        /// Gets or sets the image to draw at the you-are-here marker.
        /// </summary>
        /// <value>A <see cref="MarkerImage"/> object.</value>
        public virtual MarkerImage YouAreHereMarkerImage
        {
            get { return _youAreHereMarkerImage; }
            set { ProcessChange(ref _youAreHereMarkerImage, value, "You-are-here marker image", BaseLevel.Changed); }
        }


        /// <summary>
        /// Gets or sets the number of degrees to shear the floor maps included in the building plan view by along the x-axis.
        /// </summary>
        public virtual int BuildingPlanShear
        {
            get { return _buildingPlanShear; }
            set { if (value >= 0) ProcessChange(ref _buildingPlanShear, value, "Building plan shear"); }
        }


        /// <summary>
        /// <para>Gets or sets a value indicating whether <see
        /// cref="CustomViewerBounds"/> should be used instead of
        /// default viewer bounds values.</para>
        /// </summary>
        /// <value><b>true</b> to use <see cref="CustomViewerBounds"/>;
        /// otherwise default viewer bounds.</value>
        [ExternalProperty("property_useCustomViewerBounds", true, 100, "customViewerBounds")]
        public virtual bool UseCustomViewerBounds
        {
            get { return _useCustomViewerBounds; }
            set { ProcessChange(ref _useCustomViewerBounds, value, "Use custom viewer bounds"); }
        }

        /// <summary>
        /// <para>Gets or sets viewer bounds value used instead of
        /// default viewer bounds value.</para>
        /// </summary>
        /// <value>A <see cref="Rectangle"/> structure customizing
        /// default viewer bounds.</value>
        public virtual Rectangle CustomViewerBounds
        {
            get { return _customViewerBounds; }
            set { ProcessChange(ref _customViewerBounds, value, "Custom viewer bounds"); }
        }

        /// <summary>
        /// Gets or sets viewer bounds value used instead of
        /// default viewer bounds value.
        /// </summary>
        /// <value>
        /// A string such as "x;y;width;height" used for serialization.
        /// </value>
        [XmlIgnore]
        [ExternalProperty("property_customViewerBounds", true, 110, "customViewerBounds")]
        public virtual string SerializableCustomViewerBounds
        {
            get { return Forms.RectangleToText(CustomViewerBounds, ";"); }
            set
            {
                // If the text cannot be parsed, the current bounds stay as they are. A parsed
                // value is assigned through CustomViewerBounds, so it goes through ProcessChange.
                Rectangle bounds = Rectangle.Empty;
                if (Forms.TryRectangleFromText(value, ";", out bounds))
                    CustomViewerBounds = bounds;
            }
        }


        /// <summary>
        /// Gets the file URLs associated with the content.
        /// </summary>
        /// <value>
        /// A collection of unique <see cref="DynamicUrl"/> objects.
        /// </value>
        public override ICollection<DynamicUrl> Urls
        {
            get
            {
                // The three background URLs are added to the collection returned by the base
                // class. Null backgrounds are skipped.
                ICollection<DynamicUrl> urls = base.Urls;
                if (BusyBackgroundUrl != null)
                    urls.Add(BusyBackgroundUrl);
                if (FloorPlanBackgroundUrl != null)
                    urls.Add(FloorPlanBackgroundUrl);
                if(BuildingPlanBackgroundUrl != null)
                    urls.Add(BuildingPlanBackgroundUrl);
                return urls;
            }
        }


        /// <summary>
        /// Assigns values from the source object's properties.
        /// </summary>
        /// <param name="source">An object that has the properties you want to assign.</param>
        public override void Assign(object source)
        {
            // Assigning an object to itself does nothing. Any source that is not a MapContent
            // makes the cast throw InvalidCastException after base.Assign has already run.
            if (this != source)
            {
                // base.Assign runs first, so inherited state is in place before the map-specific
                // properties are copied.
                base.Assign(source);
                MapContent mapSource = (MapContent)source;
                AnimateMarkers = mapSource.AnimateMarkers;
                AssociatedEventListUniqueId = mapSource.AssociatedEventListUniqueId;
                BuildingPlanFloorSpacing = mapSource.BuildingPlanFloorSpacing;
                BuildingPlanShear = mapSource.BuildingPlanShear;
                CanUserClose = mapSource.CanUserClose;
                CanUserZoom = mapSource.CanUserZoom;
                CanShowBuildingPlan = mapSource.CanShowBuildingPlan;                
                FloorFieldName = mapSource.FloorFieldName;
                FloorPlanPadding = mapSource.FloorPlanPadding;
                // While cloning, reference-typed members are deep-copied; otherwise the source's
                // objects are shared. Value-typed and string members are always copied directly.
                FloorUrls = Cloning ? CloneEnumerable(mapSource.FloorUrls) : mapSource.FloorUrls;
                Converters = Cloning ? CloneEnumerable(mapSource.Converters) : mapSource.Converters;
                IsInteractive = mapSource.IsInteractive;
                MarkerFieldName = mapSource.MarkerFieldName;
                MarkerProperties = Cloning ? Clone(mapSource.MarkerProperties) : mapSource.MarkerProperties;
                ShowBuildingPlanInitially = mapSource.ShowBuildingPlanInitially;
                XFieldName = mapSource.XFieldName;
                YFieldName = mapSource.YFieldName;
                YouAreHereProperties = Cloning ? Clone(mapSource.YouAreHereProperties) : mapSource.YouAreHereProperties;
                YouAreHereLocation = Cloning ? Clone(mapSource.YouAreHereLocation) : mapSource.YouAreHereLocation;
                YouAreHereVariableName = mapSource.YouAreHereVariableName;
                ScaleSystemVariableName = mapSource.ScaleSystemVariableName;
                ZoomControlLocation = mapSource.ZoomControlLocation;
                CloseControlLocation = mapSource.CloseControlLocation;
                FloorData = Cloning ? Clone(mapSource.FloorData) : mapSource.FloorData;
                // Colors are copied through the Color properties, so the target stores the text
                // form produced by Forms.ColorToText.
                PathColor = mapSource.PathColor;
                // The source's thickness is already within 1 to 100, so this assignment does not
                // throw.
                PathThickness = mapSource.PathThickness;
                PathStyle = mapSource.PathStyle;
                // InterFloorDuration applies Duration(), so the copied tick count is never
                // negative.
                InterFloorDuration = mapSource.InterFloorDuration;
                InTransition = Cloning ? Clone(mapSource.InTransition) : mapSource.InTransition;
                RouteAnimation = Cloning ? Clone(mapSource.RouteAnimation) : mapSource.RouteAnimation;
                UseCustomViewerBounds = mapSource.UseCustomViewerBounds;
                // This goes through the CustomViewerBounds setter, so the change is recorded.
                CustomViewerBounds = mapSource.CustomViewerBounds;
                EgressColor = mapSource.EgressColor;
                EgressThickness = mapSource.EgressThickness;
                EgressColor = mapSource.EgressColor;
                EgressThickness = mapSource.EgressThickness;
                EgressStyle = mapSource.EgressStyle;
                OptimizationMethod = mapSource.OptimizationMethod;
                BusyBackgroundUrl = Cloning ? Clone(mapSource.BusyBackgroundUrl) : mapSource.BusyBackgroundUrl;
                FloorPlanBackgroundUrl = Cloning ? Clone(mapSource.FloorPlanBackgroundUrl) : mapSource.FloorPlanBackgroundUrl;
                BuildingPlanBackgroundUrl = Cloning ? Clone(mapSource.BuildingPlanBackgroundUrl) : mapSource.BuildingPlanBackgroundUrl;
                PathPointAppearance = Cloning ? Clone(mapSource.PathPointAppearance) : mapSource.PathPointAppearance;
                DrawAnnotatedPathPointsOnly = mapSource.DrawAnnotatedPathPointsOnly;
                YouAreHereMarkerImage = Cloning ? Clone(mapSource.YouAreHereMarkerImage) : mapSource.YouAreHereMarkerImage;
            }
        }

        /// <summary>
        /// Gets the persistent items that are used to render the
        /// touch screen buttons and list of links.
        /// </summary>
        /// <value>
        /// A collection of child persistent items.
        /// </value>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // The base list is copied so that it is not modified. Null members are skipped,
                // while FloorUrls and Converters are never null and are added element by element.
                List<ILevel> items = new List<ILevel>(base.DependentPersistentItems);
                if (FloorData != null)
                    items.Add(FloorData);
                if (YouAreHereLocation != null)
                    items.Add(YouAreHereLocation);
                if(MarkerProperties != null)
                    items.Add(MarkerProperties);
                if (YouAreHereProperties != null)
                    items.Add(YouAreHereProperties);
                if (InTransition != null)
                    items.Add(InTransition);
                if (RouteAnimation != null)
                    items.Add(RouteAnimation);
                if (BusyBackgroundUrl != null)
                    items.Add(BusyBackgroundUrl);
                if (FloorPlanBackgroundUrl != null)
                    items.Add(FloorPlanBackgroundUrl);
                if (BuildingPlanBackgroundUrl != null)
                    items.Add(BuildingPlanBackgroundUrl);
                if (PathPointAppearance != null)
                    items.Add(PathPointAppearance);
                if(YouAreHereMarkerImage != null)
                    items.Add(YouAreHereMarkerImage);
                items.AddRange(FloorUrls);
                items.AddRange(Converters);
                return items;
            }
        }
    }
}
