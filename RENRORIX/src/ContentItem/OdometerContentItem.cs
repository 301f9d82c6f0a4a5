/*
 * Wraps an Odometer component as a screen content item and maps script attributes onto its
 * display, motion and data-source settings. The constructor builds the odometer first, so
 * ParseCustomAttribute can set its properties one attribute at a time. DATASOURCE and FILENAME
 * keep their raw text and are resolved through ProcessDataSourceChange and ProcessFileNameAttr.
 * When resolution reports events, a callback is registered on the component's ECHelper so the same
 * text is resolved again later. StatusUpdateFunction turns the component's status codes into
 * proof-of-play log entries. Dispose releases the component and the font image asset ticket.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using Common.DataManagement;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using RENRORIX.Component.Odometer;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace RENRORIX.ContentItem
{
    public class OdometerContentItem : ScreenContentItem
    {
        /// <summary>
        /// Passed by ref to DataHelper.ExpandFile, which may fill it in; when non-null it is loaded
        /// into the component, and it is disposed with this item.
        /// </summary>
        protected IAssetTicket _FontImageAssetTicket;
        /// <summary>
        /// Key under which the data source event collection is registered with the component's
        /// ECHelper.
        /// </summary>
        private const string DATA_SOURCE_FIELD = "DataSourceField";
        protected Odometer _OdomComponent;
        /// <summary>
        /// Raw FILENAME text, kept so OnFilenameFieldVarCallback can expand it again when its
        /// events fire.
        /// </summary>
        private string _FilenameAttribute;
        /// <summary>
        /// Raw DATASOURCE text, kept unresolved so OnDataSourceChanged can resolve it again with
        /// current values.
        /// </summary>
        private string _DataSourceAttribute;

        public OdometerContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            var bc = 0;
            // Starts as a Wheel odometer in a 120x120 rectangle at the origin; ODOMETERTYPE and
            // the other attributes change it afterwards.
            _OdomComponent = new Odometer(AttachedScreen, mgr, Scaler as PanelScaler, Odometer.OdometerType.Wheel, null, new Rectangle(0, 0, 120, 120), 30, out bc);
        }

        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus retVal = base.Initialize(attributelist);
            // Initialized is set whatever status base.Initialize returned.
            _OdomComponent.Initialized = true;

            // Visible is pushed only when true, so a hidden item leaves the component's own
            // Visible as it is.
            if (Visible)
            {
                _OdomComponent.Visible = Visible;
            }

            return retVal;
        }

        public override IMCPGameComponent GetComponent()
        {
            return _OdomComponent;
        }

        /// <summary>
        /// Returns General_Failure when ValidAttributeValue rejects the attribute or its value
        /// cannot be parsed, Unhandled_Attribute for an unknown name, and ParseAttributeComplete
        /// otherwise; on a parse failure the component property is left unchanged.
        /// </summary>
        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            ParseAttributeStatus status = ParseAttributeStatus.General_Failure;

            if (!ValidAttributeValue(this.GetType().ToString(), name, attribute))
                return status;

            switch (name)
            {
                case "DATASOURCE":
                    {
                        if (!string.IsNullOrEmpty(attribute.Value))
                        {
                            _DataSourceAttribute = attribute.Value;

                            IMCPSystemEventCollection eventCollection;
                            status = ProcessDataSourceChange(out eventCollection);
                            // A callback is registered only when resolution reports events, so
                            // plain text that has nothing to watch subscribes to nothing.
                            if (eventCollection != null && eventCollection.Events.Any())
                            {
                                _OdomComponent.ECHelper.Add(DATA_SOURCE_FIELD, eventCollection, OnDataSourceChanged);
                            }

                            // This replaces the status from ProcessDataSourceChange, so any
                            // non-empty value reports complete even if it did not resolve.
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "LEVEL":
                    {
                        var val = -1;
                        // A non-numeric value such as "abc" leaves JackpotLevelIndex unchanged and
                        // reports General_Failure.
                        if (int.TryParse(attribute.Value, out val))
                        {
                            _OdomComponent.JackpotLevelIndex = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "FILENAME":
                    {
                        if (!string.IsNullOrEmpty(attribute.Value))
                        {
                            _FilenameAttribute = attribute.Value;

                            IMCPSystemEventCollection eventCollection;
                            status = ProcessFileNameAttr(out eventCollection);
                            if (eventCollection != null && eventCollection.Events.Any())
                            {
                                _OdomComponent.ECHelper.Add("FilenameField", eventCollection, OnFilenameFieldVarCallback);
                            }

                            // As with DATASOURCE, any non-empty value reports complete, even when
                            // ProcessFileNameAttr found no asset ticket.
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "BACKGROUNDON":
                    {
                        bool val;
                        if (bool.TryParse(attribute.Value, out val))
                        {
                            _OdomComponent.BackgroundOn = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "DISPLAYFRACTIONALS":
                    {
                        bool val;
                        if (bool.TryParse(attribute.Value, out val))
                        {
                            _OdomComponent.DisplayFractionals = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "INCREMENTFRACTIONALS":
                    {
                        bool val;
                        if (bool.TryParse(attribute.Value, out val))
                        {
                            _OdomComponent.IncrementFractionals = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "DISPLAYLEADINGZEROS":
                    {
                        bool val;
                        if (bool.TryParse(attribute.Value, out val))
                        {
                            _OdomComponent.ShowLeadingZeros = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "DISPLAYSEPERATORS":
                    {
                        bool val;
                        if (bool.TryParse(attribute.Value, out val))
                        {
                            _OdomComponent.DisplaySeperators = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;

                case "DISPLAYCURRENCYSYMBOL":
                    {
                        bool val;
                        if (bool.TryParse(attribute.Value, out val))
                        {
                            _OdomComponent.DisplayCurrencySymbol = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "TRAILINGCURRENCYSYMBOL":
                    {
                        bool val;
                        if (bool.TryParse(attribute.Value, out val))
                        {
                            _OdomComponent.TrailingCurrencySymbol = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "BACKGROUNDCOLOR":
                    {
                        var outValue = 0u;
                        // HexNumber takes bare hex digits without a "0x" prefix; XNA packs Color
                        // as A in the high byte down to R in the low byte, so "FF0000FF" gives
                        // A=FF, B=00, G=00, R=FF, an opaque red.
                        if (uint.TryParse(attribute.Value, NumberStyles.HexNumber, null, out outValue))
                        {
                            var outColor = new Color {PackedValue = outValue};
                            _OdomComponent.BackgroundColor = outColor;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "SNAPTHRESHOLD":
                    {
                        ulong val;
                        if (ulong.TryParse(attribute.Value, out val))
                        {
                            _OdomComponent.SnapThreshold = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "VALUE":
                    {
                        ulong val;
                        if (ulong.TryParse(attribute.Value, out val))
                        {
                            // VALUE hands the number to RollToValue instead of setting a property,
                            // so the display moves to the new value.
                            _OdomComponent.RollToValue(val);
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "OPTIMUMDIGITS":
                    {
                        byte val;
                        // Byte range is 0 to 255; "300" fails to parse and OptimumDigits stays as
                        // it was.
                        if (byte.TryParse(attribute.Value, out val))
                        {
                            status = ParseAttributeStatus.ParseAttributeComplete;
                            _OdomComponent.OptimumDigits = val;
                        }
                    }
                    break;
                case "FRAMESPERDIGIT":
                    {
                        byte val;
                        if (byte.TryParse(attribute.Value, out val))
                        {
                            _OdomComponent.FramesPerDigit = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "ODOMETERTYPE":
                    {
                        // The match ignores case; an unrecognised value still forces Wheel but
                        // leaves the status at General_Failure.
                        if (attribute.Value.ToUpper() == "FLIPPER")
                        {
                            _OdomComponent.MeterType = Odometer.OdometerType.Flipper;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                        else if (attribute.Value.ToUpper() == "SPINNER")
                        {
                            _OdomComponent.MeterType = Odometer.OdometerType.Spinner;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                        else if (attribute.Value.ToUpper() == "WHEEL")
                        {
                            _OdomComponent.MeterType = Odometer.OdometerType.Wheel;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                        else
                        {
                            _OdomComponent.MeterType = Odometer.OdometerType.Wheel;
                        }
                    }
                    break;
                case "MOVEMENTDIRECTION":
                    {
                        // The match ignores case; an unrecognised direction forces BottomToTop and
                        // leaves the status at General_Failure.
                        if (attribute.Value.ToUpper() == "TOPTOBOTTOM")
                        {
                            _OdomComponent.Spindirection = Odometer.SpinDirections.TopToBottom;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                        else if (attribute.Value.ToUpper() == "BOTTOMTOTOP")
                        {
                            _OdomComponent.Spindirection = Odometer.SpinDirections.BottomToTop;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                        else
                        {
                            _OdomComponent.Spindirection = Odometer.SpinDirections.BottomToTop;
                        }
                    }
                    break;
                case "MAXVELOCITY":
                    {
                        float val;
                        // Parsed with the invariant culture, so the decimal separator is a dot
                        // whatever the device locale.
                        if (float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                        {
                            _OdomComponent.MaxVelocity = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "MAXACCELERATION":
                    {
                        float val;
                        // Parsed with the invariant culture, like MAXVELOCITY.
                        if (float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                        {
                            _OdomComponent.MaxAcceleration = val;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "JUSTIFY":
                    {
                        // Unlike the other enumerated attributes, the value is trimmed, so " left
                        // " matches; anything else forces Right and reports General_Failure.
                        if (attribute.Value.ToUpper().Trim() == "CENTER")
                        {
                            _OdomComponent.Justify = Odometer.OdoJustify.Center;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                        else if (attribute.Value.ToUpper().Trim() == "LEFT")
                        {
                            _OdomComponent.Justify = Odometer.OdoJustify.Left;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                        else if (attribute.Value.ToUpper().Trim() == "RIGHT")
                        {
                            _OdomComponent.Justify = Odometer.OdoJustify.Right;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                        else
                        {
                            _OdomComponent.Justify = Odometer.OdoJustify.Right;
                        }
                    }
                    break;
                default:
                    {
                        status = ParseAttributeStatus.Unhandled_Attribute;
                    }
                    break;
            }
            return (status);
        }

        /// <summary>
        /// ECHelper callback. The passed collection is ignored and the stored DATASOURCE text is
        /// resolved afresh; the events returned by this new pass are not registered again here.
        /// </summary>
        public void OnDataSourceChanged(IMCPSystemEventCollection collection)
        {
            IMCPSystemEventCollection eventCollection;
            ProcessDataSourceChange(out eventCollection);
        }

        private ParseAttributeStatus ProcessDataSourceChange(out IMCPSystemEventCollection eventCollection)
        {
            ParseAttributeStatus status = ParseAttributeStatus.General_Failure;

            // The markup parser resolves any markup in the stored text; a null result leaves the
            // data source untouched and returns General_Failure.
            string newValue = ItemTextResolver.MarkupParser.Value(_DataSourceAttribute, ItemTextResolver, out eventCollection, false);
            if (newValue != null)
            {
                newValue = newValue.ToUpper();
                if (newValue.StartsWith("CONTENT://VARIABLE/"))
                {
                    newValue = newValue.Replace("CONTENT://VARIABLE/", string.Empty);
                    string data;
                    // The return of TryGet is not checked, so on a miss data is whatever TryGet
                    // leaves in it.
                    Variables.TryGet(newValue, out data);
                    _OdomComponent.SetDataSource(Odometer.DataSourceType.Variable, newValue, data);
                }
                else if (newValue.StartsWith("CONTENT://DATASTORE/"))
                {
                    newValue = newValue.Replace("CONTENT://DATASTORE/", string.Empty);
                    _OdomComponent.SetDataSource(Odometer.DataSourceType.Datastore, newValue, null);
                }
                else
                {
                    // Text with no known prefix is used whole as a datastore name.
                    _OdomComponent.SetDataSource(Odometer.DataSourceType.Datastore, newValue, null);
                }

                status = ParseAttributeStatus.ParseAttributeComplete;
            }

            return status;
        }

        public void OnFilenameFieldVarCallback(IMCPSystemEventCollection collection)
        {
            IMCPSystemEventCollection eventCollection;
            ProcessFileNameAttr(out eventCollection);
        }

        private ParseAttributeStatus ProcessFileNameAttr(out IMCPSystemEventCollection eventCollection)
        {
            ParseAttributeStatus status = ParseAttributeStatus.General_Failure;

            // The flag is set before each expansion, the callback's included.
            DataHelper.AllowExpandToContent = true;
            var fileName = DataHelper.ExpandFile(_FilenameAttribute, ref _FontImageAssetTicket, out eventCollection, false);
            // An asset ticket takes precedence; with no ticket but a non-empty file name, only
            // FileName is set and the method still returns General_Failure.
            if (_FontImageAssetTicket != null)
            {
                _OdomComponent.Load(_FontImageAssetTicket);
                status = ParseAttributeStatus.ParseAttributeComplete;
            }
            else if (!string.IsNullOrEmpty(fileName))
            {
                _OdomComponent.FileName = fileName;
            }

            return status;
        }

        /// <summary>
        /// Both fields are nulled after disposal, so a second Dispose skips them; base.Dispose runs
        /// last.
        /// </summary>
        public override void Dispose()
        {
            if (_OdomComponent != null)
            {
                _OdomComponent.Dispose();
            }
            _OdomComponent = null;

            if (_FontImageAssetTicket != null)
            {
                _FontImageAssetTicket.Dispose();
            }
            _FontImageAssetTicket = null;
            base.Dispose();
        }

        private void CheckForUpdatedVarValue()
        {
            if (_OdomComponent != null && _OdomComponent.CurrentDataSourceType == Odometer.DataSourceType.Variable)
            {
                string value;
                if (Variables.TryGet(_OdomComponent.LevelName, out value))
                {
                    _OdomComponent.SetDataSource(Odometer.DataSourceType.Variable, _OdomComponent.LevelName, value);
                }
            }
        }

        /// <summary>
        /// The attribute list is scanned for a key equal to "EFFECT" in any case. The first match
        /// is handed to ProcessTransition with its value upper-cased. Any exception is swallowed
        /// and Unhandled_Attribute is returned.
        /// </summary>
        public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            var status = ParseAttributeStatus.Unhandled_Attribute;
            try
            {
                for (var i = 0; i < attributelist.Count; ++i)
                {
                    var attrval = attributelist.ElementAt(i).Value;

                    var attrname = attributelist.ElementAt(i).Key;
                    if (attrname.ToString().ToUpper() == "EFFECT")
                    {
                        status = ProcessTransition(attrval.Value.ToUpper(), attributelist);
                        return status;
                    }
                }
            }
            catch
            {
            }

            return status;
        }

        public override void StatusUpdateFunction(GameComponent gc)
        {
            var comp = gc as Odometer;
            if (comp != null)
            {
                // Status code 0 writes the item end log and 1 the start log, in both cases only
                // when LogContentPlay is set; other codes are just passed on to base.
                if(comp.StatusCode == 0)
                {
                    if (LogContentPlay)
                    {
                        _ProofOfPlayLog.WriteItemEndLog(Name);
                    }
                }
                else if(comp.StatusCode == 1)
                {
                    if (LogContentPlay)
                    {
                        // The start log reads ParentItem.ParentItem.Name, so the item needs both a
                        // parent and a grandparent here.
                        _ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName, ParentItem.Name, ParentItem.ParentItem.Name);
                    }
                }
            }
            base.StatusUpdateFunction(gc);
        }
    }
}
