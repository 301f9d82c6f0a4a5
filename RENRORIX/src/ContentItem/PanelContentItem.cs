/*
 * Builds a panel content item that owns a PanelScaler, which acts both as its game component and
 * as the scaler its children are laid out in. The constructors build a zero-sized panel straight
 * away. Initialize rebuilds it with the WIDTH, HEIGHT and NAME attributes, disposing the earlier
 * one, before calling base.Initialize. The ScriptHandler getter creates a handler on first read,
 * chosen by the PANELTYPE attribute, and caches it. Dispose notifies about and disposes children
 * from last to first, then the panel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using RENRORIX.Behaviors.Players;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Signage.Regions;
using Signage.Templates;
using RENRORIX.RenrorixDownload.ZalvaTroScripting.Handlers;
using RENRORIX.RENRORIXDownload.ZalvaTroScripting;
using QueryContainer = ContentManager.DataModel.QueryContainer;

namespace RENRORIX.ContentItem
{
    public class PanelContentItem : ScreenContentItem, IPanelCollectionItem
    {
        /// <summary>
        /// Chooses which script handler the ScriptHandler getter creates.
        /// </summary>
        protected enum PanelItemType
        {
            Playlist = 1,
            Template = 2,
            Region = 3,
            Item = 4,
            Category = 5,
            Collection = 6,
        }

        /// <summary>
        /// Makes the region default reset in Alter run on the first Alter call only.
        /// </summary>
        bool _HitAlterOnce;

        public List<IContentItem> ChildContentItems;
        public PanelScaler Panel;

        /// <summary>
        /// Collection by default, so a panel without PANELTYPE takes its parent's script handler.
        /// </summary>
        protected PanelItemType _PanelItemType = PanelItemType.Collection;
        /// <summary>
        /// Kept so Initialize can rebuild the panel under the same parent scaler.
        /// </summary>
        public PanelScaler OriginalParentPanel;

        public PanelContentItem(IGameScreen gameScreen, IContentItemNotify notify, string name, IMCPContentMgr mgr, PanelScaler parentScaler)
            : base(gameScreen, null, notify, mgr)
        {
            OriginalParentPanel = parentScaler;
            ConstructPanel(name, mgr, OriginalParentPanel, 0, 0);
        }

        public PanelContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            // The base Scaler is read as the parent before ConstructPanel replaces Scaler with the
            // new panel.
            OriginalParentPanel = Scaler as PanelScaler;
            ConstructPanel(string.Empty, mgr, OriginalParentPanel, 0, 0);
        }

        /// <summary>
        /// May run more than once: an existing Panel is disposed first, and each call replaces
        /// ChildContentItems with an empty list.
        /// </summary>
        private void ConstructPanel(string name, IMCPContentMgr mgr, PanelScaler parentScaler, int startWidth, int startHeight)
        {
            ContentItemCategory = ContentItemCategories.PANEL_ContentItem;
            ChildContentItems = new List<IContentItem>();

            Name = name;

            if (Panel != null)
            {
                Panel.Dispose();
            }

            Panel = new PanelScaler(AttachedScreen, mgr, parentScaler, name, startWidth, startHeight);
            if (Panel != null)
            {
                // Falls back to the engine's default screen when the attached screen is not an
                // GameScreen.
                Panel.AddComponent(AttachedScreen as GameScreen ?? RENRORIXGameEngine.DefaultScreen);
                // Pointing Scaler at the new panel makes it the scaler children are laid out in.
                Scaler = Panel;
            }
        }

        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Size defaults to 0; a non-numeric WIDTH or HEIGHT leaves it at 0, since a failed
            // int.TryParse sets its out value to 0.
            var startWidth = 0;
            var startHeight = 0;
            var reservedname = Name;

            IScriptAttribute attribute;
            if (attributelist.TryGetValue("WIDTH", out attribute))
            {
                if (attribute != null && attribute.Value.Length > 0)
                {
                    int.TryParse(attribute.Value, out startWidth);
                }
            }

            attribute = null;
            if (attributelist.TryGetValue("HEIGHT", out attribute))
            {
                if (attribute != null && attribute.Value.Length > 0)
                {
                    int.TryParse(attribute.Value, out startHeight);
                }
            }

            // A name given to the constructor wins; NAME is read only when the name is empty, and
            // is upper-cased.
            if (string.IsNullOrEmpty(reservedname))
            {
                attribute = null;
                if (attributelist.TryGetValue("NAME", out attribute) && attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    reservedname = attribute.Value.ToUpper();
                }
            }

            // The panel is rebuilt before base.Initialize, so anything base does with Panel or
            // Scaler sees the sized panel.
            ConstructPanel(reservedname, _ContentMgr, OriginalParentPanel, startWidth, startHeight);
            ParseAttributeStatus retVal = base.Initialize(attributelist);

            // Reading ScriptHandler runs the lazy getter, which creates and caches a handler from
            // the current _PanelItemType.
            if (ScriptHandler == null)
            {
                _Log.Debug("Panel Item does not have a script handler!");
            }

            return retVal;
        }

        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            ParseAttributeStatus status = ParseAttributeStatus.General_Failure;

            if (!ValidAttributeValue(this.GetType().ToString(), name, attribute))
                return status;

            switch (name)
            {
                case "BACKGROUNDCOLOR":
                    {
                        Color outColor = default(Color);
                        if (Panel != null && attribute.TryParse(ref outColor))
                        {
                            Panel.BackgroundColor = outColor;
                        }
                        // The colour attributes report complete even when the value does not parse
                        // or Panel is null; the colour then stays as it was.
                        status = ParseAttributeStatus.ParseAttributeComplete;
                    }
                    break;
                case "PANELTYPE":
                    {
                        // An unknown value falls back to Collection and still reports complete.
                        // The type must be set before ScriptHandler is first read, because the
                        // getter caches its result.
                        switch (attribute.Value.ToUpper())
                        {
                            case "PLAYLIST":
                                _PanelItemType = PanelItemType.Playlist;
                                break;
                            case "TEMPLATE":
                                _PanelItemType = PanelItemType.Template;
                                break;
                            case "REGION":
                                _PanelItemType = PanelItemType.Region;
                                break;
                            case "ITEM":
                                _PanelItemType = PanelItemType.Item;
                                break;
                            case "CATEGORY":
                                _PanelItemType = PanelItemType.Category;
                                break;
                            default:
                                _PanelItemType = PanelItemType.Collection;
                                break;
                        }

                        status = ParseAttributeStatus.ParseAttributeComplete;
                    }
                    break;
                case "BORDERCOLOR":
                    {
                        Color outColor = default(Color);
                        if (Panel != null && attribute.TryParse(ref outColor))
                        {
                            Panel.BorderColor = outColor;
                        }
                        status = ParseAttributeStatus.ParseAttributeComplete;
                    }
                    break;
                case "BORDERTHICKNESS":
                    {
                        int outVal;
                        if (int.TryParse(attribute.Value, out outVal))
                        {
                            // BORDERTHICKNESS and PANELDONE use Panel without a null check.
                            Panel.BorderThickness = outVal;
                            status = ParseAttributeStatus.ParseAttributeComplete;
                        }
                    }
                    break;
                case "PANELDONE":
                    {
                        bool outval;
                        if (bool.TryParse(attribute.Value, out outval))
                        {
                            Panel.ForceSetDone(outval);
                            status = ParseAttributeStatus.ParseAttributeComplete;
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

        public override void Dispose()
        {
            // Children are taken from the end. If a child has left the list by the time of Remove,
            // it is not disposed here and the loop moves on to the new last item.
            while (ChildContentItems.Count > 0)
            {
                var iContentItem = ChildContentItems[ChildContentItems.Count - 1];
                if (_Notify != null)
                {
                    _Notify.DestroyContentItem(iContentItem.Name);
                }

                if (ChildContentItems.Remove(iContentItem))
                {
                    iContentItem.Dispose();
                }
            }

            if (Panel != null)
            {
                Panel.Dispose();
            }
            Panel = null;

            base.Dispose();
        }

        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus retval = base.Alter(attributelist);

            // The flag is set before the check, so later Alter calls never reset defaults, even
            // when the first call did not qualify.
            if (!_HitAlterOnce)
            {
                _HitAlterOnce = true;
                // Only play default if this is a REGION item, and the type of ScriptHandler is a RegionScriptHandler.
                if (_PanelItemType == PanelItemType.Region && ScriptHandler is RegionScriptHandler && _PanelItemType == PanelItemType.Region)
                {
                    ((RegionScriptHandler) ScriptHandler).ResetItemDefaults();
                }
            }

            return (retval);
        }

        /// <summary>
        /// Null is ignored; the same child can be added more than once.
        /// </summary>
        public override void AddChildItem(IContentItem child)
        {
            if (child != null)
            {
                ChildContentItems.Add(child);
            }
        }

        public override void RemoveChildItem(IContentItem child)
        {
            if (child != null)
            {
                ChildContentItems.Remove(child);
            }
        }

        public override ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Panels handle no custom transition effects.
            return (ParseAttributeStatus.Unhandled_Attribute);
        }

        public override IMCPGameComponent GetComponent()
        {
            return Panel;
        }

        public override IMCPGameComponent GetParentComponent()
        {
            // The panel is also the parent component that children attach to.
            return Panel;
        }

        public override bool IsPanelItem()
        {
            return true;
        }

        public override IScriptHandler ScriptHandler
        {
            get
            {
                // A handler is built only while none is stored; if the chosen one is null, such as
                // a Collection panel without a parent, it is tried again on the next read.
                if (_ScriptHandler == null)
                {
                    IScriptHandler parentScriptHandler = ParentItem != null ? ParentItem.ScriptHandler : null;

                    switch (_PanelItemType)
                    {
                        case PanelItemType.Playlist:
                        {
                            // A playlist panel owns a new handler that uses the script depot found
                            // by GetScriptDepot.
                            ScriptHandler = new PlaylistScriptHandler(new PlaylistPlayerImpl(this), GetScriptDepot());
                            _OwnScriptHandler = true;
                        }
                        break;
                        case PanelItemType.Template:
                        {
                            var playerImpl = new TemplatePlayerImpl(this);
                            // The parent handler is cast to IPlaylistScriptHandler and passed as
                            // null when it is not one; the Region case does the same with
                            // ITemplateScriptHandler.
                            ScriptHandler = new TemplateScriptHandler(parentScriptHandler as IPlaylistScriptHandler, playerImpl);
                            _OwnScriptHandler = true;
                        }
                        break;
                        case PanelItemType.Region:
                        {
                            // Indicates that this panel item contains, directly, another region
                            IRegionPlayer regPlayer = new RegionPlayerImpl(CreatePropertySet(), this);
                            ScriptHandler = new RegionScriptHandler(parentScriptHandler as ITemplateScriptHandler, regPlayer);
                            _OwnScriptHandler = true;
                        }
                        break;
                        case PanelItemType.Item:
                        {
                            // Item panels take the base handler and leave _OwnScriptHandler
                            // unchanged.
                            ScriptHandler = base.ScriptHandler;
                        }
                        break;

                        case PanelItemType.Category:
                        case PanelItemType.Collection:
                        {
                            ScriptHandler = parentScriptHandler;
                            _OwnScriptHandler = false;
                        }
                        break;
                    }

                }

                return _ScriptHandler;
            }
            protected   set { base.ScriptHandler = value; }
        }

        /// <summary>
        /// The global service provider is asked first and the local one only when no depot was
        /// found; the result is null when neither has one.
        /// </summary>
        IExpandedScriptHandlerDepot GetScriptDepot()
        {
            IExpandedScriptHandlerDepot depot = null;

            if (RENRORIXGameEngine.RENRORIXGlobalServiceProvider != null)
                depot = RENRORIXGameEngine.RENRORIXGlobalServiceProvider.GetService(typeof(IExpandedScriptHandlerDepot)) as IExpandedScriptHandlerDepot;

            if (depot == null && RENRORIXGameEngine.RENRORIXLocalServiceProvider != null)
                depot = RENRORIXGameEngine.RENRORIXLocalServiceProvider.GetService(typeof(IExpandedScriptHandlerDepot)) as IExpandedScriptHandlerDepot;

            return depot;
        }

        RegionPlayerPropertySet CreatePropertySet()
        {
            return new RegionPlayerPropertySet(this);
        }

        /// <summary>
        /// The argument text is parsed as a query container, each value is resolved through the
        /// item's markup parser, and the result is serialized. Empty text or a missing
        /// ItemTextResolver gives the serialization of an empty container.
        /// </summary>
        public string ResolvedArguments(string contentArgumentText)
        {
            QueryContainer queryUntokenProps = string.IsNullOrEmpty(contentArgumentText) ? null : QueryContainer.FromString(contentArgumentText);
            var resolvedArgs = new QueryContainer();

            if (queryUntokenProps != null && ItemTextResolver != null)
            {
                foreach (var untokenProp in queryUntokenProps.Pairs)
                {
                    var value = ItemTextResolver.MarkupParser.Value(untokenProp.Value, ItemTextResolver, false);
                    resolvedArgs.Pairs[untokenProp.Key] = value;
                }
            }

            return resolvedArgs.DbSerializablePairs;
        }
    }
}
