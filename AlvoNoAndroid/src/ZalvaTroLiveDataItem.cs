/*
 * A panel content item that owns one live-data component, picks its concrete kind from the TYPE
 * script attribute, and hands script attributes, page-duration settings, labels, media commands
 * and seek requests on to that component. Initialize reads size, name, type and friendly name,
 * builds the component, runs base initialization, then attaches the component to a screen and
 * flags it initialized. The page-duration and background properties keep a local copy and forward
 * to the component whenever one exists. Child content items live in a list and are torn down
 * last-first in Dispose, before the component and the base. Status reports from the component
 * drive proof-of-play start and end entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Globalization;
using Common;
using Common.Component.Labeling;
using ZalvaTro.Contracts.Players;
using AlvoNo.Behaviors.Players;
using AlvoNo.LiveData;
using AlvoNo.Labeling;
using log4net;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Signage.Contents;

namespace AlvoNo
{
    /// <summary>
    /// Serves as both media-controlled-fields parent and seekable content by delegating each of
    /// those calls to _LiveDataComponent, answering false when there is none.
    /// </summary>
    public class ZalvaTroLiveDataItem : AlvoNoScreenContentItem, RENRORIX.Contracts.IParentOfMediaControlledFields, RENRORIX.Contracts.ISeekableContent
    {
        #region Constructors

        /// <summary>
        /// All arguments go straight to the base; the body marks the item as a panel and creates
        /// the child list, so AddChildItem and Dispose always find a list to work on.
        /// </summary>
        public ZalvaTroLiveDataItem(RENRORIX.Contracts.IGameScreen gameScreen, RENRORIX.Contracts.IContentItem parent,
                               
                                RENRORIX.Contracts.IContentItemNotify notify, RENRORIX.Contracts.IMCPContentMgr mgr) :
                                base( gameScreen, parent, notify, mgr)
        {
            ContentItemCategory = ContentItemCategories.PANEL_ContentItem;
            ChildContentItems = new List<IContentItem>();

        }
        #endregion

        #region Fields

        /// <summary>
        /// Public and mutable; AddChildItem skips null entries but allows the same item to be added
        /// twice.
        /// </summary>
        public List<IContentItem> ChildContentItems; // collection of content items that are placed on this panel.

        /// <summary>
        /// Null until CreateChildComponent runs with a non-empty type, and set back to null in
        /// Dispose; most members check for null before using it.
        /// </summary>
        protected LiveDataReceiverComponent _LiveDataComponent;
    

        /// <summary>
        /// Fallback returned by BackgroundColor while no component exists; starts as black.
        /// </summary>
        protected Microsoft.Xna.Framework.Color _BackgroundColor = Microsoft.Xna.Framework.Color.Black;
        /// <summary>
        /// Returns the same object as GetComponent, so parent lookups and component lookups reach
        /// the same live-data component.
        /// </summary>
        public override RENRORIX.Contracts.IMCPGameComponent GetParentComponent() => _LiveDataComponent;
        /// <summary>
        /// The getter prefers the component's value over the local field. CreateChildComponent does
        /// not copy this field, so a color set before the component exists stays only in the field.
        /// </summary>
        public Microsoft.Xna.Framework.Color BackgroundColor
        {
            set
            {
                _BackgroundColor = value;
                if (_LiveDataComponent != null)
                {
                    _LiveDataComponent.BackgroundColor = value;
                }
            }
            get
            {
                if (_LiveDataComponent != null)
                {
                    return _LiveDataComponent.BackgroundColor;
                }
                return _BackgroundColor;
            }
        }

        /// <summary>
        /// GetComponent is cast to LiveDataReceiverComponent; when that cast yields null, the
        /// setter only caches and the getter returns the cached value. The getter also refreshes
        /// the cache, so the field mirrors the last value the component reported.
        /// </summary>
        public virtual bool UsePageDuration
        {
            set
            {
                _UsePageDuration = value;
                var helper = GetComponent() as LiveDataReceiverComponent;
                if (helper != null)
                {
                    helper.UsePageDuration = _UsePageDuration;
                }
            }
            get
            {
                var helper = GetComponent() as LiveDataReceiverComponent;
                if (helper != null)
                {
                    _UsePageDuration = helper.UsePageDuration;
                }
                return _UsePageDuration;
            }
        }

        /// <summary>
        /// Same cache-and-forward pattern as UsePageDuration; an empty or null name is stored and
        /// forwarded as given.
        /// </summary>
        public virtual string PageDurationVariable
        {
            set
            {
                _PageDurationVariable = value;
                var helper = GetComponent() as LiveDataReceiverComponent;
                if (helper != null)
                {
                    helper.PageDurationVariable = _PageDurationVariable;
                }
            }
            get
            {
                var helper = GetComponent() as LiveDataReceiverComponent;
                if (helper != null)
                {
                    _PageDurationVariable = helper.PageDurationVariable;
                }
                return _PageDurationVariable;
            }
        }

        /// <summary>
        /// The setter writes both PageDuration and DefaultPageDuration on the component, while the
        /// getter reads back only PageDuration. Setting 10 therefore makes both component values
        /// 10.0, and a later change to the component's PageDuration is what this getter reports.
        /// </summary>
        public double PageDuration
        {
            set
            {
                _PageDuration = value;
                var helper = GetComponent() as LiveDataReceiverComponent;
                if (helper != null)
                {
                    helper.PageDuration = _PageDuration;
                    helper.DefaultPageDuration = _PageDuration;
                }
            }
            get
            {
                var helper = GetComponent() as LiveDataReceiverComponent;
                if (helper != null)
                {
                    _PageDuration = helper.PageDuration;
                }
                return _PageDuration;
            }
        }

        /// <summary>
        /// Backing values that survive while there is no component; they are not pushed to a
        /// component created afterwards.
        /// </summary>
        private bool _UsePageDuration;
        private string _PageDurationVariable;
        private double _PageDuration;

        #endregion Fields

        public override RENRORIX.Contracts.IMCPGameComponent GetComponent() => _LiveDataComponent;

        /// <summary>
        /// Size values default to 0 and name and type to empty, so missing attributes still yield a
        /// component call with zeros, except that an empty type creates no component at all.
        /// </summary>
        public override RENRORIX.Contracts.ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            var startingwidth = 0;
            var startingheight = 0;
            var name = string.Empty;
            var type = string.Empty;

            IScriptAttribute attribute;
            // A non-numeric width makes int.TryParse leave 0, so "640" gives 640 while "64.5"
            // gives 0.
            if (attributelist.TryGetValue("WIDTH", out attribute))
            {
                if ((attribute != null) && attribute.Value.Length > 0)
                {
                    int.TryParse(attribute.Value, out startingwidth);
                }
            }

            if (attributelist.TryGetValue("HEIGHT", out attribute))
            {
                if ((attribute != null) && attribute.Value.Length > 0)
                {
                    int.TryParse(attribute.Value, out startingheight);
                }
            }

            // The name is upper-cased before it reaches the component, while the friendly name is
            // stored exactly as written.
            if (attributelist.TryGetValue("NAME", out attribute))
            {
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    name = attribute.Value.ToUpper();
                }
            }

            // Upper-casing is harmless for the type match because CreateChildComponent compares
            // without regard to case.
            if (attributelist.TryGetValue("TYPE", out attribute))
            {
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    type = attribute.Value.ToUpper();
                }
            }

            if (attributelist.TryGetValue("FRIENDLYNAME", out attribute))
            {
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    _FriendlyName = attribute.Value;
                }
            }

            // The component must exist before base.Initialize runs, so that whatever the base does
            // through this class's overrides already finds it.
            CreateChildComponent(type, name, startingwidth, startingheight);

            var returnValue = base.Initialize(attributelist);
            // The component is attached to its own parent screen when it has one, otherwise to the
            // engine's default screen, and only then marked initialized.
            if (_LiveDataComponent != null)
            {
                var parentScreen = _LiveDataComponent.Parent;
                if (parentScreen != null)
                {
                    _LiveDataComponent.AddComponent(parentScreen);
                }
                else
                {
                    _LiveDataComponent.AddComponent(RENRORIXGameEngine.DefaultScreen);
                }
            

                _LiveDataComponent.Initialized = true;
            }
            return returnValue;
        }


        /// <summary>
        /// Any existing component is disposed first, so a repeat call replaces it rather than
        /// keeping two alive.
        /// </summary>
        private void CreateChildComponent(string itemType, string itemName, int startingwidth, int startingheight)
        {
            if (_LiveDataComponent != null)
            {
                _LiveDataComponent.Dispose();
            }


            // Three named types map to dedicated components; any other non-empty type falls
            // through to the generic LiveDataReceiverComponent, so a misspelled type still yields
            // a working receiver.
            if (!string.IsNullOrEmpty(itemType))
            {
                if (string.Compare(GameInterface.AlvoNoInterfaceClock, itemType, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Scaler is passed through an as-cast, so a scaler that is not a PanelScaler
                    // arrives at the component as null.
                    _LiveDataComponent = new ClockComponent(AttachedScreen, _ContentMgr, Scaler as PanelScaler, itemName,
                                                            startingwidth, startingheight);
                }
                else if (string.Compare("ZalvaTroControlPad", itemType, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _LiveDataComponent = new ControlPadComponent(AttachedScreen, _ContentMgr, Scaler as PanelScaler,
                                                                 itemName, startingwidth, startingheight);
                }
                else if (string.Compare("ZalvaTroContentFeed", itemType, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _LiveDataComponent = new ContentFeedComponent(AttachedScreen, _ContentMgr, Scaler as PanelScaler, itemName, startingwidth, startingheight);
                }
                else
                {
                    _LiveDataComponent = new LiveDataReceiverComponent(AttachedScreen, _ContentMgr, Scaler as PanelScaler,
                                                                       itemName, startingwidth, startingheight);
                }
                // Wiring notify, data helper and script handler here means every concrete kind
                // shares them; reading ScriptHandler may build the default handler on first use.
                _LiveDataComponent.ItemNotify = _Notify;
                _LiveDataComponent.DataHelper = DataHelper;
                _LiveDataComponent.ScriptHandler = ScriptHandler;
            }

        }

        #region Custom Attribute Implementation

        /// <summary>
        /// Starts as Failed and returns that when ValidAttributeValue rejects the attribute. Names
        /// are matched exactly, so they must already be upper-case; unknown names give NotFound. An
        /// exception, such as from Enum.Parse on a bad style or a case that uses the component
        /// while it is null, is logged and the method returns whatever status was set before the
        /// throw, normally Failed.
        /// </summary>
        public override RENRORIX.Contracts.ParseAttributeStatus ParseCustomAttribute(string name, RENRORIX.Contracts.IScriptAttribute attribute)
        {
            var returnValue = RENRORIX.Contracts.ParseAttributeStatus.Failed;

            if (!ValidAttributeValue(GetType().ToString(), name, attribute)) return returnValue;

            try
            {
                switch (name)
                {
                    // Handled only when a component exists and the text is a valid GUID; otherwise
                    // the status stays Failed.
                    case "ALTERNATECONTENTGUID":
                        Guid newContentFormat;
                        if (_LiveDataComponent != null && Guid.TryParse(attribute.Value, out newContentFormat))
                        {
                            _LiveDataComponent.AlternateContentGuid = newContentFormat;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;

                    // This case and most like it report Handled even without a component, in which
                    // case the value is simply dropped.
                    case "LAYOUT":
                        if (_LiveDataComponent != null)
                        {
                            _LiveDataComponent.SetLayoutXml(attribute.Value);
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    case "DATAFORMAT":
                        if (_LiveDataComponent != null)
                        {
                            _LiveDataComponent.SetDataFormat(attribute.Value);
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    case "JOINEDDATASETS":
                        if (_LiveDataComponent != null)
                        {
                            _LiveDataComponent.SetJoinText(attribute.Value);
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    case "INTRANSITION":
                        if (_LiveDataComponent != null)
                        {
                            _LiveDataComponent.SetInTransition(attribute.Value);
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    case "OUTTRANSITION":
                        if (_LiveDataComponent != null)
                        {
                            _LiveDataComponent.SetOutTransition(attribute.Value);
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    // Boolean.TryParse ignores case, so "True" and "false" both work; any other
                    // text leaves Failed.
                    case "TRANSITIONINCOPYOUT":
                        bool isCopy;
                        if (_LiveDataComponent != null && Boolean.TryParse(attribute.Value, out isCopy))
                        {
                            _LiveDataComponent.TransitionOutIsCopyOfIn = isCopy;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;

                    case "FILENAME":
                        _LiveDataComponent.SetFileName(attribute.Value);
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    // Writes the component's DefaultBackgroundColor rather than the
                    // BackgroundColor property, and reports Handled even when the color text does
                    // not parse.
                    case "BACKGROUNDCOLOR":
                        if (_LiveDataComponent != null)
                        {
                            Microsoft.Xna.Framework.Color newColor = new Microsoft.Xna.Framework.Color();
                            if (attribute.TryParse(ref newColor))
                            {
                                _LiveDataComponent.DefaultBackgroundColor = newColor;
                            }
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;
                    // The attribute value is ignored; only its presence resets the flag, and only
                    // with a component does it count as Handled.
                    case "RESETDONE":
                        if (_LiveDataComponent != null)
                        {
                            _LiveDataComponent.ResetDoneFlag();
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;
                    case "SCROLLSTEXT":
                        bool scrolltext;
                        if (_LiveDataComponent != null && Boolean.TryParse(attribute.Value, out scrolltext))
                        {
                            _LiveDataComponent.ScrollsText = scrolltext;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;

                    case "FONTFOREGROUNDCOLOR":
                        uint colorValue;
                        // NumberStyles.HexNumber takes bare hex digits, so a leading "0x" or "#"
                        // fails parsing and the case stays Failed.
                        if (UInt32.TryParse(attribute.Value, NumberStyles.HexNumber, null, out colorValue))
                        {
                            // Alpha and green keep their place while the lowest and third bytes
                            // swap, so input is read as AABBGGRR. For "FF0000FF": 0xFF0000FF &
                            // 0xFF00FF00 = 0xFF000000, the low byte 0xFF moves up to 0x00FF0000,
                            // giving 0xFFFF0000, opaque red.
                            var newColor = System.Drawing.Color.FromArgb((int)((colorValue & 0xFF00FF00) |
                                                ((colorValue & 0x00FF0000) >> 16) | ((colorValue & 0x000000FF) << 16)));
                            _LiveDataComponent.RegionTextFormat.ForeColor = newColor;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;

                    // The font family name is passed on exactly as written, without checking that
                    // the family exists.
                    case "FONT":
                        _LiveDataComponent.RegionTextFormat.FamilyName = attribute.Value;
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    case "FONTSTYLE":
                        // Parsed case-insensitively, so "bold" and "Bold" match the same member;
                        // unknown names throw and land in the catch block.
                        var newFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), attribute.Value, true);
                        _LiveDataComponent.RegionTextFormat.Style = newFontStyle;
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    case "FONTWEIGHT":
                        _LiveDataComponent.RegionTextFormat.WpfWeight = attribute.Value;
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    case "FONTSTRETCH":
                        _LiveDataComponent.RegionTextFormat.WpfStretch = attribute.Value;
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    case "FONTPOINTSIZE":
                        float newFontSize;
                        // Invariant culture makes "12.5" parse on any device locale; "12,5" fails
                        // because thousands separators are not allowed, leaving Failed.
                        if (float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out newFontSize))
                        {
                            _LiveDataComponent.RegionTextFormat.SizeInPoints = newFontSize;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;

                    case "FONTALIGNMENT":
                        _LiveDataComponent.RegionTextFormat.AlignmentString = attribute.Value;
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    case "FONTAUTOSIZE":
                        bool autofit;
                        if (Boolean.TryParse(attribute.Value, out autofit))
                        {
                            _LiveDataComponent.RegionTextFormat.AutoSize = autofit;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;

                    case "TEXTFORMATVARIABLE":
                        _LiveDataComponent.RegionTextFormat.VariableName = attribute.Value;
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;
                    // The effect text is converted by ParseEffectData and the result replaces the
                    // format's effect; Handled is reported even without a component.
                    case "EFFECTDATA":
                        if (_LiveDataComponent != null)
                        {
                            _LiveDataComponent.RegionTextFormat.Effect = ParseEffectData(attribute.Value);
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;
                    // This and the next three cases report Handled only when the value parses as a
                    // boolean or whole number.
                    case "AUTOHIGHLIGHT":
                        bool autohighlight;
                        if (Boolean.TryParse(attribute.Value, out autohighlight))
                        {
                            _LiveDataComponent.AutoHightlight = autohighlight;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;
                    case "HIGHLIGHTINTERACTIVE":
                        bool interactive;
                        if (Boolean.TryParse(attribute.Value, out interactive))
                        {
                            _LiveDataComponent.InteractivityOnHighlight = interactive;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;
                    case "HIGHLIGHTINTERVAL":
                        int interval;
                        if (Int32.TryParse(attribute.Value, out interval))
                        {
                            _LiveDataComponent.HighlightInterval = interval;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;
                    case "HIGHLIGHTTIMEOUT":
                        int timeout;
                        if (Int32.TryParse(attribute.Value, out timeout))
                        {
                            _LiveDataComponent.HighlightTimeout = timeout;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;

                    // Only whole numbers are accepted, so "7.5" leaves the duration unchanged yet
                    // still reports Handled. Going through the PageDuration property sets both the
                    // component's current and default durations.
                    case "PAGEDURATION":
                        int pageDuration;
                        if (!string.IsNullOrEmpty(attribute.Value))
                        {
                            if (Int32.TryParse(attribute.Value, out pageDuration))
                            {
                                PageDuration = pageDuration;
                            }
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;
                    // Stored as given, empty included, through the property so the component
                    // receives it too.
                    case "PAGEDURATIONVARIABLE":
                        PageDurationVariable = attribute.Value;
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;
                    // Unlike PAGEDURATION, a value that is not a boolean reports Failed.
                    case "PAGEUSEDURATION":
                        bool usePageDuration;
                        if (Boolean.TryParse(attribute.Value, out usePageDuration))
                        {
                            UsePageDuration = usePageDuration;
                            returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        }
                        break;
                    case "ARGUMENTS":
                        if (_LiveDataComponent != null)
                        {
                            _LiveDataComponent.SetArgumentString(attribute.Value);
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    case "PAGINGSTYLE":
                        if (_LiveDataComponent != null)
                        {
                            _LiveDataComponent.SetPagingStyle(attribute.Value);
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    // Sets the label name the component uses for its region text format; Handled
                    // even without a component.
                    case "TEXTFORMATLABEL":
                        if (_LiveDataComponent != null)
                        {
                            _LiveDataComponent.RegionTextFormatLabel = attribute.Value;
                        }
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.Handled;
                        break;

                    default:
                        returnValue = RENRORIX.Contracts.ParseAttributeStatus.NotFound;
                        break;
                }
            }
            catch (Exception ex)
            {
                _Log.Error(string.Format("LiveDataItem exception parsing: {0}.", name), ex);
            }
            return returnValue;
        }

        #endregion Custom Attribute Implementation

        /// <summary>
        /// Null children are ignored; the same child can be added more than once.
        /// </summary>
        public override void AddChildItem(IContentItem child)
        {
            if (child != null)
            {
                ChildContentItems.Add(child);
            }
        }

        /// <summary>
        /// List.Remove takes out only the first matching entry, so a child added twice needs two
        /// calls.
        /// </summary>
        public override void RemoveChildItem(IContentItem child)
        {
            if (child != null)
            {
                ChildContentItems.Remove(child);
            }
        }

        public override bool IsPanelItem()
        {
            return true;
        }

        /// <summary>
        /// Children are taken from the end. DestroyContentItem is notified by name first; Remove
        /// returns false only when that call already took the item out, and then it is not disposed
        /// here. Either way the list shrinks by one on each pass, so the loop ends.
        /// </summary>
        public override void Dispose()
        {
            while (ChildContentItems.Count > 0)
            {
                var current = ChildContentItems[ChildContentItems.Count - 1];
                _Notify.DestroyContentItem(current.Name);
                if (ChildContentItems.Remove(current))
                {
                    current.Dispose();
                    _Log.Debug(string.Format(" Panel {0} destroying child, {1} \n", Name, current.Name));
                }
            }

            // The component is nulled after disposal so null checks in later calls skip it, and
            // the base is disposed last.
            if (_LiveDataComponent != null)
            {
                _LiveDataComponent.Dispose();
                _LiveDataComponent = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Always Failed: this item declares no transitions of its own.
        /// </summary>
        public override ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return ParseAttributeStatus.Failed;
        }

        /// <summary>
        /// An unparsable _FormatGuid leaves the component's FormatGuid as it was. The pinch,
        /// scroll-position and back-button flags are read only when the component has a Panel and
        /// Variables exist, each defaulting to false, and the base runs afterwards in every case.
        /// </summary>
        protected override void ProcessSortedAttributes()
        {
            if (_LiveDataComponent != null)
            {
                Guid res;
                if(Guid.TryParse(_FormatGuid, out res))
                {
                    _LiveDataComponent.FormatGuid = res;
                }

                if (_LiveDataComponent.Panel != null && Variables != null)
                {
                    _LiveDataComponent.Panel.CanUserPinchZoomPan = GetVarBool("_ENABLE_PINCH_TO_ZOOM", false);
                    _LiveDataComponent.Panel.CanUserPinchRotate = GetVarBool("_ENABLE_PINCH_ROTATION", false);
                    _LiveDataComponent.StoreLastScrollPosition = GetVarBool(STORELASTSCROLLPOSITIONEVARIABLE, false);
                    _LiveDataComponent.InteractivityOnHardwareBackButton = GetVarBool("_TRIGGERONBACKBUTTON", false);
                }
            }
            base.ProcessSortedAttributes();
        }

        /// <summary>
        /// Only reports from a LiveDataReceiverComponent or subtype are examined. Codes -1, 4 and 6
        /// write a proof-of-play end entry and 0 a start entry, both only when LogContentPlay is
        /// on; other codes write nothing. The base handler runs for every report.
        /// </summary>
        public override void StatusUpdateFunction(RENRORIX.GameComponent gc)
        {
            if (gc is LiveDataReceiverComponent)
            {
                int satusCode = gc.StatusCode;
                if (satusCode == -1 ||
                    satusCode == 4  ||
                    satusCode == 6)
                {
                    if (LogContentPlay)
                    {
                        _ProofOfPlayLog.WriteItemEndLog(Name);
                    }
                }
                else if (satusCode == 0)
                {
                    if (LogContentPlay)
                    {
                        // The start entry names the parent and grandparent items, so this path
                        // expects this item to sit two levels below another item.
                        _ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName, ParentItem.Name,
                                                          ParentItem.ParentItem.Name);
                    }
                }
    
            }
            base.StatusUpdateFunction(gc);
        }

        #region Script

        /// <summary>
        /// Default script handler for this player
        /// </summary>
        public override ZalvaTro.Contracts.Players.IScriptHandler ScriptHandler
        {
            get
            {
                if (_ScriptHandler == null)
                {
                    var handler = ParentItem != null ? ParentItem.ScriptHandler : null;
                    var player = new LiveDataPlayerImpl(this);
                    player.FriendlyName = FriendlyName;
                    _OwnScriptHandler = true;

                    _ScriptHandler = new ContentScriptHandler(handler as IRegionScriptHandler, player);
                }
                return _ScriptHandler;
            }
            protected set
            {
                _ScriptHandler = value;
            }
        }

        /// <summary>
        /// Set an argument.
        /// </summary>
        /// <param name="s">Set name</param>
        /// <param name="s1">Set value</param>
        /// <returns>Function result</returns>
        public override bool SetArgument(string s, string s1)
        {
            bool result = true;

            if(_LiveDataComponent != null)
            {
                _LiveDataComponent.SetArgumentFromScript(s, s1);
            }

            return result;
        }

        /// <summary>
        /// Highlight rows
        /// </summary>
        /// <param name="args">List of rows to highlight.</param>
        /// <returns></returns>
        public override bool HighlightRows(string[] args)
        {
            if(_LiveDataComponent != null)
            {
                _LiveDataComponent.HighlightRowsFromScript(args);
            }

            return true;
        }
        #endregion Script

        /// <summary>
        /// The label name prefers Label over FriendlyName. A new label set is built only when none
        /// exists or the name differs, replacing and disposing the old one; with no name, the
        /// existing set is disposed and the component's label cleared.
        /// </summary>
        public override void InitializeLabelSet()
        {
            var labelName = !string.IsNullOrEmpty(Label) ? Label : FriendlyName;
            if (!string.IsNullOrEmpty(labelName))
            {
                if (_BaseLabelSet == null || _BaseLabelSet.LabelName != labelName)
                {
                    _BaseLabelSet?.Dispose();
                    // ECHelper comes from the component only when it is a GameComponent; otherwise
                    // null is passed.
                    _BaseLabelSet = new LiveDataLabelSet(labelName, HandleLabelSetChanges, (GetComponent() as RENRORIX.GameComponent)?.ECHelper);
                    if (_LiveDataComponent != null)
                    {
                        _LiveDataComponent.Label = _BaseLabelSet.LabelName;
                    }
                }
            }
            else
            {
                _BaseLabelSet?.Dispose();
                if (_LiveDataComponent != null)
                {
                    _LiveDataComponent.Label = string.Empty;
                }
            }
        }

        /// <summary>
        /// Name of the scalar variable ProcessSortedAttributes reads to set
        /// StoreLastScrollPosition.
        /// </summary>
        public const string STORELASTSCROLLPOSITIONEVARIABLE = "_STORELASTSCROLLPOSITION"; //Scalar variable

        /// <summary>
        /// Content timing is reset before the command is forwarded, so each media command restarts
        /// the component's timing; without a component the result is false.
        /// </summary>
        public bool PassMediaCommandToFieldInBands(string label, RENRORIX.Contracts.MediaCommands command, object data, int[] bands)
        {
            if (_LiveDataComponent != null)
            {
                _LiveDataComponent.ResetContentTiming();
                return _LiveDataComponent.PassMediaCommandToFieldInBands(label, command, data, bands);
            }

            return false;
        }

        /// <summary>
        /// Returns the component's answer, or false when there is no component.
        /// </summary>
        public bool SeekFromScript(RENRORIX.Contracts.ISeekEventArgs args)
        {
            var returnValue = false;
            if (_LiveDataComponent != null)
            {
                returnValue = _LiveDataComponent.SeekFromScript(args);
            }

            return returnValue;
        }
    }
}
