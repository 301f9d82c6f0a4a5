/*
 * Defines the base for script-driven content items, each backed by one game component that a
 * subclass supplies through GetComponent. The constructor links an item to its screen and optional
 * parent: it takes the parent's Scaler and game engine, and falls back to the screen's. Done,
 * DoneTransition and IsStarteddUp all read that component. The data helper, player context, text
 * resolver and script handler are created on first use. Renaming and re-parenting notify the
 * notifier and the parent, and Dispose undoes both in an order that keeps those notifications
 * firing.
 */
using ZalvaTro;
using ZalvaTro.Download;
using RENRORIX.Behaviors.Players;
using RENRORIX.Contracts;
using RENRORIX.Contracts.BaseClasses;
using RENRORIX.RENRORIXDownload;
using log4net;
using System;
using System.Collections.Concurrent;

namespace RENRORIX.ContentItem
{
    /// <summary>
    /// Subclasses supply the component, attribute parsing and label handling; ResetSortedAttributes
    /// and ProcessSortedAttributes are the hooks around attribute processing.
    /// </summary>
    public abstract class ContentItem : IContentItem, IDisposable
    {
        #region IContentItem

        /// <summary>
        /// Stays null when neither the parent nor the screen has an RENRORIXGameEngine, and then
        /// _Log and _ProofOfPlayLog stay null as well.
        /// </summary>
        private readonly RENRORIXGameEngine _RENRORIXGameEngine;

        protected IContentItemNotify _Notify = null;
        protected bool _LogContentPlay = false;

        protected IContentItem _ParentItem = null;
        private IVariableContainer _Vars = null;

        private global::RENRORIX.RENRORIXDownload.IExpandingDataHelper _DataHelper = null;

        private ITextResolver _LocalTextResolver = null;
        protected global::ContentManager.DataModel.IPlayerContext _PlayerContext = null;

        /// <summary>
        /// UNKNOWN_ContentItem is -1 and the real categories count up from 0, so
        /// ContentItem_CATEGORY_TOTAL equals the number of real categories, which is 4.
        /// </summary>
        public enum ContentItemCategories { UNKNOWN_ContentItem = -1, SCREEN_ContentItem, IOEVENT_ContentItem, UI_ContentItem, PANEL_ContentItem, ContentItem_CATEGORY_TOTAL }
        public ContentItemCategories ContentItemCategory = ContentItemCategories.UNKNOWN_ContentItem;

        protected string _Name = string.Empty;
        protected string _FriendlyName = string.Empty;
        protected string _FormatGuid = string.Empty;

        protected log4net.ILog _Log = null;
        protected LogWriter_ProofOfPlay _ProofOfPlayLog = null;

        protected ZalvaTro.Contracts.Players.IScriptHandler _ScriptHandler = null;
        /// <summary>
        /// Dispose disposes _ScriptHandler only while this is true; the lazy getter sets it, and
        /// the protected setter leaves it unchanged.
        /// </summary>
        protected bool _OwnScriptHandler = true;

        public ContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
        {
            this._Notify = notify;
            this._ContentMgr = mgr;
            AttachedScreen = gameScreen;

            // A child takes its Scaler from the parent and prefers the parent's engine; the
            // screen's engine is the fallback when the parent's is not an RENRORIXGameEngine.
            if (parent != null)
            {
                // Uses the property, not the field, so the parent's AddChildItem is called for
                // this item.
                this.ParentItem = parent;
                this.Scaler = parent.Scaler;
                if (parent.RENRORIXGameEngineInterface is RENRORIXGameEngine)
                {
                    _RENRORIXGameEngine = parent.RENRORIXGameEngineInterface as RENRORIXGameEngine;
                }
                else if (gameScreen != null)
                {
                    _RENRORIXGameEngine = gameScreen.Engine as RENRORIXGameEngine;
                }
            }
            else if (gameScreen != null)
            {
                this.Scaler = gameScreen.Scaler;
                _RENRORIXGameEngine = gameScreen.Engine as RENRORIXGameEngine;
            }

            if (_RENRORIXGameEngine != null)
            {
                // The loggers are taken only when an engine was found; with no engine both stay
                // null.
                this._Log = this.RENRORIXGameEngine.DebugLogger;
                _ProofOfPlayLog = _RENRORIXGameEngine.ProofOfPlayLogger as LogWriter_ProofOfPlay;
            }
        }

        protected IMCPContentMgr _ContentMgr
        {
            get;
            set;
        }

        public RENRORIXGameEngine RENRORIXGameEngine { get { return _RENRORIXGameEngine; } }

        public IMCPGameEngine RENRORIXGameEngineInterface 
        {
            get
            {
                return _RENRORIXGameEngine;
            }
        }

        public IGameScreen AttachedScreen
        {
            get;
            set;
        }

        public virtual IGameScreen ChildScreen
        {
            get
            {
                return AttachedScreen;
            }
        }
        
        /// <summary>
        /// Returns false when there is no component yet, for example before a subclass has built
        /// it.
        /// </summary>
        public virtual bool IsStarteddUp()
        {
            bool isStarted = false;

            IMCPGameComponent component = GetComponent();

            if (component != null)
            {
                isStarted = component.IsStarted;
            }
            return isStarted;
        }

        public IMCPGameComponent Scaler
        {
            get;
            protected set;
        }

        public string Name
        {
            get { return this._Name; }
            set 
            {
                // The comparison is made with the raw value before it is upper-cased, so setting
                // "logo" while the stored name is "LOGO" removes the entry and adds it again.
                if (this._Name != value)
                {
                    // An empty or null old name was never registered, so no removal is reported
                    // for it.
                    if (!string.IsNullOrEmpty(this._Name) && _Notify != null)
                    {   // if we have an old name, remove it from the dictionaries
                        this._Notify.ContentItemNameRemoved(this);
                    }

                    this._Name = value;

                    if (!string.IsNullOrEmpty(this._Name))
                    {   // Add the ContentItem in RENRORIXGameEngine string to ContentItem lookup dictionary
                        // Names are stored in upper case, so "logo" becomes "LOGO" before
                        // ContentItemNameAdded sees the item; a null or empty value is stored as
                        // it is and is not reported.
                        this._Name = value.ToUpper();

                        if (_Notify != null)
                        {
                            this._Notify.ContentItemNameAdded(this);
                        }
                    }
                }
            }
        }

        public bool LogContentPlay
        {
            get { return this._LogContentPlay; }
            protected set { this._LogContentPlay = value; }
        }

       public string FriendlyName
       {
            get { return _FriendlyName; }
       }

        public string Label { get; set; }

        public string FormatGuid
        {
            get { return _FormatGuid; }
        }

        public IContentItem ParentItem
        {
            get { return _ParentItem; }
            set
            {
                // Moving an item detaches it from its old parent before it is attached to the new
                // one, so it is never listed under both; assigning the same parent again does
                // nothing.
                if (this._ParentItem != value)
                {
                    if (_ParentItem != null)
                    {
                        _ParentItem.RemoveChildItem(this);
                    }

                    this._ParentItem = value;

                    if (_ParentItem != null)
                    {
                        this._ParentItem.AddChildItem(this);
                    }
                }
            }
        }

        public IVariableContainer Variables
        {
            get
            {
                return _Vars;
            }

            set
            {
                this._Vars = value;

                // Keeps an existing data helper in step with the new variables, and the DataHelper
                // getter copies _Vars when it creates the helper, so both orders of setting give
                // the same result.
                if (_DataHelper != null)
                {
                    _DataHelper.Variables = value;
                }
            }
        }

        /// <summary>
        /// Created on first use; needs RENRORIXGameEngine and _ContentMgr to be non-null by then.
        /// </summary>
        public IExpandingDataHelper DataHelper
        {
            get
            {
                if (_DataHelper == null)
                {
                    // The first access dereferences RENRORIXGameEngine and _ContentMgr, and it
                    // also creates PlayerContext if it does not exist yet.
                    _DataHelper = new ExpandingDataHelper(
                                RENRORIXGameEngine.RENRORIXLocalServiceProvider,
                                PlayerContext,
                                _ContentMgr.RootDirectory)
                    { Variables = _Vars };
                }

                return _DataHelper;
            }
        }

        public ITextResolver ItemTextResolver
        {
            get
            {
                if (_LocalTextResolver == null)
                {
                    _LocalTextResolver = new RENRORIXTextResolver(new LiveDataContainer(PlayerContext) { CurrentIndex = -1 });
                }

                return _LocalTextResolver;
            }
        }

        public global::ContentManager.DataModel.IPlayerContext PlayerContext
        {
            get
            {
                if (_PlayerContext == null)
                {
                    // Built from the Variables held at first access; assigning Variables later
                    // does not replace this context.
                    _PlayerContext = new BasicContextRENRORIX(Variables);
                }

                return _PlayerContext;
            }
        }

        /// <summary>
        /// False while there is no component; subclasses may override this to track completion on
        /// their own.
        /// </summary>
        public virtual bool Done
        {
            get
            {
                bool isDone = false;

                IMCPGameComponent component = GetComponent();

                if (component != null)
                {
                    isDone = component.Done;
                }

                return isDone;
            }
        }

        public virtual bool DoneTransition
        {
            get
            {
                bool transDone = false;

                IMCPGameComponent component = GetComponent();

                if (component != null)
                {
                    transDone = component.DoneTransition;
                }

                return transDone;
            }
        }

        public abstract ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist);
        public abstract ParseAttributeStatus ParseAttribute(string attribname, IScriptAttribute attribvalue);
        public abstract ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute);
        public abstract ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist);
        public abstract ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist);

        protected virtual void ResetSortedAttributes()
        {
            // This is a direct cast, so a component that is not a GameComponent throws; a null
            // component passes through and is skipped. A component created after this call is not
            // hooked here.
            GameComponent component = (GameComponent)GetComponent();

            if (component != null)
            {
                component.StatusUpdate = StatusUpdateFunction;
            }
        }

        protected virtual void ProcessSortedAttributes()
        {
        }

        public virtual void Dispose()
        {
            // A handler is disposed only when this item created it, so one handed in through the
            // setter is left alone while _OwnScriptHandler is false.
            if (_ScriptHandler != null && _OwnScriptHandler)
            {
                _ScriptHandler.Dispose();
            }
            _ScriptHandler = null;

            // Closes the proof-of-play entry while Name still holds the item's name, before it is
            // cleared below.
            if (this._LogContentPlay && _ProofOfPlayLog != null)
            {
                _ProofOfPlayLog.WriteItemEndLog(Name);
            }

            // The order matters: ParentItem = null removes this item from its parent, and Name =
            // null sends ContentItemNameRemoved, both before _Notify is cleared.
            ParentItem = null;
            Name = null;
            Variables = null;
            AttachedScreen = null;
            _Notify = null;
            _ParentItem = null;
        }

        public virtual void AddChildItem(IContentItem child)
        {
        }

        public virtual void RemoveChildItem(IContentItem child)
        {
        }

        public virtual IMCPGameComponent GetParentComponent()
        {
            // Returns null when there is no parent, or when the parent has not built its component
            // yet.
            return this.ParentItem == null ? null : this.ParentItem.GetComponent();
        }

        public virtual bool IsPanelItem()
        {
            return false;
        }

        public abstract IMCPGameComponent GetComponent();

        public abstract void InitializeLabelSet();
        public abstract void HandleLabelSetChanges(string fullName);

        public virtual void StatusUpdateFunction(GameComponent gc)
        {
        }

        public virtual ZalvaTro.Contracts.Players.IScriptHandler ScriptHandler
        {
            get
            {
                if (_ScriptHandler == null)
                {
                    // Reading the parent's ScriptHandler may create that handler as well, so
                    // handlers are built from the top of the chain down. A parent handler that is
                    // not an IRegionScriptHandler is passed on as null.
                    ZalvaTro.Contracts.Players.IScriptHandler parentScriptHandler = this.ParentItem != null ? this.ParentItem.ScriptHandler : null;

                    ZalvaTro.Contracts.Players.IContentPlayer player = new ContentPlayerImpl(this);
                    player.FriendlyName = this.FriendlyName;

                    _ScriptHandler = new Signage.Contents.ContentScriptHandler(
                        parentScriptHandler as ZalvaTro.Contracts.Players.IRegionScriptHandler, player);
                    _OwnScriptHandler = true;
                }

                return _ScriptHandler;
            }
            protected set
            {
                _ScriptHandler = value;
            }
        }

        /// <summary>
        /// Only the value is checked: it returns false for a null or empty value, and the attribute
        /// itself must not be null.
        /// </summary>
        public bool ValidAttributeValue(string itemName, string name, IScriptAttribute attribute)
        {
            bool valid = true;

            if (string.IsNullOrEmpty(attribute.Value))
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// The base accepts every argument and does nothing; subclasses override this to act on it.
        /// </summary>
        public virtual bool SetArgument(string name, string value)
        {
            return true ;
        }

        public virtual bool HighlightRows(string[] args)
        {
            return true;
        }
        #endregion
    }
}
