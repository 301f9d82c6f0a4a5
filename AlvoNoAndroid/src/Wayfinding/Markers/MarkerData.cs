using ZalvaTro.Download;
using ZalvaTro.Download.Wayfinding;
using log4net;
using RENRORIX.RENRORIXDownload;
using System;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ContentManager.Util;

namespace AlvoNo.Wayfinding.Markers
{
    /// <summary>
    /// Wraps a generated map marker so it can be handled like an event-backed, geofenced item, and
    /// resolves its display text through that host event for the given player context.
    /// </summary>
    public class MarkerData
    {
        private const string MarkerMapObject = "Marker";

        public GeneratedMapMarkerData Data { get; private set; }
        public YouAreHereMarkerProperties MarkerProperties { get; private set; }
        public IPlayerContext Context { get; private set; }
        public bool YouAreHere { get; private set; }
        public ContentManager.DataModel.Wayfinding.MarkerImage YouAreHereImage { get; set; }
        /// <summary>
        /// Evaluated again on every read, so live data in the text reflects the current context
        /// rather than the values at construction time.
        /// </summary>
        public string MarkerText { get { return LiveDataEvaluator.FieldDataValue(Data, TextResolver); } }
        public ITextResolver TextResolver { get; private set; }
        public ImageTextConverter ImageTextConverter { get; set; }

        /// <summary>
        /// Data and markerProperties are required and throw if null; context may be null and is
        /// passed to the live data container as given.
        /// </summary>
        public MarkerData(GeneratedMapMarkerData data, YouAreHereMarkerProperties markerProperties, IPlayerContext context)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (markerProperties == null)
            {
                throw new ArgumentNullException("markerProperties");
            }
            Data = data;
            MarkerProperties = markerProperties;
            Context = context;

            // Using this to host the AreaLocation and MapObject that we will use this data to represent properly as a "Geo"-fenced item.
            // For generated map markers, we need to make a dummy event to hold these two pieces of important data.
            Event dummyHostEvent = data.Source ?? new Event();
            // Runs before the text resolver is built, so the host event already carries the map
            // location and MapObject when the resolver reads it.
            PopulateEvent(dummyHostEvent);

            // This will be used to get the ImageText for what to display for the given player context for this marker.
            TextResolver = new RENRORIXTextResolver(new LiveDataContainer(Context)
                                                                    {
                                                                        CurrentIndex = -1,
                                                                        Event = dummyHostEvent
                                                                    });
        }

        public MarkerData(GeneratedMapMarkerData data,
                          YouAreHereMarkerProperties markerProperties,
                          IPlayerContext context,
                          bool youAreHere)
                         : this(data, markerProperties, context)
        {
            // Set after the chained constructor returns, so TextResolver already exists when the
            // default text is marked up below.
            YouAreHere = youAreHere;
            if (youAreHere)
            {
                // This is the marker we are using for our phone, so....
                // Make certain the marker has updated information about who we are, as well 
                // as the default YouAreHere Text we should use.
                data.StaticValue = TextResolver.MarkupValue(markerProperties.DefaultText).EnsureFullNewLine();
            }
        }

        private void PopulateEvent(Event @event)
        {
            WayfindingHelper.AddMapLocationToEvent(@event, Data.Location.ToImpl());
            @event.SetValue("MapObject", MarkerMapObject);
        }
    }
}
