/*
 * Turns a RegionComponent into a content item that holds child content items, reads its size, name
 * and appearance from script attributes, and picks a playlist, template or region script handler
 * by panel type. Initialize reads WIDTH, HEIGHT, NAME and FRIENDLYNAME, creates the component,
 * runs base parsing (custom attributes come through ParseCustomAttribute), attaches the component
 * to a screen, then applies the bandwidth limit and the preview variables. When a preview variable
 * is on, drag gestures move the current and a neighbouring preview component together. Preview
 * items are requested, released or promoted through commands sent via _Notify. _PreviewContent,
 * _CurrentContent, _PreviewReleaseId and _PreviewSliding carry the preview state between the
 * gesture, update and transition callbacks.
 */
using ContentManager.DataModel;
using Common;
using Common.Component;
using Common.Component.Labeling;
using Common.Engine.Transitions;
using CommonShared;
using ZalvaTro.Contracts.Players;
using RENRORIX.RENRORIXDownload.ZalvaTroScripting;
using RENRORIX.ScriptEngineLib.Commands;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using Common.Engine;
using RENRORIX.Behaviors;
using RENRORIX.Behaviors.Players;
using RENRORIX.RenrorixDownload.ZalvaTroScripting.Handlers;
using RENRORIX.Contracts;
using RENRORIX.ContentItem;
using RENRORIX.RENRORIXDownload;
using Signage.Regions;
using Signage.Templates;
using System.Xml.Serialization;

namespace RENRORIX.ContentItem
{
     /// <summary>
     /// A content item that owns a RegionComponent and acts as the screen its children attach to;
     /// the preview members at the end handle swipe paging between content items in this region.
     /// </summary>
     public class RegionItem : ScreenContentItem, IPanelCollectionItem
    {
        /// <summary>
        /// The panel kind, set by the PANELTYPE attribute; it stays Unknown until then, unless the
        /// ScriptHandler getter switches it to Template.
        /// </summary>
        protected enum RegionItemType
        {
            Unknown = 0,
            Playlist,
            Template,
            Region
        }
        /// <summary>
        /// Filled by AddChildItem and RemoveChildItem; Dispose empties it from the last entry back.
        /// </summary>
        public List<global::RENRORIX.Contracts.IContentItem> ChildContentItems;
        /// <summary>
        /// Limits the region default reset in Alter to the first Alter call in this item's life.
        /// </summary>
        private bool _HitAlterOnce;
        /// <summary>
        /// Replaced by CreateChildComponent, which disposes the previous instance, and set to null
        /// by Dispose; most attribute handlers check it for null first.
        /// </summary>
        public RegionComponent RegionCmp;
        /// <summary>
        /// Stored when parsed and applied later by ProcessBackgroundColor, where it is used only
        /// when the label set supplies no BackColor value.
        /// </summary>
        private global::RENRORIX.Contracts.IScriptAttribute _BackgroundColorAttr;
        /// <summary>
        /// Stored when parsed and applied later by ProcessBorderColor as the fallback behind the
        /// label set's BorderColor value.
        /// </summary>
        private global::RENRORIX.Contracts.IScriptAttribute _BorderColorAttr;
        /// <summary>
        /// Read by ProcessBandwidth, ProcessPreviewVariables, OnEngineScreenSizeChanged, Alter and
        /// the ScriptHandler getter, so it must be set before Initialize reaches those steps.
        /// </summary>
        protected RegionItemType _PanelItemType = RegionItemType.Unknown;

        /// <summary>
        /// Preview Samples
        /// </summary>
        private const bool PreviousContent = true;
        /// <summary>
        /// Passed as contentDirection to ProcessItemFromScriptEngine and GetPreviewVector2, where
        /// true means the previous item and false the next.
        /// </summary>
        private const bool NextContent = false;
        /// <summary>
        /// Values for _MovementDirection: true pages along X, false along Y.
        /// </summary>
        private const bool HorizontalMovement = true;
        private const bool VerticalMovement = false;
        /// <summary>
        /// ProcessPreviewVariables checks these eight variable names in this order; a name with
        /// WRAP sets _PreviewWrapContent, and a name ending in ALL clears
        /// _PreviewQualifiedContentOnly.
        /// </summary>
        private const string VarPreviewHorizonal = "_ENABLE_HORIZONTAL_PAGINATION_TRANSITION";
        private const string VarPreviewHorizonalWrap = "_ENABLE_HORIZONTAL_PAGINATION_TRANSITION_WRAP";
        private const string VarPreviewVertical = "_ENABLE_VERTICAL_PAGINATION_TRANSITION";
        private const string VarPreviewVerticalWrap = "_ENABLE_VERTICAL_PAGINATION_TRANSITION_WRAP";
        private const string VarPreviewHorizonalAll = "_ENABLE_HORIZONTAL_PAGINATION_TRANSITION_ALL";
        private const string VarPreviewHorizonalWrapAll = "_ENABLE_HORIZONTAL_PAGINATION_TRANSITION_WRAP_ALL";
        private const string VarPreviewVerticalAll = "_ENABLE_VERTICAL_PAGINATION_TRANSITION_ALL";
        private const string VarPreviewVerticalWrapAll = "_ENABLE_VERTICAL_PAGINATION_TRANSITION_WRAP_ALL";
        /// <summary>
        /// The item on screen while a preview is held, taken from the script engine response and
        /// cleared whenever the preview is released or promoted.
        /// </summary>
        private IContentItem _CurrentContent;
        /// <summary>
        /// The neighbouring item being dragged in; null means no preview is held, and
        /// GetPreviewComponent then requests one.
        /// </summary>
        private IContentItem _PreviewContent;
        /// <summary>
        /// The id returned with the preview item and sent back in the release or promote command;
        /// -1 means none is outstanding.
        /// </summary>
        private int _PreviewReleaseId = -1;
        /// <summary>
        /// Copied into CanWrap on each preview request.
        /// </summary>
        bool _PreviewWrapContent;
        /// <summary>
        /// Copied into QualifiedContentOnly on each preview request; the ALL variants set it to
        /// false.
        /// </summary>
        private bool _PreviewQualifiedContentOnly = true;
        /// <summary>
        /// True from TransitionPreview until RemoveSlideTransitionDelegate; the drag handlers
        /// cancel a running slide when it is set.
        /// </summary>
        private bool _PreviewSliding;
        /// <summary>
        /// Chooses the axis for positioning, for the request direction and for continuous updates.
        /// </summary>
        private bool _MovementDirection = HorizontalMovement;
        [XmlIgnore]
        private PreviewContinuousMovement _PreviewContinuous = null;
        /// <summary>
        /// Duration of a slide over one full region width; TransitionPreview scales it by the
        /// distance left to travel.
        /// </summary>
        private const float PreviewTransitionTime = 1000f; //1 second

        /// <summary>
        /// While RegionCmp exists, each read builds a new BehaviorManager bound to this item's
        /// notify, services, component, script handler and text resolver; without a component the
        /// stored _BehaviorManager is returned as it stands.
        /// </summary>
        public override global::ZalvaTro.Contracts.Players.IBehaviorManager Manager
        {
            get
            {
                if (RegionCmp != null)
                {
                    this._BehaviorManager = new BehaviorManager()
                                                {
                                                    NotifyItem = this._Notify,
                                                    Services = this.RENRORIXGameEngine.RENRORIXLocalServiceProvider,
                                                    Component = RegionCmp,
                                                    Handler = this.ScriptHandler,
                                                    TextResolverLocal = this.ItemTextResolver
                                                };
                }
                return this._BehaviorManager;
            }
        }

        /// <summary>
        /// Builds a region with no parent item; the shared setup runs in Construct.
        /// </summary>
        public RegionItem(global::RENRORIX.Contracts.IGameScreen gameScreen, global::RENRORIX.Contracts.IContentItemNotify notify, string name, global::RENRORIX.Contracts.IMCPContentMgr mgr, global::RENRORIX.PanelScaler parentScaler) :
            base(gameScreen, null, notify, mgr)
        {
            Construct();
        }

        /// <summary>
        /// Builds a region nested under parent; the shared setup runs in Construct.
        /// </summary>
        public RegionItem(global::RENRORIX.Contracts.IGameScreen gameScreen, global::RENRORIX.Contracts.IContentItem parent, global::RENRORIX.Contracts.IContentItemNotify notify, global::RENRORIX.Contracts.IMCPContentMgr mgr) :
            base(gameScreen, parent, notify, mgr)
        {
            Construct();
        }

        /// <summary>
        /// Marks the item as a panel and starts it with an empty child list; both constructors
        /// depend on this before any child can be added.
        /// </summary>
        private void Construct()
        {
            this.ContentItemCategory = ContentItemCategories.PANEL_ContentItem;
            this.ChildContentItems = new List<global::RENRORIX.Contracts.IContentItem>();
        }

        /// <summary>
        /// GetComponent and GetParentComponent both return RegionCmp, and ChildScreen exposes it as
        /// the screen that children use.
        /// </summary>
        public override global::RENRORIX.Contracts.IMCPGameComponent GetComponent() { return RegionCmp; }
        public override global::RENRORIX.Contracts.IMCPGameComponent GetParentComponent() { return RegionCmp; }
        public override global::RENRORIX.Contracts.IGameScreen ChildScreen { get { return RegionCmp; } }
        public override bool IsPanelItem()
        {
            return true;
        }
        /// <summary>
        /// Order matters: size and name are read first because CreateChildComponent needs them, and
        /// the component exists before base parsing so attribute handlers that use RegionCmp find
        /// it. The steps after base parsing depend on the panel type it set.
        /// </summary>
        public override global::RENRORIX.Contracts.ParseAttributeStatus Initialize(ConcurrentDictionary<string, global::RENRORIX.Contracts.IScriptAttribute> attributelist)
        {
            //createsize
            int w = 0, h = 0;
            // An existing Name wins; otherwise a non-empty NAME attribute is used upper-cased, so
            // "lobby" becomes "LOBBY".
            string childname = Name;
#pragma warning disable 219
            global::RENRORIX.Contracts.IScriptAttribute attr = null;
#pragma warning restore 219
            if (attributelist.TryGetValue("WIDTH", out attr))
            {
                if (attr != null)
                {
                    if (attr.Value.Length > 0)
                    {
                        int.TryParse(attr.Value, out w);
                    }
                }
            }
            attr = null;
            if (attributelist.TryGetValue("HEIGHT", out attr))
            {
                if (attr != null)
                {
                    if (attr.Value.Length > 0)
                    {
                        int.TryParse(attr.Value, out h);
                    }
                }
            }
            if (string.IsNullOrEmpty(childname))
            {
                attr = null;
                if (attributelist.TryGetValue("NAME", out attr))
                {
                    if (attr != null && !string.IsNullOrEmpty(attr.Value))
                    {
                        childname = attr.Value.ToUpper();
                    }
                }
            }

            // Read before CreateChildComponent because that method copies _FriendlyName onto the
            // new component.
            if(attributelist.TryGetValue("FRIENDLYNAME", out attr))
            {
                if(attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    this._FriendlyName = attr.Value;
                }
            }

            CreateChildComponent(childname, w, h);
            //do standard parsing
            var s = base.Initialize(attributelist);
            //register playlist command event
            if (ScriptHandler == null)
            {
                _Log.Debug("RegionCmp Item does not have a script handler!");
            }
            // These three run after base parsing; ProcessBandwidth and ProcessPreviewVariables do
            // nothing while the panel type is still Unknown.
            AddRegionComponent();
            ProcessBandwidth();
            ProcessPreviewVariables();
            return s;
        }

        /// <summary>
        /// Attaches the component to its parent screen when it has one, otherwise to the engine's
        /// default screen, and then marks it initialized; it does nothing without a component.
        /// </summary>
        private void AddRegionComponent()
        {
            if (RegionCmp != null)
            {
                var parentScreen = RegionCmp.Parent;
                if (parentScreen != null)
                {
                    RegionCmp.AddComponent(parentScreen);
                }
                else
                {
                    RegionCmp.AddComponent(this.RENRORIXGameEngine.DefaultScreen) ;
                }
                RegionCmp.Initialized = true;
            }
        }

        /// <summary>
        /// Applies only to playlist panels. A missing MaxHTTPBandwidth variable sets the limit to
        /// 0; a value such as "500" sets it to 500; a value that does not parse as an integer
        /// leaves the AssetManager limit unchanged.
        /// </summary>
        private void ProcessBandwidth()
        {
            if(_PanelItemType == RegionItemType.Playlist)
            {
                //check variable.
                string sValue = string.Empty;
                if (this.Variables.TryGet("MaxHTTPBandwidth", out sValue))
                {
                    int bandwidth = 0; //default it to 0 so it will use all available bandwidth
                    if (int.TryParse(sValue, out bandwidth))
                    {
                        _Log.DebugFormat("Bandwidth allowed: {0}", bandwidth);
                        AssetManager.MaxHttpBandwidth = bandwidth;
                    }
                }
                else
                {
                    AssetManager.MaxHttpBandwidth = 0; // set to all available bandwidth
                }
            }
        }

        /// <summary>
        /// Override this method if you need to create a RegionCmp that is not a standard PanelItem
        /// </summary>
        protected virtual void CreateChildComponent(string itemName, int startingwidth, int startingheight)
        {
            if (RegionCmp != null)
            {
                RegionCmp.Dispose();
            }
            RegionCmp = new RegionComponent(this.AttachedScreen, _ContentMgr, itemName, this.Scaler as global::RENRORIX.PanelScaler, startingwidth, startingheight);
            RegionCmp.FriendlyName = this._FriendlyName;
            this.Scaler = RegionCmp.Panel;
        }


        /// <summary>
        /// Subscribed only when PANELTYPE is PLAYLIST; it resizes the component to the new engine
        /// dimensions, casting them to int. If the type has since changed, it unsubscribes itself
        /// instead.
        /// </summary>
        private void OnEngineScreenSizeChanged(uint width, uint height)
        {
            if (_PanelItemType == RegionItemType.Playlist)
            {
                this.RegionCmp?.ResetOriginalSize((int)width, (int)height);
            }
            else
            {
                if(this.RENRORIXGameEngine != null)
                    this.RENRORIXGameEngine.ScreenDimensionsChanged -= OnEngineScreenSizeChanged;
            }
        }

        /// <summary>
        /// After the base processing, both colors are applied with watchers on, so later label set
        /// changes reach HandleLabelSetChanges.
        /// </summary>
        protected override void ProcessSortedAttributes()
        {
            base.ProcessSortedAttributes();
            ProcessBackgroundColor(true);
            ProcessBorderColor(true);
        }

        /// <summary>
        /// Returns Error when validation fails and NotHandled for unknown names; handled names give
        /// Done, except a BORDERTHICKNESS that fails to parse and a CLIPTOREGION with no component,
        /// which leave Error.
        /// </summary>
        public override global::RENRORIX.Contracts.ParseAttributeStatus ParseCustomAttribute(string name, global::RENRORIX.Contracts.IScriptAttribute attribute)
        {
            var status = global::RENRORIX.Contracts.ParseAttributeStatus.Error;
            if (!ValidAttributeValue(this.GetType().ToString(), name, attribute))
            {
                return status;
            }
            switch (name)
            {
                // Only stored here; ProcessBackgroundColor parses and applies it.
                case "BACKGROUNDCOLOR":
                    _BackgroundColorAttr = attribute;
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.Done;
                    break;
                // Unsubscribes first so repeated PANELTYPE attributes never leave two handlers;
                // only PLAYLIST subscribes again. The value is upper-cased, so "playlist" matches,
                // while an unknown value keeps the previous type and still returns Done.
                case "PANELTYPE":
                    if(this.RENRORIXGameEngine != null)
                        this.RENRORIXGameEngine.ScreenDimensionsChanged -= OnEngineScreenSizeChanged;
                    switch (attribute.Value.ToUpper())
                    {
                        case "PLAYLIST":
                            _PanelItemType = RegionItemType.Playlist;
                            if(this.RENRORIXGameEngine != null)
                                this.RENRORIXGameEngine.ScreenDimensionsChanged += OnEngineScreenSizeChanged;
                            break;
                        case "TEMPLATE":
                            _PanelItemType = RegionItemType.Template;
                            break;
                        case "REGION":
                            _PanelItemType = RegionItemType.Region;
                            break;
                    }
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.Done;
                    break;
                // Only stored here; ProcessBorderColor parses and applies it.
                case "BORDERCOLOR":
                    _BorderColorAttr = attribute;
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.Done;
                    break;
                case "BORDERTHICKNESS":
                    int intValue;
                    if (!int.TryParse(attribute.Value, out intValue))
                    {
                        // Parsing failure
                        break;
                    }
                    RegionCmp.BorderThickness = intValue;
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.Done;
                    break;
                // Returns Done even with no component or when ParseEffectData returns null; then
                // nothing is applied.
                case "EFFECTDATA":
                    if (RegionCmp != null)
                    {
                        var effectData = ParseEffectData(attribute.Value);
                        if (effectData != null)
                        {
                            string name1 = effectData.Name;
                            var attributes = effectData.Attributes;
                            RegionCmp.SetEffectData(name1, attributes);
                        }
                    }
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.Done;
                    break;
                // bool.TryParse ignores case, so "TRUE" and "false" parse, while a value such as
                // "yes" falls back to true.
                case "CLIPTOREGION":
                    if (RegionCmp == null) break;
                    var clipValue = true;
                    if (!bool.TryParse(attribute.Value, out clipValue))
                    {
                        //Default to true since that is what it was before
                        clipValue = true;
                    }
                    RegionCmp.ClipToRegion = clipValue;
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.Done;
                    break;
                // Invariant culture makes "2.5" parse as 2.5 under any locale; a failed parse
                // writes 0, so the radius becomes 0. The other three corners follow the same rule.
                case "CORNERRADIUSTOPLEFT":
                    if (RegionCmp != null)
                    {
                        var radiusTopLeft = 0.0f;
                        float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out radiusTopLeft);
                        RegionCmp.CornerRadiusTopLeft = radiusTopLeft;
                    }
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.Done;
                    break;
                case "CORNERRADIUSTOPRIGHT":
                    if (RegionCmp != null)
                    {
                        var radiusTopRight = 0.0f;
                        float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out radiusTopRight);
                        RegionCmp.CornerRadiusTopRight = radiusTopRight;
                    }
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.Done;
                    break;
                case "CORNERRADIUSBOTTOMLEFT":
                    if (RegionCmp != null)
                    {
                        var radiusBottomLeft = 0.0f;
                        float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out radiusBottomLeft);
                        RegionCmp.CornerRadiusBottomLeft = radiusBottomLeft;
                    }
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.Done;
                    break;
                case "CORNERRADIUSBOTTOMRIGHT":
                    if (RegionCmp != null)
                    {
                        var radiusBottomRight = 0.0f;
                        float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out radiusBottomRight);
                        RegionCmp.CornerRadiusBottomRight = radiusBottomRight;
                    }
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.Done;
                    break;
                default:
                    status = global::RENRORIX.Contracts.ParseAttributeStatus.NotHandled;
                    break;
            }
            return status;
        }

        /// <summary>
        /// Order matters: the screen size handler is removed and any preview released before the
        /// children go, the component is disposed after them, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (this.RENRORIXGameEngine != null)
                this.RENRORIXGameEngine.ScreenDimensionsChanged -= OnEngineScreenSizeChanged;
            ReleasePreviewItem();
            // Each pass takes the last child, so the loop ends only when every child has left the
            // list, whether DestroyContentItem removed it or Remove below did.
            while (this.ChildContentItems.Count > 0)
            {
                var child = this.ChildContentItems[this.ChildContentItems.Count - 1];
                if (_Notify != null)
                {
                    _Notify.DestroyContentItem(child.Name);
                }
                //Since the calls above will remove the child, we need to make sure it's out of the list
                if (this.ChildContentItems.Remove(child))
                {
                    child.Dispose();
                }
            }
            RegionCmp?.Dispose();
            RegionCmp = null;
            base.Dispose();
        }

        /// <summary>
        /// The base change is applied first; only on the first Alter does a region panel with a
        /// RegionScriptHandler reset its item defaults, and later calls only pass the base result
        /// through.
        /// </summary>
        public override global::RENRORIX.Contracts.ParseAttributeStatus Alter(ConcurrentDictionary<string, global::RENRORIX.Contracts.IScriptAttribute> attributelist)
        {
            var handled = base.Alter(attributelist);
            if (!this._HitAlterOnce)
            {
                this._HitAlterOnce = true; //once per life
                if (this._PanelItemType == RegionItemType.Region && ScriptHandler is RegionScriptHandler)
                {
                    if (_PanelItemType == RegionItemType.Region)
                    {
                        ((RegionScriptHandler)ScriptHandler).ResetItemDefaults();
                    }
                }
            }
            return handled;
        }

        /// <summary>
        /// A null child is ignored; adding any child while a preview is held cancels and releases
        /// that preview.
        /// </summary>
        public override void AddChildItem(IContentItem child)
        {
            if (child != null)
            {
                this.ChildContentItems.Add(child);
                ValidatePreviewOnChildAdd();
            }
        }

        /// <summary>
        /// The preview check runs only when the child was actually in the list.
        /// </summary>
        public override void RemoveChildItem(IContentItem child)
        {
            if (child != null &&
                this.ChildContentItems.Remove(child))
            {
                ValidatePreviewOnChildRemoval(child);
            }
        }

        /// <summary>
        /// Every effect is reported as not handled, so this item processes no custom transitions
        /// itself.
        /// </summary>
        public override global::RENRORIX.Contracts.ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, global::RENRORIX.Contracts.IScriptAttribute> attributelist)
        {
            return global::RENRORIX.Contracts.ParseAttributeStatus.NotHandled;
        }

        /// <summary>
        /// Builds a handler only while _ScriptHandler is null, chained to the parent item's
        /// handler. Playlist gets its own PlaylistScriptHandler with the script depot; Template
        /// wraps the parent handler cast to IPlaylistScriptHandler; Region and Unknown wrap it cast
        /// to ITemplateScriptHandler. A cast that fails passes null.
        /// </summary>
        public override IScriptHandler ScriptHandler
        {
            get
            {
                if (_ScriptHandler == null)
                {
                    var parentScriptHandler = ParentItem?.ScriptHandler;
                    // A region with no parent handler and no panel type gets a new playlist
                    // handler as its parent and becomes a Template, so it is wrapped in a
                    // TemplateScriptHandler below.
                    if (parentScriptHandler == null && _PanelItemType == RegionItemType.Unknown)
                    {
                        parentScriptHandler = new PlaylistScriptHandler(new PlaylistPlayerImpl(this), GetScriptDepot());
                        _PanelItemType = RegionItemType.Template;
                    }
                    switch(_PanelItemType)
                    {
                        case RegionItemType.Playlist:
                            this.ScriptHandler = new PlaylistScriptHandler(new PlaylistPlayerImpl(this), GetScriptDepot());
                            _OwnScriptHandler = true;
                            break;
                        case RegionItemType.Template:
                            var templatePlayer = new TemplatePlayerImpl(this);
                            this.ScriptHandler = new TemplateScriptHandler(parentScriptHandler as IPlaylistScriptHandler, templatePlayer);
                            _OwnScriptHandler = true;
                            break;
                        case RegionItemType.Unknown:
                        case RegionItemType.Region:
                            IRegionPlayer childPlayer = new RegionPlayerImpl(CreatePropertySet(), this);
                            this.ScriptHandler = new RegionScriptHandler(parentScriptHandler as ITemplateScriptHandler, childPlayer);
                            _OwnScriptHandler = true;
                            break;
                        default:
                            break;
                    }
                }
                return _ScriptHandler;
            }
            protected set
            {
                base.ScriptHandler = value;
            }
        }

        /// <summary>
        /// Asks the global service provider first and the local one only if that gave nothing;
        /// returns null when neither has the depot.
        /// </summary>
        protected IExpandedScriptHandlerDepot GetScriptDepot()
        {
            IExpandedScriptHandlerDepot depot = null;
            if (this.RENRORIXGameEngine.RENRORIXGlobalServiceProvider != null)
            {
                depot = this.RENRORIXGameEngine.RENRORIXGlobalServiceProvider.GetService(typeof (IExpandedScriptHandlerDepot)) as IExpandedScriptHandlerDepot;
            }
            if (depot == null && this.RENRORIXGameEngine.RENRORIXLocalServiceProvider != null)
            {
                depot = this.RENRORIXGameEngine.RENRORIXLocalServiceProvider.GetService(typeof(IExpandedScriptHandlerDepot)) as IExpandedScriptHandlerDepot;
            }
            return depot;
        }

        private RegionPlayerPropertySet CreatePropertySet()
        {
            return new RegionPlayerPropertySet(this);
        }

        /// <summary>
        /// Splits the argument text into key/value pairs, resolves each value through the item's
        /// markup parser, and returns the serialized result. Empty text or no text resolver gives
        /// the serialization of an empty container.
        /// </summary>
        public string ResolvedArguments(string contentArgumentText)
        {
            QueryContainer qc = string.IsNullOrEmpty(contentArgumentText) ? null : QueryContainer.FromString(contentArgumentText);
            var resolvedInstance = new QueryContainer();
            if (qc != null && ItemTextResolver != null)
            {
                foreach (var item in qc.Pairs)
                {
                    resolvedInstance.Pairs[item.Key] = ItemTextResolver.MarkupParser.Value(item.Value, ItemTextResolver, false);
                }
            }
            return resolvedInstance.DbSerializablePairs;
        }

        /// <summary>
        /// Priority is: the label set's BorderColor variable, where an unparseable value gives
        /// Transparent; then the BORDERCOLOR attribute; else Transparent. The component is updated
        /// only when it exists.
        /// </summary>
        protected void ProcessBorderColor(bool addwatcher)
        {
            Color borderColor = Color.Transparent;
            Color attrBorderColor = default(Color);
            bool alreadySet = false;
            if (_BaseLabelSet != null && !string.IsNullOrEmpty(_BaseLabelSet.LabelName))
            {
                string colorValue;
                IMCPSystemEvent sysevent;
                if (this.Variables.TryGet(_BaseLabelSet.GetNameWithLabelPrefix("BorderColor"), out colorValue, out sysevent))
                {
                    Color cv;
                    if (!MiscUtilityFunctions.TryParseColor(colorValue, out cv)) cv = Color.Transparent;
                    borderColor = cv;
                    alreadySet = true;
                }
                // The watcher is registered whenever a system event comes back, whether or not a
                // value was found; callers pass false on re-application so listeners are not added
                // again.
                if (addwatcher && sysevent != null)
                {
                    IMCPSystemEventCollection sysEvents = new RENRORIXSystemEventCollection();
                    sysEvents.Add(sysevent);
                    _BaseLabelSet.ListenForCollectionChanges("BorderColor", sysEvents);
                }
            }
            if (!alreadySet)
            {
                if (_BorderColorAttr != null && _BorderColorAttr.TryParse(ref attrBorderColor))
                {
                    borderColor = attrBorderColor;
                    alreadySet = true;
                }
            }
            if (RegionCmp != null) RegionCmp.BorderColor = borderColor;
        }

        /// <summary>
        /// Same rules as ProcessBorderColor, using the label set's BackColor variable and the
        /// BACKGROUNDCOLOR attribute, with Transparent as the default.
        /// </summary>
        protected void ProcessBackgroundColor(bool addwatcher)
        {
            Color backcolor = Color.Transparent;
            Color attrColor = default(Color);
            bool alreadySet = false;
            if (_BaseLabelSet != null && !string.IsNullOrEmpty(_BaseLabelSet.LabelName))
            {
                string colorValue;
                IMCPSystemEvent sysevent;
                if (this.Variables.TryGet(_BaseLabelSet.GetNameWithLabelPrefix("BackColor"), out colorValue, out sysevent))
                {
                    Color cv;
                    if (!MiscUtilityFunctions.TryParseColor(colorValue, out cv)) cv = Color.Transparent;
                    backcolor = cv;
                    alreadySet = true;
                }
                if (addwatcher && sysevent != null)
                {
                    IMCPSystemEventCollection sysEvents = new RENRORIXSystemEventCollection();
                    sysEvents.Add(sysevent);
                    _BaseLabelSet.ListenForCollectionChanges("BackColor", sysEvents);
                }
            }
            if (!alreadySet)
            {
                if (_BackgroundColorAttr != null && _BackgroundColorAttr.TryParse(ref attrColor))
                {
                    backcolor = attrColor;
                    alreadySet = true;
                }
            }
            if (RegionCmp != null) RegionCmp.BackgroundColor = backcolor;
        }

        /// <summary>
        /// Label is preferred over FriendlyName; with neither set, nothing happens. The label set
        /// is rebuilt only when the name changes, after disposing the old one, and gets the
        /// component's ECHelper when the component is a GameComponent.
        /// </summary>
        public override void InitializeLabelSet()
        {
            var name = !string.IsNullOrEmpty(Label) ? Label : FriendlyName;
            if (!string.IsNullOrEmpty(name))
            {
                if (_BaseLabelSet == null || _BaseLabelSet.LabelName != name)
                {
                    _BaseLabelSet?.Dispose();
                    _BaseLabelSet = new FormatTemplateRegionLabelSet(name, HandleLabelSetChanges, this.GetComponent() as GameComponent != null ? ((GameComponent)GetComponent()).ECHelper : null);
                }
            }
        }

        /// <summary>
        /// Strips the label prefix and re-applies the matching color without adding watchers; other
        /// names, or a name with nothing left after stripping, are ignored.
        /// </summary>
        public override void HandleLabelSetChanges(string fullName)
        {
            var indifferentName = _BaseLabelSet?.GetNameWithouLabelPrefix(fullName);
            if (!(string.IsNullOrEmpty(fullName) || string.IsNullOrEmpty(indifferentName)))
            {
                switch (indifferentName)
                {
                    case "BackColor":
                        ProcessBackgroundColor(false);
                        break;
                    case "BorderColor":
                        ProcessBorderColor(false);
                        break;
                }
            }
        }

        #region preview

        /// <summary>
        /// Runs for any panel type except Unknown. The first variable whose value parses as true
        /// wins, so if both the horizontal and the vertical variables are "true", horizontal is
        /// used. Values like "1" or "yes" do not parse and count as off.
        /// </summary>
        private void ProcessPreviewVariables()
        {
            if (_PanelItemType == RegionItemType.Playlist ||
                _PanelItemType == RegionItemType.Template ||
                _PanelItemType == RegionItemType.Region)
            {
                string value;
                bool convervsionResult;
                if (this.Variables.TryGet(VarPreviewHorizonal, out value) && bool.TryParse(value, out convervsionResult) && convervsionResult)
                {
                    _MovementDirection = HorizontalMovement;
                    _PreviewWrapContent = false;
                    _PreviewQualifiedContentOnly = true;
                    SetHorizontalContentMovement();
                }
                else if (this.Variables.TryGet(VarPreviewHorizonalWrap, out value) && bool.TryParse(value, out convervsionResult) && convervsionResult)
                {
                    _MovementDirection = HorizontalMovement;
                    _PreviewWrapContent = true;
                    _PreviewQualifiedContentOnly = true;
                    SetHorizontalContentMovement();
                }
                else if (this.Variables.TryGet(VarPreviewVertical, out value) && bool.TryParse(value, out convervsionResult) && convervsionResult)
                {
                    _MovementDirection = VerticalMovement;
                    _PreviewWrapContent = false;
                    _PreviewQualifiedContentOnly = true;
                    SetVerticalContentMovement();
                }
                else if (this.Variables.TryGet(VarPreviewVerticalWrap, out value) && bool.TryParse(value, out convervsionResult) && convervsionResult)
                {
                    _MovementDirection = VerticalMovement;
                    _PreviewWrapContent = true;
                    _PreviewQualifiedContentOnly = true;
                    SetVerticalContentMovement();
                }
                else if (this.Variables.TryGet(VarPreviewHorizonalAll, out value) && bool.TryParse(value, out convervsionResult) && convervsionResult)
                {
                    _MovementDirection = HorizontalMovement;
                    _PreviewWrapContent = false;
                    _PreviewQualifiedContentOnly = false;
                    SetHorizontalContentMovement();
                }
                else if (this.Variables.TryGet(VarPreviewHorizonalWrapAll, out value) && bool.TryParse(value, out convervsionResult) && convervsionResult)
                {
                    _MovementDirection = HorizontalMovement;
                    _PreviewWrapContent = true;
                    _PreviewQualifiedContentOnly = false;
                    SetHorizontalContentMovement();
                }
                else if (this.Variables.TryGet(VarPreviewVerticalAll, out value) && bool.TryParse(value, out convervsionResult) && convervsionResult)
                {
                    _MovementDirection = VerticalMovement;
                    _PreviewWrapContent = false;
                    _PreviewQualifiedContentOnly = false;
                    SetVerticalContentMovement();
                }
                else if (this.Variables.TryGet(VarPreviewVerticalWrapAll, out value) && bool.TryParse(value, out convervsionResult) && convervsionResult)
                {
                    _MovementDirection = VerticalMovement;
                    _PreviewWrapContent = true;
                    _PreviewQualifiedContentOnly = false;
                    SetVerticalContentMovement();
                }
            }
        }

        /// <summary>
        /// Hooks drag and drag-complete gestures on RegionCmp and starts a horizontal continuous
        /// movement helper; RegionCmp must already exist.
        /// </summary>
        protected void SetHorizontalContentMovement()
        {
            this.RegionCmp.OnDragCompleteGesture += OnDragCompleteGesture;
            this.RegionCmp.OnHorizontalDragGesture += OnHorizontalDragGesture;

            //setup for continuous scrolling.
            _PreviewContinuous = new PreviewContinuousMovement();
            _PreviewContinuous.SetHorizontal();
        }

        /// <summary>
        /// The vertical counterpart of SetHorizontalContentMovement, hooking the vertical drag
        /// gesture and a vertical helper.
        /// </summary>
        protected void SetVerticalContentMovement()
        {
            this.RegionCmp.OnDragCompleteGesture += OnDragCompleteGesture;
            this.RegionCmp.OnVerticalDragGesture += OnVerticalDragGesture;

            //setup for continuous scrolling
            _PreviewContinuous = new PreviewContinuousMovement();
            _PreviewContinuous.SetVertical();
        }

        /// <summary>
        /// Leaves the gesture unhandled unless the notify target reports an active content item.
        /// Otherwise it cancels any running slide so the drag has control, moves both components by
        /// the delta and passes the gesture to the continuous helper.
        /// </summary>
        private void OnHorizontalDragGesture(GestureSample gesture, ref bool handled)
        {
            if (!ActiveItemInRegion())
            {
                handled = false;
                return;
            }
            handled = true;
            if (_PreviewSliding)
            {
                //cancel preview transition
                HaltPreviewTransition();
            }
            AdjustPreviewHPositions(gesture.Delta);
            this._PreviewContinuous?.OnDrag(gesture);
        }

        /// <summary>
        /// False when there is no notify target.
        /// </summary>
        private bool ActiveItemInRegion()
        {
            bool foundActiveItem = false;
            if (this._Notify != null)
            {
                foundActiveItem = this._Notify.HasActiveContentItem();
            }
            return foundActiveItem;
        }

        /// <summary>
        /// The vertical counterpart of OnHorizontalDragGesture.
        /// </summary>
        private void OnVerticalDragGesture(GestureSample gesture, ref bool handled)
        {
            if (!ActiveItemInRegion())
            {
                handled = false;
                return;
            }
            handled = true;
            if (this._PreviewSliding)
            {
                HaltPreviewTransition();
            }
            AdjustPreviewVPositions(gesture.Delta);
            this._PreviewContinuous?.OnDrag(gesture);
        }

        /// <summary>
        /// Does nothing, not even marking the gesture handled, when no preview is shown. With a
        /// continuous helper, the release hands control to OnUpdateHandler each update; otherwise
        /// it slides the preview in when it is within the 75% range and slides the current item
        /// back when it is not.
        /// </summary>
        private void OnDragCompleteGesture(GestureSample gesture, ref bool handled)
        {
            var previewComponent = _PreviewContent?.GetComponent() as IScreenComponent;
            var currentComponent = _CurrentContent?.GetComponent() as IScreenComponent;
            if (previewComponent == null) return;
            handled = true;
            var regionCmp = this.GetComponent() as RegionComponent;
            if (regionCmp != null && this._PreviewContinuous != null)
            {
                this._PreviewContinuous.OnDragComplete();
                regionCmp.UpdateHandler += OnUpdateHandler;
            }
            else if (IsComponentAtLeastEnough(previewComponent))
                TransitionPreview(previewComponent, currentComponent);
            else
                TransitionPreview(currentComponent, previewComponent);
        }

        /// <summary>
        /// Each update moves both components by the helper's delta. Once the delta is zero, it
        /// clears the component's UpdateHandler (assigning null drops every subscriber) and settles
        /// the preview as OnDragCompleteGesture does.
        /// </summary>
        private void OnUpdateHandler()
        {
            IScreenComponent currentComponent = _CurrentContent?.GetComponent() as IScreenComponent;
            IScreenComponent previewComponent = _PreviewContent?.GetComponent() as IScreenComponent;
            var deltaVector = this._PreviewContinuous?.OnUpdate() ?? Vector2.Zero;

            if (deltaVector != Vector2.Zero)
            {
                if (_PreviewContinuous.HorizontalMovement)
                {
                    AdjustPreviewHPositions(deltaVector);
                }
                else
                {
                    AdjustPreviewVPositions(deltaVector);
                }
                return;
            }

            var regionCmp = this.GetComponent() as RegionComponent;
            if (regionCmp != null)
            {
                regionCmp.UpdateHandler = null;
            }

            if (previewComponent != null)
            {
                if (IsComponentAtLeastEnough(previewComponent))
                    TransitionPreview(previewComponent, currentComponent);
                else
                    TransitionPreview(currentComponent, previewComponent);
            }
        }

        /// <summary>
        /// Only Translate transitions count. Halting also removes this listener. Then a preview
        /// whose offset from its origin is within 75% of the region is promoted, otherwise
        /// released; a preview slid fully to its origin has offset 0 and is promoted.
        /// </summary>
        private void OnSlidePreviewComplete(global::Common.Engine.Transitions.BaseTransition completedTransition)
        {
            if (completedTransition == null) return;
            if (completedTransition is global::Common.Engine.Transitions.Translate)
            {
                //cancel preview transitions
                HaltPreviewTransition();

                var previewComponent = _PreviewContent?.GetComponent() as IScreenComponent;
                if (IsComponentAtLeastEnough(previewComponent))
                {
                    //at least half the item is displayed, set the preview to the current item
                    SetPreviewToCurrent();
                }
                else
                {
                    //bring the current to normal position, and release the preview
                    ReleasePreviewItem();
                }
            }
        }

        private void OnPreviewHandlerNext(PreviewResponseData data)
        {
            ProcessItemFromScriptEngine(data, NextContent);
        }

        private void OnPreviewHandlerPrevious(PreviewResponseData data)
        {
            ProcessItemFromScriptEngine(data, PreviousContent);
        }

        /// <summary>
        /// Stores the response. With a preview, it places it beside the current item on the
        /// requested side; with none, it snaps the current item back to its Origin. Without a
        /// current item nothing is positioned.
        /// </summary>
        private void ProcessItemFromScriptEngine(PreviewResponseData data, bool contentDirection)
        {
            _PreviewContent = data.PreviewItem;
            _PreviewReleaseId = data.PreviewReleaseId;
            _CurrentContent = data.CurrentItem;
            var currentComponent = _CurrentContent?.GetComponent() as IScreenComponent;
            var previewComponent = _PreviewContent?.GetComponent() as IScreenComponent;

            if (currentComponent != null)
            {
                if (previewComponent == null)
                {
                    //nothing was returned, reset the component to its original position
                    currentComponent.Position = currentComponent.Origin;
                }
                else
                {
                    var position = GetPreviewVector2(currentComponent, contentDirection);
                    previewComponent.Position = position;
                }
            }
        }

        /// <summary>
        /// With the current item at (0,0) and width 800, a horizontal previous item goes to
        /// (-800,0) and a next item to (800,0); vertical uses Y and the height the same way.
        /// </summary>
        private Vector2 GetPreviewVector2(IScreenComponent cmp, bool contentDirection)
        {
            if (cmp == null) return Vector2.Zero;
            if (contentDirection) //previous content.
            {
                if (_MovementDirection)
                {
                    return new Vector2(cmp.Position.X - cmp.Width, cmp.Position.Y);
                }
                else
                {
                    return new Vector2(cmp.Position.X, cmp.Position.Y - cmp.Height);
                }
            }
            else //Next content
            {
                if (_MovementDirection)
                {
                    return new Vector2(cmp.Position.X + cmp.Width, cmp.Position.Y);
                }
                else
                {
                    return new Vector2(cmp.Position.X, cmp.Position.Y + cmp.Height);
                }
            }
        }

        /// <summary>
        /// When no preview is held it sends a request and reads the field again, so a preview set
        /// by a response during NotifyCommand is used in this same drag step; otherwise it returns
        /// null and the step does nothing.
        /// </summary>
        private IScreenComponent GetPreviewComponent(Vector2 delta)
        {
            var previewComponent = _PreviewContent?.GetComponent() as IScreenComponent;
            if (previewComponent == null)
            {
                AskForItem(delta);
                previewComponent = _PreviewContent?.GetComponent() as IScreenComponent;
            }
            return previewComponent;
        }
        /// <summary>
        /// With width 800 and a drag of -100, a next preview moves from 800 to 700 and the current
        /// item from 0 to -100. A preview pushed fully out is released, and for a positive drag a
        /// previous item is requested at once. A current item pushed fully out makes the preview
        /// current.
        /// </summary>
        private void AdjustPreviewHPositions(Vector2 delta)
        {
            var previewComponent = GetPreviewComponent(delta);
            if (previewComponent == null) return;
            //move it
            var position1 = new Vector2(previewComponent.Position.X + delta.X, previewComponent.Position.Y);
            previewComponent.Position = position1;
            if (IsComponentOutside(previewComponent))
            {
                ReleasePreviewItem();
                if (delta.X > 0)
                    AdjustPreviewHPositions(delta);
            }
            else
            {
                var currentComponent = _CurrentContent?.GetComponent() as IScreenComponent;
                if (currentComponent != null)
                {
                    var currentPosition = new Vector2(currentComponent.Position.X + delta.X, currentComponent.Position.Y);
                    currentComponent.Position = currentPosition;
                    if (IsComponentOutside(currentComponent))
                    {
                        //bring the current to normal position, and release the preview
                        SetPreviewToCurrent();
                    }
                }
            }
        }

        /// <summary>
        /// The vertical counterpart of AdjustPreviewHPositions, using delta.Y and the region
        /// height.
        /// </summary>
        private void AdjustPreviewVPositions(Vector2 delta)
        {
            var previewComponent = GetPreviewComponent(delta);
            if (previewComponent == null) return;
            //move it
            var position1 = new Vector2(previewComponent.Position.X, previewComponent.Position.Y + delta.Y);
            previewComponent.Position = position1;
            if (IsComponentOutside(previewComponent))
            {
                ReleasePreviewItem();
                if (delta.Y > 0)
                    AdjustPreviewVPositions(delta);
            }
            else
            {
                var currentComponent = _CurrentContent?.GetComponent() as IScreenComponent;
                if (currentComponent != null)
                {
                    var currentPosition = new Vector2(currentComponent.Position.X, currentComponent.Position.Y + delta.Y);
                    currentComponent.Position = currentPosition;
                    if (IsComponentOutside(currentComponent))
                    {
                        //bring the current to normal position, and release the preview
                        SetPreviewToCurrent();
                    }
                }
            }
        }
        /// <summary>
        /// Cancels the transitions on both components, removes the completion listener, and clears
        /// _PreviewSliding.
        /// </summary>
        private void HaltPreviewTransition()
        {
            RemoveSlideTransitionDelegate(_PreviewContent);
            RemoveSlideTransitionDelegate(_CurrentContent);
        }

        /// <summary>
        /// Uses the offset from Origin against the region size; with Width 800 an X offset of 801
        /// or -801 is outside, 800 is not. Y is tested only when X is inside.
        /// </summary>
        private bool IsComponentOutside(IScreenComponent cmp)
        {
            var widthCompare = cmp.Position - cmp.Origin;
            var result = widthCompare.X > Width || widthCompare.X + Width < 0;
            if (!result)
            {
                //only check Y if the X failed, so it can short circuit the process
                result = widthCompare.Y > Height || widthCompare.Y + Height < 0;
            }
            return result;
        }

        /// <summary>
        /// True when the offset from Origin is within 75% of the region on both axes; with Width
        /// 800 the limit is 600, so an X offset of -500 passes and 650 fails. A null component
        /// gives false.
        /// </summary>
        private bool IsComponentAtLeastEnough(IScreenComponent cmp)
        {
            if (cmp == null) return false;
            var widthCompare = cmp.Position - cmp.Origin;
            var halfwidth = Width * .75f;
            var result = widthCompare.X + halfwidth < 0 || widthCompare.X > halfwidth;
            if (!result)
            {
                var halfHeight = Height * .75f;
                //only check Y if the X failed, so it can short circuit the process
                result = widthCompare.Y + halfHeight < 0 || widthCompare.Y > halfHeight;
            }
            return !result;
        }

        /// <summary>
        /// Slides onScreenCmp back to its origin in a time proportional to its offset, both axes
        /// divided by the width (100 when the width is 0): width 800 and offset 400 give 500.
        /// offScreenCmp moves by the same offset over the same time so the two stay adjacent.
        /// </summary>
        private void TransitionPreview(IScreenComponent onScreenCmp, IScreenComponent offScreenCmp)
        {
            if (onScreenCmp != null)
            {
                var origin = onScreenCmp.Origin;
                var widthCompare = onScreenCmp.Position - origin;
                int width = this.Width == 0 ? 100 : this.Width;
                var timeBaseOnX = (uint)(PreviewTransitionTime * Math.Abs(widthCompare.X) / width);
                var timeBaseOnY = (uint)(PreviewTransitionTime * Math.Abs(widthCompare.Y) / width);
                var useTime = timeBaseOnY > timeBaseOnX ? timeBaseOnY : timeBaseOnX;
                //slide to the current position/origin
                onScreenCmp.TransitionHelperInterface.SlideWindow(this.RENRORIXGameEngine.CurrentGameTime, origin, this.Width, this.Height, useTime, false, AnimationTypes.Linear);
                var transitionHelper = onScreenCmp.TransitionHelperInterface as TransitionHelper;
                // Only the on-screen component reports completion, so OnSlidePreviewComplete fires
                // once per slide.
                transitionHelper?.AddExternalTransitionCompletedListener(OnSlidePreviewComplete);

                //move the off screen item as well
                if (offScreenCmp != null)
                {
                    var newPosition = offScreenCmp.Position - widthCompare;
                    offScreenCmp.TransitionHelperInterface.SlideWindow(this.RENRORIXGameEngine.CurrentGameTime, newPosition, this.Width, this.Height, useTime, false, AnimationTypes.Linear);
                }
            }
            // Set even when there was nothing to slide.
            _PreviewSliding = true;
        }

        /// <summary>
        /// Cancels the item's running transitions and detaches the completion listener;
        /// _PreviewSliding is cleared even when the item or its component is null.
        /// </summary>
        private void RemoveSlideTransitionDelegate(IContentItem item)
        {
            var screenCmp = item?.GetComponent() as IScreenComponent;
            if (screenCmp != null)
            {
                var currentTransition = screenCmp.TransitionHelperInterface as TransitionHelper;
                currentTransition?.CancelTransitions();
                currentTransition?.RemoveExternalTransitionCompletedListener(OnSlidePreviewComplete);
            }
            _PreviewSliding = false;
        }

        /// <summary>
        /// Resets the continuous helper, then reads the delta on the paging axis: a negative value,
        /// such as a drag to the left, requests the next item, and zero or positive requests the
        /// previous one. The request names this region by FormatGuid.
        /// </summary>
        private void AskForItem(Vector2 delta)
        {
            _PreviewContinuous.Clear();
            var compareDelta = delta.X;
            if (!_MovementDirection)
                compareDelta = delta.Y;

            if (compareDelta < 0) //Next content
            {
                var previewCommand = new PreviewNextContentCommand()
                {
                    RegionList = new string[] {this.FormatGuid},
                    CanWrap = _PreviewWrapContent,
                    QualifiedContentOnly = _PreviewQualifiedContentOnly,
                    PreviewHandler = OnPreviewHandlerNext
                };
                _Notify?.NotifyCommand(previewCommand);
            }
            else //Previous content
            {
                var previewCommand = new PreviewPreviousContentCommand()
                {
                    RegionList = new string[] {this.FormatGuid},
                    CanWrap = _PreviewWrapContent,
                    QualifiedContentOnly = _PreviewQualifiedContentOnly,
                    PreviewHandler = OnPreviewHandlerPrevious
                };
                _Notify?.NotifyCommand(previewCommand);
            }
        }

        /// <summary>
        /// Only acts while a preview is held. The command takes the id and item before the fields
        /// are cleared, and they are cleared before sending, so code run inside NotifyCommand sees
        /// no preview.
        /// </summary>
        private void ReleasePreviewItem()
        {
            if (_PreviewContent != null)
            {
                var previewCommand = new PreviewReleaseContentCommand()
                {
                    RegionList = new string[] {this.FormatGuid},
                    ReleaseId = _PreviewReleaseId,
                    Item = this._PreviewContent
                };
                _PreviewReleaseId = -1;
                _PreviewContent = null;
                _CurrentContent = null;
                _Notify?.NotifyCommand(previewCommand);
            }
        }

        /// <summary>
        /// Asks the script engine to continue from the preview item and clears the local preview
        /// state before sending; it sends even when no preview is held, with the id then -1.
        /// </summary>
        private void SetPreviewToCurrent()
        {
            var previewCommand = new PreviewChangeStatementToPreviewPath()
            {
                RegionList = new string[] {this.FormatGuid},
                ReleaseId = _PreviewReleaseId
            };
            _PreviewReleaseId = -1;
            _PreviewContent = null;
            _CurrentContent = null;
            _Notify?.NotifyCommand(previewCommand);
        }

        /// <summary>
        /// Any child added while a preview is held cancels its slide and releases it.
        /// </summary>
        private void ValidatePreviewOnChildAdd()
        {
            if (_PreviewContent == null) return;
            //only release if used
            this.HaltPreviewTransition();
            this.ReleasePreviewItem();
        }

        /// <summary>
        /// Only removing the preview or the current item cancels and releases the preview; other
        /// removals leave it in place.
        /// </summary>
        private void ValidatePreviewOnChildRemoval(IContentItem removedItem)
        {
            if (removedItem == null || _PreviewContent == null) return;
            if (_PreviewContent == removedItem || (_CurrentContent != null && _CurrentContent == removedItem))
            {
                this.HaltPreviewTransition();
                this.ReleasePreviewItem();
            }
        }
        #endregion
    }
}
