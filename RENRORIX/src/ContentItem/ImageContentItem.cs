/*
 * Shows an image through an ImageComponent that is created in the constructor. FILENAME goes
 * through the data helper. It can load a file directly or resolve embedded or XML image content to
 * a dynamic URL, and when it depends on variables a callback loads the image again after they
 * change. On each pass, ProcessSortedAttributes sets pinch-zoom and pinch-rotate from two
 * variables and subscribes to their changes. Status changes write proof-of-play entries, and
 * SetArgument passes pinch arguments on to the component.
 */
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.Contracts.BaseClasses;
using RENRORIX.RENRORIXDownload;
using Common.DataManagement;
using Common.Engine;
using ContentManager.DataModel;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using CommonShared;

namespace RENRORIX.ContentItem
{
    public class ImageContentItem : ScreenContentItem
    {
        protected ImageComponent _ImageComponent = null;
        /// <summary>
        /// Kept so that the variable-change callback can expand the same filename again.
        /// </summary>
        private String _FilenameAttribute = string.Empty;

        #region EventCollection strings
        protected const string _PinchToZoomField = "PinchToZoomField";
        protected const string _PinchToRotateField = "PinchToRotateField";
        #endregion

        public ImageContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            // Created at construction, unlike the event items, so GetComponent is never null
            // before Dispose. A Scaler that is not a PanelScaler is passed as null.
            _ImageComponent = new ImageComponent(AttachedScreen, _ContentMgr, Scaler as PanelScaler);
        }

        public override IMCPGameComponent GetComponent()
        {
            return this._ImageComponent;
        }

        protected override void ProcessSortedAttributes()
        {
            base.ProcessSortedAttributes();
            String canPinchAndZoom = String.Empty;

            if (_ImageComponent != null && Variables != null)
            {
                // Reset to false on each pass, so the feature stays off unless the variable is
                // present and parses as true.
                _ImageComponent.CanPinchAndZoom = false;
                IMCPSystemEvent canPinchAndZoomSystemVar;

                // Zoom is read only when Manager is set; rotation below does not need Manager.
                if (Variables.TryGet("_ENABLE_PINCH_TO_ZOOM", out canPinchAndZoom, out canPinchAndZoomSystemVar) && Manager != null)
                {
                    if (canPinchAndZoomSystemVar != null)
                    {
                        // A system variable found behind the value is subscribed to, so later
                        // changes reach OnPinchToZoomFieldVarCallback.
                        IMCPSystemEventCollection list = new RENRORIXSystemEventCollection();
                        list.Add(canPinchAndZoomSystemVar);
                        _ImageComponent.ECHelper.Add(_PinchToZoomField, list, OnPinchToZoomFieldVarCallback);
                    }

                    bool zoomRotate = false;
                    // A value that is not a boolean leaves zoom switched off.
                    if (Boolean.TryParse(canPinchAndZoom, out zoomRotate))
                    {
                        _ImageComponent.CanPinchAndZoom = zoomRotate;
                    }
                }

                _ImageComponent.CanPinchRotate = false;
                // Reuses the same out variables; the lookup fills both with the rotation values.
                if (Variables.TryGet("_ENABLE_PINCH_ROTATION", out canPinchAndZoom, out canPinchAndZoomSystemVar))
                {
                    if (canPinchAndZoomSystemVar != null)
                    {
                        IMCPSystemEventCollection list = new RENRORIXSystemEventCollection();
                        list.Add(canPinchAndZoomSystemVar);
                        _ImageComponent.ECHelper.Add(_PinchToRotateField, list, OnCanPinchToRotateCallback);
                    }

                    bool pinchRotate = false;
                    if (Boolean.TryParse(canPinchAndZoom, out pinchRotate))
                    {
                        _ImageComponent.CanPinchRotate = pinchRotate;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the variable again rather than using the collection. A value that is missing or
        /// not a boolean leaves the current setting unchanged.
        /// </summary>
        private void OnPinchToZoomFieldVarCallback(IMCPSystemEventCollection collection)
        {
            string strValue;
            if ((Variables.TryGet("_ENABLE_PINCH_TO_ZOOM", out strValue)))
            {
                bool boolValue;
                if (Boolean.TryParse(strValue, out boolValue))
                {
                    _ImageComponent.CanPinchAndZoom = boolValue;
                }
            }
        }

        private void OnCanPinchToRotateCallback(IMCPSystemEventCollection collection)
        {
            string strValue;
            if ((Variables.TryGet("_ENABLE_PINCH_ROTATION", out strValue)))
            {
                bool boolValue;
                if (Boolean.TryParse(strValue, out boolValue))
                {
                    _ImageComponent.CanPinchRotate = boolValue;
                }
            }
        }

        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            ParseAttributeStatus pStat = ParseAttributeStatus.IN_ERROR;

            if (!ValidAttributeValue(this.GetType().ToString(), name, attribute))
            {
                return pStat;
            }

            switch (name)
            {
                case "FILENAME":
                    {
                        if (!String.IsNullOrEmpty(attribute.Value))
                        {
                            // Stored first, because ProcessFileNameAttr reads the field and not
                            // the attribute.
                            _FilenameAttribute = attribute.Value;
                            IMCPSystemEventCollection eventCollection;
                            pStat = ProcessFileNameAttr(out eventCollection);

                            // Subscribes only when the expansion depended on events, so a static
                            // filename never triggers a reload.
                            if (eventCollection != null && eventCollection.Events.Any())
                            {
                                _ImageComponent.ECHelper.Add("FilenameField", eventCollection, OnFilenameFieldVarCallback);
                            }
                        }
                                            
                        break;
                    }

                case "BACKGROUNDCOLOR":
                    uint bkColor;
                    // The value is parsed as plain hex digits, so a "0x" prefix fails. XNA packs
                    // colors with red in the low byte, so "FF0000FF" gives opaque red.
                    if (UInt32.TryParse(attribute.Value, NumberStyles.HexNumber, null, out bkColor))
                    {
                        Microsoft.Xna.Framework.Color backgroundColor = new Microsoft.Xna.Framework.Color();
                        backgroundColor.PackedValue = bkColor;
                        _ImageComponent.BackgroundColor = backgroundColor;
                        pStat = ParseAttributeStatus.PARSED;
                    }
                    break;

                // Always accepted; the raw string is passed on to the component without checks.
                case "SCALEMODE":
                    pStat = ParseAttributeStatus.PARSED;
                    _ImageComponent.ScaleMode = attribute.Value;
                    break;
                default:
                    pStat = ParseAttributeStatus.NOT_PARSED;
                    break;
            }

            return pStat;
        }

        public void OnFilenameFieldVarCallback(IMCPSystemEventCollection collection)
        {
            IMCPSystemEventCollection _collection;
            // Loads the image again. The new event collection is discarded, so the subscriptions
            // made at parse time stay as they were.
            ProcessFileNameAttr(out _collection);
        }

        private ParseAttributeStatus ProcessFileNameAttr(out IMCPSystemEventCollection eventCollection)
        {
            IAssetTicket ticket = null;
            ParseAttributeStatus pStat = ParseAttributeStatus.IN_ERROR;

            //Contents will generally be dynamic, so allow Expand() to receive the parsed content
            DataHelper.AllowExpandToContent = true;

            string assetPath = DataHelper.ExpandFile(_FilenameAttribute, ref ticket, out eventCollection, false);

            if (ticket != null)
            {
                // A file-backed ticket is read directly. Any other medium holds content that must
                // be resolved to a URL first.
                if (ticket.Storage.Medium == AssetStorageMedium.File)
                {
                    _ImageComponent.Read(ticket);
                }
                else
                {
                    try
                    {
                        ImageContent imageContent;
                        // Object storage already holds the content; otherwise the Data string is
                        // deserialized as a Content element and cast to ImageContent.
                        if (ticket.Storage.Medium == AssetStorageMedium.Object)
                        {
                            imageContent = ticket.Storage.ObjectData as ImageContent;
                        }
                        else
                        {
                            using (XmlTextReader reader = new XmlTextReader(new StringReader(ticket.Storage.Data)))
                            {
                                imageContent = SerializerBuilder.GetSerializer(typeof(global::ContentManager.DataModel.Content), "Content")
																.Deserialize(reader) as ImageContent;
                            }
                        }

                        if (imageContent != null)
                        {
                            AssetUrl url = new AssetUrl();

                            // The interval is given in milliseconds with the invariant culture, so
                            // 30 seconds becomes "30000".
                            url.UpdateIntervalString = imageContent.UpdateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
                            url.UpdatedUrl(imageContent.DynamicUrl.GetResolved(null));
                            IAssetTicket _ticket = null;
                            IMCPSystemEventCollection _eventCollection = new RENRORIXSystemEventCollection();
                            DataHelper.ExpandFile(url, ref _ticket, _eventCollection);

                            if (_ticket != null)
                            {
                                _ImageComponent.Read(_ticket);
                            }
                        }

                        // Reached even when the content is not an ImageContent, so that case
                        // counts as parsed without loading anything. An exception skips this line
                        // and leaves IN_ERROR.
                        pStat = ParseAttributeStatus.PARSED;
                    }
                    catch (Exception e)
                    {
                        _Log.Debug(e);
                    }
                }

                
            }
            else if (!String.IsNullOrEmpty(assetPath) && _ImageComponent.Read(assetPath) >= 0)
            {
                pStat = ParseAttributeStatus.PARSED;
            }

            return pStat;
        }

        public override void Dispose()
        {
            if (_ImageComponent != null)
            {
                _ImageComponent.Dispose();
            }
            _ImageComponent = null; 
            base.Dispose();
        }

        public override ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            throw new NotImplementedException();
        }

        public override void StatusUpdateFunction(GameComponent gc)
        {
            if (gc is RENRORIX.Component.ImageComponent)
            {
                switch (gc.StatusCode)
                {
                    // EndStatus closes one proof-of-play entry and opens the next, so each image
                    // run is logged on its own. This reads ParentItem and its ParentItem, so both
                    // must be set while logging is on.
                    case StatusCodes.EndStatus:
                        if (LogContentPlay)
                        {
                            _ProofOfPlayLog.WriteItemEndLog(Name);
                            _ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName, ParentItem.Name, ParentItem.ParentItem.Name);
                        }
                        break;

                    case StatusCodes.ClearStatus:
                        if (LogContentPlay)
                        {
                            _ProofOfPlayLog.WriteItemEndLog(Name);
                        }
                        break;
                };
            }

            base.StatusUpdateFunction(gc);
        }

        public override bool SetArgument(string name, string value)
        {
            // With no component, such as after Dispose, every argument is accepted and ignored.
            if (_ImageComponent == null)
                return true;

            return _ImageComponent.PassPinchZoomArgument(name, value);
        }
    }
}
