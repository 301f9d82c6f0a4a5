/*
 * Shows scrolling ticker text on a screen through a TickerComponent, set up from script
 * attributes. ParseCustomAttribute applies speed, background colour and file names to the
 * component at once, and only stores text and font values, marking them with _TextChanged or
 * _FontChanged. ProcessSortedAttributes later pushes the stored values through an ItemHelper. File
 * names are expanded through DataHelper, and markup text through the MarkupParser; both can
 * register callbacks with the component's ECHelper so the ticker text is rebuilt when the
 * variables behind it fire. Status changes from the component write proof-of-play start and end
 * entries, and Dispose releases the component before the base item.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;

namespace RENRORIX.ContentItem
{
    public class TickerContentItem : ScreenContentItem
    {
        /// <summary>
        /// Key under which the watchers for markup text variables are registered with the
        /// component's ECHelper.
        /// </summary>
        protected const string _TextField = "TextField";
        /// <summary>
        /// Raw FILENAME value before expansion; while it is non-empty, ProcessSortedAttributes
        /// ignores the TEXT attribute.
        /// </summary>
        private string _FilenameAttribute = string.Empty;
        private TickerComponent _TickerComponent;
        /// <summary>
        /// Stays null until CreateItemHelper runs at the start of ProcessSortedAttributes.
        /// </summary>
        private ItemHelper _ItemHelper;
        /// <summary>
        /// Expanded path set by ProcessFileNameAttr on its path branch; Initialize reads this file
        /// again if it exists.
        /// </summary>
        public string FileName;

        #region overrides

        /// <summary>
        /// Gets or sets, IsMarkupText.
        /// </summary>
        public bool IsMarkupText { get; set; }

        /// <summary>
        /// Set by TEXT or MARKUPTEXT and cleared at the end of every ProcessSortedAttributes call.
        /// </summary>
        protected bool _TextChanged;
        protected string _TextAttribute;

        private string _TextFormatVariable = string.Empty;
        private string _FontForegroundColorAttribute;
        private string _FontAttribute;
        private string _FontStyle = string.Empty;
        private string _FontWeight = string.Empty;
        private string _FontStretch = string.Empty;
        private string _FontPointSizeAttribute;
        private string _FontSizeAttribute;
        private string _FontAlignmentAttribute;
        private string _FontAutosizeAttribute;
        private string _EffectDataAttribute;
        private string _TextFormatLabelAttribute;

        /// <summary>
        /// Starts true, so the first ProcessSortedAttributes pushes font defaults even when no font
        /// attribute was given.
        /// </summary>
        protected bool _FontChanged = true;
        /// <summary>
        /// Last resolved markup text, so TickerText is only reassigned when the resolved value
        /// actually changes.
        /// </summary>
        protected string _LastVariableTextValue = string.Empty;

        #endregion overrides

        #region public methods

        public TickerContentItem(RENRORIX.Contracts.IGameScreen gameScreen, RENRORIX.Contracts.IContentItem parent,
            RENRORIX.Contracts.IContentItemNotify notify, RENRORIX.Contracts.IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            IsMarkupText = false;
            // The component exists from construction, so ParseCustomAttribute can set speed,
            // colour and file content on it before Initialize runs.
            _TickerComponent = new TickerComponent(AttachedScreen, mgr, Scaler as PanelScaler, "Open_Sans.xnb");
        }

        public override RENRORIX.Contracts.IMCPGameComponent GetComponent()
        {
            return _TickerComponent;
        }

        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            var status = base.Initialize(attributelist);

            if (status != ParseAttributeStatus.OK)
            {
                return status;
            }

            // Clamps only when both sides are positive; for example Width 2500 on a 1920-wide
            // native screen becomes 1920, while zero or negative sizes are left as they are.
            if (Height > 0 && Width > 0)
            {
                if (Height > this.RENRORIXGameEngine.NativeGameScreenHeight)
                {
                    Height = this.RENRORIXGameEngine.NativeGameScreenHeight;
                }

                if (Width > this.RENRORIXGameEngine.NativeGameScreenWidth)
                {
                    Width = this.RENRORIXGameEngine.NativeGameScreenWidth;
                }
            }

            // Copied after base initialisation so the component uses the position that
            // base.Initialize leaves behind.
            _TickerComponent.Position = Position;

            if (!string.IsNullOrEmpty(this.FileName))
            {
                if (File.Exists(this.FileName))
                {
                    // A negative result from Read counts as failure; the error is then shown in
                    // the ticker itself as well as logged, whereas a missing file is only logged.
                    if (_TickerComponent.Read(this.FileName) < 0)
                    {
                        _TickerComponent.TickerText = string.Format("Unable to Read ticker text file: {0}", this.FileName);
                        _Log.Error(string.Format("Unable to Read ticker text file: {0}", this.FileName));
                    }
                }
                else
                {
                    _Log.Error(string.Format("TickerItem, FileName does not Exist: {0}", this.FileName));
                }
            }

            if (_TickerComponent != null)
            {
                _TickerComponent.Visible = this.Visible;
            }

            return ParseAttributeStatus.OK;
        }

        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            // Starts as ERROR, so failed validation and unparsable values return ERROR, while
            // unknown names fall to UNABLEPARSE in the default case.
            var status = ParseAttributeStatus.ERROR;

            if (!ValidAttributeValue(this.GetType().ToString(), name, attribute))
            {
                return status;
            }

            switch (name)
            {
                // An empty value is rejected; otherwise the file is expanded and read at once, and
                // a watcher is allowed, since this is the first parse.
                case "FILENAME":
                    if (string.IsNullOrEmpty(attribute.Value))
                    {
                        return status;
                    }
                    _FilenameAttribute = attribute.Value;

                    status = ProcessFileNameAttr(true);
                    break;

                // Font values are only stored here; all of them are applied together by
                // SetDefaultAttributeValues in ProcessSortedAttributes.
                case "FONT":
                    _FontAttribute = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                case "FONTSTYLE":
                    _FontStyle = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                case "FONTWEIGHT":
                    _FontWeight = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                case "FONTSTRETCH":
                    _FontStretch = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                // Sets the font flag because this value goes to ConfigureFont with the label
                // attribute.
                case "TEXTFORMATVARIABLE":
                    _TextFormatVariable = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                case "TEXT":
                    _TextChanged = true;
                    _TextAttribute = attribute.Value;
                    status = ParseAttributeStatus.OK;
                    break;

                case "MARKUPTEXT":
                    bool isMarkup;
                    // bool.TryParse accepts "true" or "false" in any case; anything else returns
                    // ERROR and leaves IsMarkupText unchanged.
                    if (!bool.TryParse(attribute.Value, out isMarkup))
                    {
                        return status;
                    }

                    _TextChanged = true;
                    this.IsMarkupText = isMarkup;
                    status = ParseAttributeStatus.OK;
                    break;

                case "FONTFOREGROUNDCOLOR":
                    _FontForegroundColorAttribute = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                case "BACKGROUNDCOLOR":
                    uint packedValue;
                    // Parsed as hex into XNA's packed colour, which stores red in the lowest byte,
                    // so "FF0000FF" gives opaque red; it is applied to the component at once, not
                    // deferred.
                    if (!uint.TryParse(attribute.Value, NumberStyles.HexNumber, null, out packedValue))
                    {
                        return status;
                    }

                    Color backgroundColor;
                    backgroundColor = new Color { PackedValue = packedValue };

                    _TickerComponent.BackgroundColor = backgroundColor;
                    status = ParseAttributeStatus.OK;
                    break;

                case "FONTSIZE":
                    _FontSizeAttribute = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                case "FONTPOINTSIZE":
                    _FontPointSizeAttribute = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                case "FONTALIGNMENT":
                    // Upper-cased so the alignment value is stored the same way whatever its case
                    // in the script.
                    _FontAlignmentAttribute = attribute.Value.ToUpper();
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                case "FONTAUTOSIZE":
                    _FontAutosizeAttribute = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                // WRAPTEXT, SWITCHTYPE and REMOTECONTROL are accepted with OK but change nothing
                // here.
                case "WRAPTEXT":
                    //WrapText not implemented
                    status = ParseAttributeStatus.OK;
                    break;

                case "SWITCHTYPE":
                    status = ParseAttributeStatus.OK;
                    break;

                case "EFFECTDATA":
                    _EffectDataAttribute = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                case "SPEED":
                    float speed;
                    // Parsed with the invariant culture so "2.5" reads the same under every
                    // locale.
                    if (!float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out speed))
                    {
                        return status;
                    }

                    // Clamps into (0, 5]: 0 or -3 becomes 0.001, 7.5 becomes 5, and 2.5 stays 2.5.
                    if (speed <= 0)
                    {
                        speed = .001f;
                    }
                    else if (speed > 5)
                    {
                        speed = 5;
                    }

                    _TickerComponent.Speed = speed;
                    status = ParseAttributeStatus.OK;
                    break;

                case "TEXTFORMATLABEL":
                    _TextFormatLabelAttribute = attribute.Value;
                    _FontChanged = true;
                    status = ParseAttributeStatus.OK;
                    break;

                case "REMOTECONTROL":
                    status = ParseAttributeStatus.OK;
                    break;
                
                default:
                    status = ParseAttributeStatus.UNABLEPARSE;
                    break;
            }

            return status;
        }

        #endregion public methods

        /// <summary>
        /// Event callback for Filename variables firing our of order (after Initialize).
        /// </summary>
        public void OnFilenameFieldVarCallback(IMCPSystemEventCollection collection)
        {
            // Passes false so that re-expanding the file name does not register the watcher a
            // second time.
            ProcessFileNameAttr(false);
        }

        /// <summary>
        /// A ticket from ExpandFile takes precedence over a path, and its Read result is not
        /// checked, so a ticket always yields OK. A path yields OK only when Read returns zero or
        /// more. With neither, the result stays ERROR.
        /// </summary>
        private ParseAttributeStatus ProcessFileNameAttr(bool addWatcher)
        {
            var imcpSystemEventCollection = (IMCPSystemEventCollection)null;
            IAssetTicket ticket = null;

            ParseAttributeStatus status = ParseAttributeStatus.ERROR;

            var filename = this.DataHelper.ExpandFile(_FilenameAttribute, ref ticket, out imcpSystemEventCollection, false);

            if (ticket != null)
            {
                _TickerComponent.Read(ticket);
                status = ParseAttributeStatus.OK;
            }
            else if (!string.IsNullOrEmpty(filename))
            {
                this.FileName = filename;

                if (_TickerComponent.Read(filename) >= 0)
                {
                    status = ParseAttributeStatus.OK;
                }
                else
                {
                    _TickerComponent.TickerText = string.Format("Unable to Read text file: {0}", filename);
                    _Log.Error(string.Format("Unable to Read text file: {0}", filename));
                }
            }

            // Registers only on the first parse, and only when expansion reported events the file
            // name depends on.
            if (addWatcher && imcpSystemEventCollection != null && imcpSystemEventCollection.Events.Any())
            {
                _TickerComponent.ECHelper.Add("FilenameField", imcpSystemEventCollection, OnFilenameFieldVarCallback);
            }

            return status;
        }

        /// <summary>
        /// Returns true only when the alignment text parses; otherwise TextCenterMode keeps its
        /// previous value.
        /// </summary>
        private bool SetTextAlignment(string alignmentType)
        {
            bool value = false;

            CenterMode centerMode;

            if (ItemHelper.TryParseTextAlignment(alignmentType, out centerMode))
            {
                _TickerComponent.TextCenterMode = centerMode;
                value = true;
            }

            return value;
        }

        private void CreateItemHelper()
        {
            // Builds the helper once, and only when a component exists to bind it to.
            if (_TickerComponent != null && _ItemHelper == null)
            {
                _ItemHelper = new ItemHelper(this.GetComponent(), this.Variables, this.DataHelper);
            }
        }

        #region ProcessSortedAttributes

        /// <summary>
        /// Base processing runs first, then the helper is created, because the font step below
        /// dereferences _ItemHelper.
        /// </summary>
        protected override void ProcessSortedAttributes()
        {
            base.ProcessSortedAttributes();

            CreateItemHelper();

            // TEXT is only applied when no FILENAME was given, since the file content then
            // supplies the ticker text.
            if (_TextChanged && string.IsNullOrEmpty(_FilenameAttribute))
            {
                // Filename can hold the value, so we skip setting to anything else if Filename is present.
                if (string.IsNullOrEmpty(_TextAttribute))
                {
                    _TickerComponent.TickerText = string.Empty;
                }
                else if (IsMarkupText)
                {
                    CheckTextForVariables();
                }
                else
                {
                    _TickerComponent.TickerText = _TextAttribute;
                }
            }

            // Cleared even when a file name caused the text to be skipped, so a later call does
            // not apply TEXT over the file content.
            _TextChanged = false;

            if (_FontChanged)
            {
                // Cleared before applying the stored values; the default attributes are set before
                // ConfigureFont adds the formatted font settings.
                _FontChanged = false;

                // update normal font attributes
                _ItemHelper.SetDefaultAttributeValues(_FontAttribute,
                                                 _FontWeight,
                                                 _FontStyle,
                                                 _FontStretch,
                                                 _FontForegroundColorAttribute,
                                                 _FontSizeAttribute,
                                                 _FontPointSizeAttribute,
                                                 _FontAlignmentAttribute,
                                                 _FontAutosizeAttribute,
                                                 _EffectDataAttribute);
                // update formatted font attribute object
                _ItemHelper.ConfigureFont(_TextFormatVariable, _TextFormatLabelAttribute);
            }
        }

        /// <summary>
        /// Resolves the markup once and registers OnTextFieldVarCallback under _TextField when the
        /// result depends on variables; a null result leaves the ticker text as it is.
        /// </summary>
        private void CheckTextForVariables()
        {
            if (IsMarkupText)
            {
                string val = null;
                IMCPSystemEventCollection eventQueue;

                val = ItemTextResolver.MarkupParser.Value(_TextAttribute, this.ItemTextResolver, out eventQueue, false);

                if (eventQueue != null && eventQueue.Events.Any())
                {
                    _TickerComponent.ECHelper.Add(_TextField, eventQueue, OnTextFieldVarCallback);
                }

                if (val != null)
                {
                    // Skips the assignment when the resolved text equals the previous one, so an
                    // unchanged value does not reset the ticker text.
                    if (!string.Equals(val, _LastVariableTextValue))    
                    {
                        _LastVariableTextValue = val;
                        _TickerComponent.TickerText = _LastVariableTextValue;
                    }
                }
            }
        }

        /// <summary>
        /// Event callback for Text variables firing our of order (after Initialize).
        /// </summary>
        private void OnTextFieldVarCallback(IMCPSystemEventCollection collection)
        {
            // Re-resolves the whole TEXT markup and ignores the collection passed in; the event
            // queue it returns is discarded, so no new watchers are added here.
            IMCPSystemEventCollection eventQueue;

            var n = ItemTextResolver.MarkupParser.Value(_TextAttribute, this.ItemTextResolver, out eventQueue, false);

            if (!string.Equals(_LastVariableTextValue, n))
            {
                _LastVariableTextValue = n;
                _TickerComponent.TickerText = _LastVariableTextValue;
            }
        }

        #endregion ProcessSortedAttributes

        #region Transition

        /// <summary>
        /// Transitions are not supported by this item; both overrides report UNABLEPARSE for any
        /// input.
        /// </summary>
        public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return ParseAttributeStatus.UNABLEPARSE;
        }

        public override ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return ParseAttributeStatus.UNABLEPARSE;
        }

        #endregion Transition

        #region StatusUpdateFunction

        public override void StatusUpdateFunction(GameComponent gc)
        {
            // Only status changes from a ticker component write proof-of-play entries, and only
            // when LogContentPlay is set; base.StatusUpdateFunction runs in every case.
            if (gc is TickerComponent)
            {
                switch (gc.StatusCode)
                {
                    case (int)GameComponent.GAMECOMPONENT_STATUS.SHOW:
                        if (this.LogContentPlay)
                        {
                            // The start entry names the item, its parent and its grandparent, so
                            // this item must sit at least two levels deep.
                            _ProofOfPlayLog.WriteItemStartLog(this.Name, this._FriendlyName, this.ParentItem.Name, this.ParentItem.ParentItem.Name);
                        }
                        break;

                    case (int)GameComponent.GAMECOMPONENT_STATUS.READY_TO_REMOVE:
                        if (this.LogContentPlay)
                        {
                            _ProofOfPlayLog.WriteItemEndLog(this.Name);
                        }
                        break;
                }
            }
            base.StatusUpdateFunction(gc);
        }

        #endregion StatusUpdateFunction

        /// <summary>
        /// Writes to Alpha are ignored; reads return the base value.
        /// </summary>
        public override byte Alpha
        {
            get
            {
                return base.Alpha;
            }

            set
            {
            }
        }

        public override void Dispose()
        {
            // The component is disposed and set to null before the base item is disposed, and the
            // null check lets a second Dispose call skip it.
            if (_TickerComponent != null)
            {
                _TickerComponent.Dispose();
                _TickerComponent = null;
            }
            base.Dispose();
        }
    }
}
