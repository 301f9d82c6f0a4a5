/*
 * A script content item that owns one RssTickerComponent and configures it from parsed attributes.
 * ParseCustomAttribute routes each upper-case attribute name either straight to the component
 * (speed, background colour, RSS show flags, date format) or into pending fields that flag a font
 * or text change. ProcessSortedAttributes then applies pending text and, when font fields changed,
 * pushes them all through a ShimHelper that it creates on first use. A FILENAME is expanded
 * through DataHelper and read at once, and a watcher re-reads it when the expansion reported
 * events. Status codes from the ticker drive the proof-of-play start and end entries.
 */
using RENRORIX;
using RENRORIX.ContentItem;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;
using RENRORIX.Contracts;
using Common.DataManagement;

namespace AlvoNo.Rss
{
    public class RssTickerItem : AlvoNoScreenContentItem
    {
        protected const string TickerField = "TickerField";
        protected string _FilenameAttribute = string.Empty;
        protected string _TextAttribute;
        public string FileName;
        RssTickerComponent _TickerComponent;
        /// <summary>
        /// Starts true, so the first ProcessSortedAttributes call configures the font even when no
        /// font attribute was given.
        /// </summary>
        protected bool _FontChanged = true;
        protected bool _TextChanged = false;
        /// <summary>
        /// Created on the first font change and reused by later ones.
        /// </summary>
        AlvoNo.LiveData.ShimHelper _ItemHelper;
        private string _FontForegroundColorAttribute;
        private string _FontAttribute;
        private string _FontPointSizeAttribute;
        private string _FontSizeAttribute;
        private string _FontAlignmentAttribute;
        private string _FontAutosizeAttribute;
        private string _EffectDataAttribute;
        private string _TextFormatLabelAttribute;
        private string _TextFormatVariable = string.Empty;
        private string _FontStyle = string.Empty;
        private string _FontWeight = string.Empty;
        private string _FontStretch = string.Empty;

        public RssTickerItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base (gameScreen, parent, notify, mgr)
        {
            // Scaler is cast with "as", so the component receives null when Scaler is not a
            // PanelScaler.
            _TickerComponent = new RssTickerComponent(AttachedScreen, mgr, Scaler as PanelScaler, "Open_Sans.xnb");
        }

        public override IMCPGameComponent GetComponent()
        {
            return _TickerComponent;
        }

        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus retval = base.Initialize(attributelist);
            if (retval == ParseAttributeStatus.Success) {
                // Clamping needs both sizes to be positive; for example, a width of 4000 on a
                // native width of 1920 becomes 1920.
                if (Height > 0 && Width > 0){
                    if (Height > RENRORIXGameEngine.NativeGameScreenHeight)
                        Height = RENRORIXGameEngine.NativeGameScreenHeight;
                    if(Width > RENRORIXGameEngine.NativeGameScreenWidth)
                        Width = RENRORIXGameEngine.NativeGameScreenWidth;
                }

                _TickerComponent.Position = Position;

                // FileName is set by ProcessFileNameAttr, so a file already read during parsing is
                // read again here. A failed read puts an error message into the ticker.
                if (!String.IsNullOrEmpty(FileName)){
                    if (System.IO.File.Exists(FileName)) {
                        if (_TickerComponent.Read(FileName) < 0){
                            _TickerComponent.TickerText = String.Format("Unable to Read ticker text file: {0}", FileName.ToString());
                            _Log.Error(String.Format("Unable to Read ticker text file: {0}", FileName.ToString()));
                        }
                    }
                    else {
                        _Log.Error(String.Format("TickerItem, FileName does not Exist: {0}", FileName.ToString()));
                    }
                }

                if (_TickerComponent != null) {
                    _TickerComponent.Visible = Visible;
                }

                retval = ParseAttributeStatus.Success;
			}

			return retval;
		}

		public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
		{
            ParseAttributeStatus retval = ParseAttributeStatus.Error;
            // An attribute that fails validation returns Error without touching any state.
            if (!ValidAttributeValue(this.GetType().ToString(), name, attribute)) return retval;

			switch (name)
			{
				case "FILENAME":
                    {
                        _FilenameAttribute = attribute.Value;
                        // Parsing adds a watcher, so later changes to the variables used in the
                        // name run the expansion again.
                        retval = ProcessFileNameAttr(true);
                    }
                    break;
				case "SPEED":
					float fontSpeed;
					// Parsed with the invariant culture and clamped to (0, 5]: 0 or -2 becomes
					// 0.001, and 7.5 becomes 5. Text that does not parse leaves the result as
					// Error.
					if(float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out fontSpeed)){
						if (fontSpeed <= 0.0f)
							fontSpeed = 0.001f;
						else if(fontSpeed > 5.0f)
							fontSpeed = 5.0f;
						_TickerComponent.Speed = fontSpeed;
                        retval = ParseAttributeStatus.Success;
					}
					break;
				case "FONT":
                    _FontAttribute = attribute.Value;
                    _FontChanged = true;
                    retval = ParseAttributeStatus.Success;
					break;
				case "FONTSTYLE":
					_FontStyle = attribute.Value;
                    _FontChanged = true;
                    retval = ParseAttributeStatus.Success;
                    break;
				case "FONTWEIGHT":
					_FontChanged = true;
					_FontWeight = attribute.Value;
                    retval = ParseAttributeStatus.Success;
                    break;
				case "FONTSTRETCH":
					_FontChanged = true;
					_FontStretch = attribute.Value;
                    retval = ParseAttributeStatus.Success;
                    break;
				case "TEXTFORMATVARIABLE":
					_FontChanged = true;
					_TextFormatVariable = attribute.Value;
                    retval = ParseAttributeStatus.Success;
                    break;

				case "TEXT":
					_TextChanged = true;
					_TextAttribute = attribute.Value;
                    retval = ParseAttributeStatus.Success;
                    break;

				// Accepted but has no effect on this item.
				case "REMOTECONTROL":
                    retval = ParseAttributeStatus.Success;
                    break;
				case "FONTFOREGROUNDCOLOR":
					_FontForegroundColorAttribute = attribute.Value;
					_FontChanged = true;
                    retval = ParseAttributeStatus.Success;
                    break;
				case "BACKGROUNDCOLOR":
					uint backgroundColor;
					// Parsed as hex into the XNA packed value, where the low byte is red and the
					// high byte is alpha; for example, FF0000FF is opaque red.
					if(uint.TryParse(attribute.Value, NumberStyles.HexNumber, null, out backgroundColor)){
						Microsoft.Xna.Framework.Color c = new Microsoft.Xna.Framework.Color();
						c.PackedValue = backgroundColor;
						_TickerComponent.BackgroundColor = c;
                        retval = ParseAttributeStatus.Success;
					}
					break;
				case "FONTSIZE":
					_FontSizeAttribute = attribute.Value;
					_FontChanged = true;
                    retval = ParseAttributeStatus.Success;
                    break;
				case "FONTPOINTSIZE":
					_FontPointSizeAttribute = attribute.Value;
					_FontChanged = true;
                    retval = ParseAttributeStatus.Success;
                    break;
				case "FONTALIGNMENT":
					// Stored in upper case before it is handed to the shim helper.
					_FontAlignmentAttribute = attribute.Value.ToUpper();
					_FontChanged = true;
                    retval = ParseAttributeStatus.Success;
                    break;
				case "FONTAUTOSIZE":
					_FontAutosizeAttribute = attribute.Value;
					_FontChanged = true;
                    retval = ParseAttributeStatus.Success;
                    break;
				case "EFFECTDATA":
					_EffectDataAttribute = attribute.Value;
					_FontChanged = true;
                    retval = ParseAttributeStatus.Success;
                    break;
				case "SHOWTITLE":
					bool showTitle;
					// bool.TryParse accepts "true" or "false" in any letter case; a value such as
					// "1" returns Error.
					if(bool.TryParse(attribute.Value, out showTitle)){
						_TickerComponent.ShowTitleRss = showTitle;
                        retval = ParseAttributeStatus.Success;
					}
					break;
				case "SHOWDESCRIPTION":
					bool showDescription;
					if(bool.TryParse(attribute.Value, out showDescription)){
						_TickerComponent.ShowDescriptionRss = showDescription;
                        retval = ParseAttributeStatus.Success;
					}
					break;
				case "SHOWPUBLICATIONDATE":
					bool showPubDate;
					if(bool.TryParse(attribute.Value, out showPubDate)){
						_TickerComponent.ShowPublicationDateRss = showPubDate;
                        retval = ParseAttributeStatus.Success;
					}
					break;
				case "SYNDICATEDDATEFORMAT":
					// Any string is accepted, and the format is only applied when a publication
					// date parses.
					_TickerComponent.SyndicatedDateFormatRss = attribute.Value;
                    retval = ParseAttributeStatus.Success;
                    break;
				case "TEXTFORMATLABEL":
					_TextFormatLabelAttribute = attribute.Value;
					_FontChanged = true;
                    retval = ParseAttributeStatus.Success;
                    break;
				default:
                    // NotFound marks an unknown name, while Error marks a known name with a bad
                    // value.
                    retval = ParseAttributeStatus.NotFound;
					break;
			}

			return retval;
		}

        /// <summary>
        /// An asset ticket takes priority over a plain path. Only the path branch stores FileName
        /// and checks the read result. Error is returned when the expansion yields neither a ticket
        /// nor a path.
        /// </summary>
        private ParseAttributeStatus ProcessFileNameAttr(bool addWatcher)
        {
            ParseAttributeStatus retval = ParseAttributeStatus.Error;
            IMCPSystemEventCollection events;
            IAssetTicket fileToken = null;
            string name = DataHelper.ExpandFile(_FilenameAttribute, ref fileToken, out events, false);
            if (fileToken != null) {
                _TickerComponent.Read(fileToken);
                retval = ParseAttributeStatus.Success;
            }
            else if (!String.IsNullOrEmpty(name)) {
                FileName = name;
                if (_TickerComponent.Read(name) >= 0) {
                    retval = ParseAttributeStatus.Success;
                }
                else {
                    _Log.Error(String.Format("Unable to Read text file: {0}", name));
                }
            }

            // The callback passes false, so re-expanding the name never registers a second
            // watcher.
            if (addWatcher && events != null && events.Events.Any()) {
                _TickerComponent.ECHelper.Add("FilenameField", events, new EventCollectionHelper.GetEventCollectionDelegate(OnFilenameFieldVarCallback));
            }
            return retval;
        }

        private void OnFilenameFieldVarCallback(IMCPSystemEventCollection collection) {
            ProcessFileNameAttr(false);
        }

        bool SetTextAlignment(string alignmentType) {
            bool retval = false;
            CenterMode mode;
            // On unknown alignment text, TextCenterMode stays unchanged and false is returned.
            if(AlvoNo.LiveData.ShimHelper.TryParsTextAlignment(alignmentType, out mode)){
                _TickerComponent.TextCenterMode = mode;
                retval = true;
            }
            return retval;
        }
                      
        protected override void ProcessSortedAttributes()
        {
            // Literal text is applied only when no FILENAME was given, so a file source takes
            // precedence over TEXT.
            if (_TextChanged && string.IsNullOrEmpty(_FilenameAttribute)) {
                if (string.IsNullOrEmpty(_TextAttribute)) {
                    _TickerComponent.TickerText = String.Empty;
                }
                else {
                    _TickerComponent.TickerText = _TextAttribute;
                }
                
            }
            // Cleared in every case, so pending text is dropped when a file name is present.
            _TextChanged = false;                    
            if (_FontChanged) {
                _FontChanged = false;
                if (_ItemHelper == null) {
                    _ItemHelper = new AlvoNo.LiveData.ShimHelper(GetComponent(), Variables, DataHelper);
                }

                // All font fields are resent together, so a change to any one of them reapplies
                // the full set.
                _ItemHelper.SetDefaultAttributeValues(_FontAttribute, _FontWeight, _FontStyle, _FontStretch, _FontForegroundColorAttribute, _FontSizeAttribute, _FontPointSizeAttribute, _FontAlignmentAttribute, _FontAutosizeAttribute, _EffectDataAttribute);
                _ItemHelper.ConfigureFont(_TextFormatVariable, _TextFormatLabelAttribute, false);
            }

            base.ProcessSortedAttributes();
        }

		public override void Dispose()
		{
			if (_TickerComponent != null) {
				_TickerComponent.Dispose();
                // GetComponent returns this field, so it returns null after disposal.
                _TickerComponent = null;
			}
			base.Dispose();
		}

		public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			// This item does not support transitions; both transition hooks report NotFound.
			return ParseAttributeStatus.NotFound;
		}

        public override ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return ParseAttributeStatus.NotFound;
        }


        public override void StatusUpdateFunction(GameComponent gc)
        {
            if (gc is TickerComponent) {
                // Status 2 writes a start entry, 0 and 1 write an end entry, and other codes write
                // nothing; both entries need LogContentPlay.
                switch (gc.StatusCode) {
                    case 0:
                    case 1:
                        if (LogContentPlay)
                            _ProofOfPlayLog.WriteItemEndLog(Name);
                        break;
                    case 2:
                        // When logging, this reads ParentItem and its own parent, so both must
                        // exist.
                        if (LogContentPlay)
                            _ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName, ParentItem.Name, ParentItem.ParentItem.Name);
                        break;
                }

            }
            base.StatusUpdateFunction(gc);
        }
    }
}
