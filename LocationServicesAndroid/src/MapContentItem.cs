/*
 * Builds a map screen item from script attributes and keeps a MapComponent in step with them.
 * Initialize and Alter reset the sorted attributes, pass each attribute name in upper case to
 * ParseAttribute, then call ProcessSortedAttributes. Parsed values land in the fields below,
 * either one attribute at a time or all at once from a MAPDATA JSON value. ProcessSortedAttributes
 * pushes bounds, tracker origin, gesture flags and GPS intervals to the component and resolves the
 * map and tracker image sources. A source that expands to a non-file asset is unpacked into image
 * content whose dynamic URL is expanded again, and when a resolved source reports events, a change
 * handler repeats the resolution.
 */
using Common.Component;
using LocationServices.Map;
using RENRORIX.Component;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;

namespace LocationServices
{
    public class MapContentItem : LocationServicesBaseScreenItem
    {
        /// <summary>
        /// Created in the constructor and returned by GetComponent; every parsed setting reaches
        /// the screen through it.
        /// </summary>
        protected MapComponent _MapComponent = null;

        #region Attributes
        // Fields used by the event collection helper to find attributes
        public const string MapFileNameField = "MapFileNameField";
        public const string TrackerFileNameField = "TrackerFileNameField";

        //attributes (to hold the EvntCollection)
        private DoubleVector2 _TopLeftCoor;
        /// <summary>
        /// For both corners, X holds longitude and Y holds latitude, matching how
        /// MapComponent.GetVectorPositionByGPS reads them.
        /// </summary>
        private DoubleVector2 _BotRightCoor;

        /// <summary>
        /// Defaults to the centre of the tracker image. Parsed values are fractions of the
        /// tracker's size.
        /// </summary>
        private Vector2 _TrackerOriginPercent = new Vector2(.5f, .5f);

        //to hold the possibly dynamic map url and "hold on" to the asset so it can be cleaned up later
        private string _MapImageFileUrl = null;

        /// <summary>
        /// Filled by DataHelper.ExpandFile through ref and replaced in the non-file path; the
        /// ticket held at the end is disposed in Dispose.
        /// </summary>
        private IAssetTicket _MapImageAssetTicket = null;

        //potential dynamic url (constant for now since client doesn't support it yet)
        private string _TrackerImageFileUrl = null;

        /// <summary>
        /// Tracker counterpart of _MapImageAssetTicket, handled the same way by
        /// ProcessTrackerFileNameAttribute and Dispose.
        /// </summary>
        private IAssetTicket _TrackerImageAssetTicket = null;

        private bool _AllowRotation = true;
        private bool _AllowPinchZoom = true;
        /// <summary>
        /// Defaults passed to ConfigureTrackingIntervals when the script gives no interval values.
        /// </summary>
        private int _MinTimeIntervalMS = 1000;
        private int _MinMeterIntervalMS = 0;
        #endregion Attributes
        #region Initialization
        public MapContentItem(
            IGameScreen gameScreen,
            IContentItem parent,
            IContentItemNotify notify,
            IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            // Scaler has to be a PanelScaler: the as-cast yields null otherwise, and the
            // MapComponent constructor reads the panel's Name, Width and Height.
            _MapComponent = new MapComponent(AttachedScreen, mgr, (Scaler as RENRORIX.PanelScaler));
        }

        #endregion Initialization

        #region Parse/Alter/Process
        public override RENRORIX.Contracts.ParseAttributeStatus Initialize(
            ConcurrentDictionary<String, IScriptAttribute> attributelist)
        {
            // Stays Incompleted when there is neither a NAME nor any other attribute.
            RENRORIX.Contracts.ParseAttributeStatus status = ParseAttributeStatus.Incompleted;

            ResetSortedAttributes();
            IScriptAttribute newAttribute;
            // NAME is read before the loop so the item is named before any other attribute is
            // parsed; the loop then meets NAME again with the rest.
            if (attributelist.TryGetValue("NAME", out newAttribute))
            {
                Name = newAttribute.Value;
                status = ParseAttributeStatus.Successful;
            }

            // The returned status is that of the last attribute parsed, in the dictionary's
            // enumeration order, so a Successful NAME can be overwritten; the loop stops at the
            // first Failed. Keys are upper-cased to match the case labels in ParseCustomAttribute.
            for (int i = 0; (i < attributelist.Count) && (status != ParseAttributeStatus.Failed); ++i)
            {
                newAttribute = attributelist.ElementAt(i).Value;
                status = ParseAttribute(attributelist.ElementAt(i).Key.ToUpper(), newAttribute);
            }

            // default to using a Guid for the name if not specified
            if (string.IsNullOrEmpty(_Name))
            {
                _Name = Guid.NewGuid().ToString();
            }

            // Runs once, after all attributes are parsed, so the component receives one consistent
            // set of values.
            ProcessSortedAttributes();

            return status;
        }

        public override RENRORIX.Contracts.ParseAttributeStatus Alter(
            ConcurrentDictionary<String, IScriptAttribute> attributelist)
        {
            // An empty list returns NotProcessed but still pushes the current values to the
            // component.
            RENRORIX.Contracts.ParseAttributeStatus status = ParseAttributeStatus.NotProcessed;

            ResetSortedAttributes();

            for (int i = 0; (i < attributelist.Count) && (status != ParseAttributeStatus.Failed); ++i)
            {
                var entry = attributelist.ElementAt(i);
                string attributeName = entry.Key.ToUpper();

                // the name can not be altered
                if (attributeName != "NAME")
                {
                    status = ParseAttribute(attributeName, entry.Value);
                }
            }

            ProcessSortedAttributes();

            // Unlike the loop, this check compares keys as given, so only a key spelled exactly
            // PLAYBEHAVIORS triggers the behavior. It runs after the component already has the new
            // values.
            if (attributelist.Any(pair => pair.Key.Equals("PLAYBEHAVIORS")))
            {
                TriggerPlayBehavior();
            }

            return status;
        }

        /// <summary>
        /// Processes the attributes loaded from the script file.
        /// </summary>
        public override RENRORIX.Contracts.ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            RENRORIX.Contracts.ParseAttributeStatus ret = ParseAttributeStatus.NotProcessed;

            // A value that fails validation leaves every field unchanged and reports NotProcessed.
            if (!ValidAttributeValue(GetType().ToString(), name, attribute))
            {
                return ret;
            }

            switch (name)
            {
                case "TOPLEFTLONGITUDEDECIMALVALUE":
                    // The invariant culture makes 37.75 parse the same under any device locale. A
                    // value that does not parse, including an empty one, sets the coordinate to 0,
                    // and the case still reports Successful.
                    double.TryParse(attribute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _TopLeftCoor.X);
                    ret = ParseAttributeStatus.Successful;
                    break;
                case "TOPLEFTLATITUDEDECIMALVALUE":
                    double.TryParse(attribute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _TopLeftCoor.Y);
                    ret = ParseAttributeStatus.Successful;
                    break;
                case "BOTRIGHTLONGITUDEDECIMALVALUE":
                    double.TryParse(attribute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _BotRightCoor.X);
                    ret = ParseAttributeStatus.Successful;
                    break;
                case "BOTRIGHTLATITUDEDECIMALVALUE":
                    double.TryParse(attribute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _BotRightCoor.Y);
                    ret = ParseAttributeStatus.Successful;
                    break;
                case "MAPIMAGE":
                    _MapImageFileUrl = attribute.Value;
                    ret = ParseAttributeStatus.Successful;
                    break;
                case "TRACKERIMAGE":
                    _TrackerImageFileUrl = attribute.Value;
                    ret = ParseAttributeStatus.Successful;
                    break;
                // An empty value keeps the current origin, while a non-empty value that does not
                // parse sets it to 0. The Y case works the same way.
                case "TRACKERORIGINX":
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        float.TryParse(attribute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _TrackerOriginPercent.X);
                    }
                    ret = ParseAttributeStatus.Successful;
                    break;
                case "TRACKERORIGINY":
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        float.TryParse(attribute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _TrackerOriginPercent.Y);
                    }
                    ret = ParseAttributeStatus.Successful;
                    break;
                // bool.TryParse accepts true or false in any letter case. A non-empty value that
                // is neither sets the flag to false; an empty value keeps it.
                case "ALLOWROTATION":
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        bool.TryParse(attribute.Value, out _AllowRotation);
                    }
                    ret = ParseAttributeStatus.Successful;
                    break;
                case "ALLOWZOOM":
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        bool.TryParse(attribute.Value, out _AllowPinchZoom);
                    }
                    ret = ParseAttributeStatus.Successful;
                    break;
                // Integers parse with the current culture, unlike the coordinates. A non-empty
                // value that does not parse gives 0.
                case "MINTIMEINTERVALMS":
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        int.TryParse(attribute.Value, out _MinTimeIntervalMS);
                    }
                    ret = ParseAttributeStatus.Successful;
                    break;
                case "MINMETERINTERVALMS":
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        int.TryParse(attribute.Value, out _MinMeterIntervalMS);
                    }
                    ret = ParseAttributeStatus.Successful;
                    break;
                // A MapData JSON value replaces all map settings at once with whatever the
                // deserialized object holds. A null result or an exception leaves every field as
                // it was, and the exception is logged.
                case "MAPDATA":
                    //try deserializing the incoming Map info
                    try
                    {
                        MapData mapObj = new ContentManager.Util.JsonSerializer<MapData>().Deserialize(attribute.Value);
                        if (mapObj != null)
                        {
                            _AllowPinchZoom = mapObj.AllowZoom;
                            _AllowRotation = mapObj.AllowRotation;
                            // X is longitude and Y latitude, as for the per-field attributes.
                            _BotRightCoor = new DoubleVector2(mapObj.BotRightLongitudeDecimalValue, mapObj.BotRightLatitudeDecimalValue);
                            _MapImageFileUrl = mapObj.MapImage;
                            _TrackerImageFileUrl = mapObj.TrackerImage;
                            _TrackerOriginPercent = new Vector2(mapObj.TrackerOriginX, mapObj.TrackerOriginY);
                            _TopLeftCoor = new DoubleVector2(mapObj.TopLeftLongitudeDecimalValue, mapObj.TopLeftLatitudeDecimalValue);

                            //min intervals from preview
                            _MinMeterIntervalMS = mapObj.MinMeterIntervalMS;
                            _MinTimeIntervalMS = mapObj.MinTimeIntervalMS;
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Failed to deserialize incoming MapData. " + ex.Message);
                    }
                    break;
                // Names not handled here report Incompleted.
                default:
                    ret = ParseAttributeStatus.Incompleted;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Callers pass a non-null ticket. For ObjectData the stored object is cast directly; for
        /// any other medium the stored string is read as XML. Either way, content that is not
        /// ImageContent yields null.
        /// </summary>
        private ContentManager.DataModel.ImageContent GetImageContentFromTicket(IAssetTicket ticket)
        {
            ContentManager.DataModel.ImageContent retContent = null;

            // there is one exception case that is present in inkstring
            if (ticket.Storage.Medium != AssetStorageMedium.ObjectData)
            {
                using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new System.IO.StringReader(ticket.Storage.Data)))
                {
                    // With no resolver, external references in the XML are not fetched while it is
                    // read.
                    reader.XmlResolver = null;

                    // The underlying type MUST be used here. XmlSerializer.FromTypes was not working.
                    var serializer = CommonShared.SerializerBuilder.GetSerializer(
                        typeof(ContentManager.DataModel.Content), "Content");
                    retContent = serializer.Deserialize(reader) as ContentManager.DataModel.ImageContent;
                }
            }
            else
            {
                retContent = ticket.Storage.ObjectData as ContentManager.DataModel.ImageContent;
            }

            return retContent;
        }

        /// <summary>
        /// The collection argument is not used: the change is handled by resolving _MapImageFileUrl
        /// again, and the event collection that run produces is not registered.
        /// </summary>
        public void OnMapFileNameChanged(IMCPSystemEventCollection collection)
        {
            IMCPSystemEventCollection eventCollectionHelper;
            ProcessMapFileNameAttribute(out eventCollectionHelper);
        }

        /// <summary>
        /// Same as OnMapFileNameChanged, for the tracker source.
        /// </summary>
        public void OnTrackerFileNameChanged(IMCPSystemEventCollection collection)
        {
            IMCPSystemEventCollection eventCollectionHelper;
            ProcessTrackerFileNameAttribute(out eventCollectionHelper);
        }

        /// <summary>
        /// Resolves in two stages. Markup in _MapImageFileUrl is resolved first, recording any data
        /// events in eventCollectionHelper; DataHelper.ExpandFile then turns the name into a file
        /// name and may set _MapImageAssetTicket. A File ticket goes straight to the component, any
        /// other medium is unpacked and its dynamic URL expanded again, and without a ticket a
        /// non-empty file name is loaded directly.
        /// </summary>
        private ParseAttributeStatus ProcessMapFileNameAttribute(out IMCPSystemEventCollection eventCollectionHelper)
        {
            ParseAttributeStatus status = ParseAttributeStatus.NotProcessed;
            IMCPSystemEventCollection requestedComponentEventHelper = null;

            DataHelper.AllowExpandToContent = true;

            string fileName = ItemTextResolver.MarkupParser.Value(_MapImageFileUrl, ItemTextResolver, out eventCollectionHelper, false);

            //takes care of pulling the resolved URL, part from script, part from EC
            fileName = DataHelper.ExpandFile(fileName, ref _MapImageAssetTicket, out requestedComponentEventHelper, false);

            if (_MapImageAssetTicket != null)
            {
                if (_MapImageAssetTicket.Storage.Medium == AssetStorageMedium.File)
                {
                    _MapComponent.SetMapImage(_MapImageAssetTicket);
                }
                else
                {
                    //Get the asset ticket, then the StringRepresentation.....
                    try
                    {
                        // this has the EvolveUrl in it and everything - we need to get the actual url out of it
                        ContentManager.DataModel.ImageContent retContent = GetImageContentFromTicket(_MapImageAssetTicket);

                        if (retContent != null)
                        {
                            RENRORIX.RENRORIXDownload.AssetUrl assetUrl = new RENRORIX.RENRORIXDownload.AssetUrl();
                            // The update interval is passed as a millisecond string in the
                            // invariant culture, so 30 seconds gives 30000.
                            assetUrl.UpdateIntervalString = retContent.UpdateInterval.TotalMilliseconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            assetUrl.UpdatedUrl(retContent.DynamicUrl.GetResolved(null));

                            // The field is cleared so that afterwards it holds only what the
                            // second expansion returns. If that expansion returns nothing, the map
                            // image is left as it was.
                            _MapImageAssetTicket = null;
                            // The second expansion gets its own fresh event collection, which is
                            // not registered with the component.
                            IMCPSystemEventCollection monitorModel = new Common.Engine.RENRORIXSystemEventCollection();
                            DataHelper.ExpandFile(assetUrl, ref _MapImageAssetTicket, monitorModel);

                            if (_MapImageAssetTicket != null)
                            {
                                _MapComponent.SetMapImage(_MapImageAssetTicket);
                            }
                        }

                        // Reports Successful even when the content was null and no image was set.
                        // Exceptions are logged at debug level and leave the status NotProcessed.
                        status = ParseAttributeStatus.Successful;
                    }
                    catch (Exception ex)
                    {
                        _Log.Debug(ex);
                    }
                }
            }
            else
            {
                // An empty resolved name leaves the current map image and reports NotProcessed.
                if (!string.IsNullOrEmpty(fileName))
                {
                    _MapComponent.SetMapImage(fileName);
                    status = ParseAttributeStatus.Successful;
                }
            }

            return status;
        }

        /// <summary>
        /// Mirrors ProcessMapFileNameAttribute step for step for the tracker fields and
        /// SetTrackerImage, so the two have to be kept in step when either changes.
        /// </summary>
        private ParseAttributeStatus ProcessTrackerFileNameAttribute(out IMCPSystemEventCollection eventCollectionHelper)
        {
            ParseAttributeStatus status = ParseAttributeStatus.NotProcessed;
            IMCPSystemEventCollection requestedComponentEventHelper = null;

            DataHelper.AllowExpandToContent = true;

            string fileName = ItemTextResolver.MarkupParser.Value(_TrackerImageFileUrl, ItemTextResolver, out eventCollectionHelper, false);

            //takes care of pulling the resolved URL, part from script, part from EC
            fileName = DataHelper.ExpandFile(fileName, ref _TrackerImageAssetTicket, out requestedComponentEventHelper, false);

            if (_TrackerImageAssetTicket != null)
            {
                if (_TrackerImageAssetTicket.Storage.Medium == AssetStorageMedium.File)
                {
                    _MapComponent.SetTrackerImage(_TrackerImageAssetTicket);
                }
                else
                {
                    //Get the asset ticket, then the StringRepresentation.....
                    try
                    {
                        // this has the EvolveUrl in it and everything - we need to get the actual url out of it
                        ContentManager.DataModel.ImageContent retContent = GetImageContentFromTicket(_TrackerImageAssetTicket);

                        if (retContent != null)
                        {
                            RENRORIX.RENRORIXDownload.AssetUrl assetUrl = new RENRORIX.RENRORIXDownload.AssetUrl();
                            // Same millisecond conversion as the map path, so an UpdateInterval of
                            // 2.5 seconds gives 2500.
                            assetUrl.UpdateIntervalString = retContent.UpdateInterval.TotalMilliseconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            assetUrl.UpdatedUrl(retContent.DynamicUrl.GetResolved(null));

                            // Cleared for the same reason as the map ticket: afterwards the field
                            // holds only what the second expansion returns.
                            _TrackerImageAssetTicket = null;
                            IMCPSystemEventCollection monitorModel = new Common.Engine.RENRORIXSystemEventCollection();
                            DataHelper.ExpandFile(assetUrl, ref _TrackerImageAssetTicket, monitorModel);

                            if (_TrackerImageAssetTicket != null)
                            {
                                _MapComponent.SetTrackerImage(_TrackerImageAssetTicket);
                            }
                        }

                        status = ParseAttributeStatus.Successful;
                    }
                    catch (Exception ex)
                    {
                        _Log.Debug(ex);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    _MapComponent.SetTrackerImage(fileName);
                    status = ParseAttributeStatus.Successful;
                }
            }

            return status;
        }

        /// <summary>
        /// Transitions are not handled by this item; this method returns NotProcessed for any
        /// input.
        /// </summary>
        public override RENRORIX.Contracts.ParseAttributeStatus Transition(ConcurrentDictionary<String, IScriptAttribute> attributelist)
        {
            return RENRORIX.Contracts.ParseAttributeStatus.NotProcessed;
        }

        /// <summary>
        /// Order matters here. SetNewMapData and SetNewTrackerData create the map and tracker
        /// images, and SetMapImage and SetTrackerImage do nothing before that, so the image sources
        /// are resolved only afterwards.
        /// </summary>
        protected override void ProcessSortedAttributes()
        {
            IMCPSystemEventCollection eventCollectionHelper;
            if (_MapComponent != null)
            {
                //make sure we're subscribed to the services we need
                ServiceHandlersGPS.GPSServiceHandler.Instance.AddGPSDependent(this);

                _MapComponent.SetNewMapData(_TopLeftCoor, _BotRightCoor);
                _MapComponent.SetNewTrackerData(_TrackerOriginPercent);
                _MapComponent.SetUpPinchAndZoom(_AllowPinchZoom, _AllowRotation);
                // Each run starts listening again with the current intervals under the component's
                // Guid.
                _MapComponent.ConfigureTrackingIntervals(_MinTimeIntervalMS, _MinMeterIntervalMS);

                ProcessMapFileNameAttribute(out eventCollectionHelper);
                // A change handler is registered only when resolution found data events, so a
                // plain file name registers nothing.
                if (eventCollectionHelper != null &&
                    (eventCollectionHelper.Events.Any()))
                {
                    // When the resource says it has changed, pass the result to OnMapFileNameChanged().
                    _MapComponent.ECHelper.Add(MapFileNameField, eventCollectionHelper, OnMapFileNameChanged);
                }

                // The same out variable is reused for the tracker, and it now holds only the
                // tracker resolution's events.
                ProcessTrackerFileNameAttribute(out eventCollectionHelper);
                if (eventCollectionHelper != null &&
                    (eventCollectionHelper.Events.Any()))
                {
                    // When the resource says it has changed, pass the result to OnTrackerFileNameChanged().
                    _MapComponent.ECHelper.Add(TrackerFileNameField, eventCollectionHelper, OnTrackerFileNameChanged);
                }
            }

            base.ProcessSortedAttributes();
        }

        public override void Dispose()
        {
            // Releases the tickets kept from the last resolution before the base cleanup runs.
            _MapImageAssetTicket?.Dispose();
            _TrackerImageAssetTicket?.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Custom transitions report Incompleted whatever the effect or attributes.
        /// </summary>
        public override RENRORIX.Contracts.ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<String, IScriptAttribute> attributelist)
        {
            return ParseAttributeStatus.Incompleted;
        }

        #endregion Parse/Alter/Process

        #region IMCPGameComponent Implementation (Abstract ContentItem Implementation)
        /// <summary>
        /// Returns a reference to the component used to render and transition this screen
        /// </summary>
        public override RENRORIX.Contracts.IMCPGameComponent GetComponent()
        {
            return _MapComponent;
        }
        #endregion IMCPGameComponent Implementation
    }
}
