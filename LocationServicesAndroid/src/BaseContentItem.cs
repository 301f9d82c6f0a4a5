using System;
using System.Linq;
using System.Collections.Concurrent;

using log4net;

using ZalvaTro.Download;
using ZalvaTro.Contracts.Players;

using ContentManager.DataModel;

using RENRORIX;
using RENRORIX.Engine;
using RENRORIX.RENRORIXDownload;
using RENRORIX.Contracts;

namespace LocationServices
{
    public abstract class BaseContentItem : 
        IContentItem,
        IDisposable
    {
        public enum ContentItemCategories
        {
            UNKNOWN_ContentItem = -1,
            SCREEN_ContentItem,
            IOEVENT_ContentItem,
            UI_ContentItem,
            PANEL_ContentItem,
            ContentItem_CATEGORY_TOTAL
        };

        #region properties
        private readonly RENRORIXGameEngine                      _RENRORIXGameEngine;
        public RENRORIXGameEngine                                RENRORIXGameEngine
        {
            get
            {
                return this._RENRORIXGameEngine;
            }
        }

        public IMCPGameEngine                               RENRORIXGameEngineInterface
        {
            get
            {
                return _RENRORIXGameEngine;
            }
        }
        protected IContentItemNotify                        _Notify                         = null;
        public IGameScreen                               AttachedScreen                  { get; set; }
        public virtual IGameScreen                       ChildScreen
        {
            get { return this.AttachedScreen; }
        }
        public virtual bool                                 IsStarteddUp()
        {
            bool isstartedup = false;

            IMCPGameComponent comp = this.GetComponent();

            if (null != comp)
                isstartedup = comp.IsStarted;
            return isstartedup;
        }
        public string                                       Label { get; set; }
        public string                                       Name
        {
            get
            {
                return this._Name;
            }

            set
            {
                if (this._Name != value)
                {
                    // if the named object has name, inform the parent an item it knows of is no longer known by 
                    // the same name...
                    if (!String.IsNullOrEmpty(this._Name) && null != _Notify)
                    {
                        _Notify.ContentItemNameRemoved(this);
                    }

                    this._Name = value;

                    // if we are setting a name, inform the parent an item it knows of exists!
                    if (!String.IsNullOrEmpty(this._Name))
                    {
                        this._Name = value.ToUpper();

                        if (null != _Notify)
                        {
                            _Notify.ContentItemNameAdded(this);
                        }
                    }
                }
            }
        }
        public bool                                         LogContentPlay
        {
            get { return _LogContentPlay; }
            protected set { _LogContentPlay = value; }
        }
        public string                                       FriendlyName
        {
            get { return _FriendlyName; }
        }
        public string                                       FormatGuid
        {
            get { return _FormatGuid; }
        }
        public IContentItem                                 ParentItem
        {
            get
            {
                return this._ParentItem;
            }
            set
            {
                if (this._ParentItem != value)
                {
                    if (null != this._ParentItem)
                    {
                        this._ParentItem.RemoveChildItem(this);
                    }

                    this._ParentItem = value;

                    if (null != this._ParentItem)
                    {
                        this._ParentItem.AddChildItem(this);
                    }
                }                
            }
        }
        public IVariableContainer                           Variables
        {
            get { return this._Vars; }
            set 
            {
                this._Vars = value;

                // set object variable container too
                if (null != this._DataHelper) this._DataHelper.Variables = value;
            }
        }
        public RENRORIX.RENRORIXDownload.IExpandingDataHelper         DataHelper
        {
            get
            {
                if (null == this._DataHelper)
                {
                    this._DataHelper = new ExpandingDataHelper(this.RENRORIXGameEngine.RENRORIXLocalServiceProvider, this.PlayerContext, this._ContentMgr.RootDirectory);
                    this._DataHelper.Variables = this._Vars;
                }
                
                return this._DataHelper;
            }
        }
        public ITextResolver                                ItemTextResolver
        {
            get
            {
                if (null == this._LocalTextResolver)
                {
                    LiveDataContainer liveData = new LiveDataContainer(this.PlayerContext);
                    liveData.CurrentIndex = -1;
                    this._LocalTextResolver = new RENRORIXTextResolver(liveData);
                }

                return this._LocalTextResolver;
            }
        }
        public IPlayerContext                               PlayerContext
        {
            get
            {
                if (null == this._PlayerContext)
                {
                    this._PlayerContext = new BasicContextRENRORIX(this.Variables);
                }

                return this._PlayerContext;
            }
        }
        public virtual bool                                 Done
        {
            get
            {
                bool d = false;

                IMCPGameComponent component = this.GetComponent();
                if (null != component)
                {
                    d = component.Done;
                }

                return d;
            }
        }
        public virtual bool                                 DoneTransition
        {
            get
            {
                bool doneTransition = false;

                IMCPGameComponent component = this.GetComponent();
                if (null != component)
                {
                    doneTransition = component.DoneTransition;
                }
                
                return doneTransition;
            }
        }
        #endregion

        #region members
        protected string                                    _Name                           = String.Empty;
        protected string                                    _FriendlyName                   = String.Empty;
        protected string                                    _FormatGuid                     = String.Empty;
        protected bool                                      _LogContentPlay                 = false;
        protected IMCPContentMgr                            _ContentMgr                     { get; set; }
        protected IScreen                                   parentScreen                    = null;
        protected IScreen                                   childScreen                     = null;
        public ContentItemCategories                        ContentItemCategory             = ContentItemCategories.UNKNOWN_ContentItem;
        protected IContentItem                              _ParentItem                     = null;
        private IVariableContainer                          _Vars                           = null;
        protected ILog                                      _Log                            = null;
        protected LogWriter_ProofOfPlay                     _ProofOfPlayLog                 = null;
        #endregion

        private RENRORIX.RENRORIXDownload.IExpandingDataHelper        _DataHelper;
        private ZalvaTro.Download.ITextResolver                  _LocalTextResolver              = null;
        protected ContentManager.DataModel.IPlayerContext   _PlayerContext                  = null;
        protected IScriptHandler                            _ScriptHandler                  = null;
        protected bool                                      _OwnScriptHandler               = true;

        #region construction
        /// <summary>
        /// Constructor.  I would mark this protected but it cannot be so that the IContentItemFactory can Activate the class.
        /// </summary>
        /// <param name="gameScreen">We must have a root parent IGameScreen to work with (parents can be shared...</param>
        /// <param name="parent">Will be GameScreen if set by container or channel, or the parent content item that owns this content item</param>
        /// <param name="notify">can be IContentItem, IGameScreen, or IMCPGameComponent</param>
        public BaseContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
        {
            this._Notify = notify;
            this._ContentMgr = mgr;

            this.AttachedScreen = gameScreen;
            if (null != parent)
            {
                this.ParentItem = parent;
                this.Scaler = parent.Scaler;

                if(parent.RENRORIXGameEngineInterface is RENRORIXGameEngine)
                {
                    this._RENRORIXGameEngine = parent.RENRORIXGameEngineInterface as RENRORIXGameEngine;
                }
                else if (gameScreen != null)
                {
                    this._RENRORIXGameEngine = gameScreen.Engine as RENRORIXGameEngine;
                }
            }

            // get logger or set from engine when logger not set...
            else if (gameScreen != null)
            {
                this.Scaler = gameScreen.Scaler;
                this._RENRORIXGameEngine = gameScreen.Engine as RENRORIXGameEngine;
            }

            if (null != this._RENRORIXGameEngine)
            {
                this._Log = RENRORIXGameEngine.DebugLogger;
                this._ProofOfPlayLog = RENRORIXGameEngine.ProofOfPlayLogger as LogWriter_ProofOfPlay;
            }
        }
        #endregion

        #region interface methods
        /// <summary>
        /// Retrieve the graphic scaler for this content item
        /// </summary>
        public IMCPGameComponent Scaler { get; protected set; }

        #region helper methods
        protected virtual void ResetSortedAttributes()
        {
            GameComponent comp = (GameComponent)this.GetComponent();
            if (null != comp)
            {
                comp.StatusUpdate = StatusUpdateFunction;
            }
        }

        protected virtual void ProcessSortedAttributes()
        {
        }
        #endregion
        #region Base Methods      
        /// <summary>
        /// (for RENRORIX) called on component removal from a parent or when shutting down to clean up allocated items
        /// </summary>
        public virtual void Dispose()
        {
            if (null != this._ScriptHandler && this._OwnScriptHandler)
                _ScriptHandler.Dispose();
            _ScriptHandler = null;

            if (_LogContentPlay && _ProofOfPlayLog != null)
                _ProofOfPlayLog.WriteItemEndLog(Name);

            this.ParentItem = null;
            this.Name = null;
            this.Variables = null;
            this.AttachedScreen = null;
            this._Notify = null;
            this._ParentItem = null;
        }
        #endregion

        #region NamedObjectCollection
        public virtual void AddChildItem(IContentItem child)
        {
            // nothing, base implemntation does not contain children...
        }

        public virtual void RemoveChildItem(IContentItem child)
        {
            // nothing, base implemntation does not contain children...
        }
        #endregion

        #region parenting
        /// <summary>
        /// Retrieve the component the owning content item is associated with
        /// </summary>
        public virtual IMCPGameComponent GetParentComponent()
        {
            return this.ParentItem?.GetComponent();
        }
        #endregion
        #region boilerplate methods for interface implementation
        /// <summary>
        /// behavior manager for this content item
        /// </summary>
        public abstract IBehaviorManager Manager { get; }

        public abstract ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist);

        public abstract ParseAttributeStatus ParseAttribute(string attribname, IScriptAttribute attribvalue);

        public abstract ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute);

        public abstract ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist);

        public abstract ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist);

        /// <summary>
        /// returns the IMCPGameComponent for this object
        /// </summary>
        /// <returns>the IMCPGameComponent valid for this item.</returns>
        public abstract IMCPGameComponent GetComponent();

        public virtual bool IsPanelItem()
        {
            return false;
        }
        #endregion

        #region Virtual Methods
        public virtual void  StatusUpdateFunction(GameComponent gc)
        {
            // by default do nothing
        }
        #endregion
        #endregion

        #region IContentItem Scripting
        public virtual IScriptHandler ScriptHandler
        {
            get
            {
                if (null == _ScriptHandler)
                {
                    IScriptHandler parent = ((null != ParentItem) ? ParentItem.ScriptHandler : null);
                    ZalvaTro.Contracts.Players.IContentPlayer player = new Behaviors.Players.ContentPlayerImpl();

                    player.FriendlyName = FriendlyName;


                    _ScriptHandler = new Signage.Contents.ContentScriptHandler((parent as ZalvaTro.Contracts.Players.IRegionScriptHandler), player);
                    _OwnScriptHandler = true;
                }
                return _ScriptHandler;
            }

            protected set
            {
                this._ScriptHandler = value;
            }
        }
        #endregion

        #region validation
        /// <summary>
        /// parsing validation routines, not used in this base class
        /// this kind of functionality can be used to simplify error possible for bad values in name in multiple ways in parsing.
        /// </summary>
        public bool ValidAttributeValue(string itemName, string name, IScriptAttribute attribute)
        {
            bool valid = true;

            if (String.IsNullOrEmpty(attribute.Value))
            {
                valid = false;
            }

            return valid;
        }
        #endregion

        #region standard behavior methods that do nothing for the base implementation and are here for all specific implementations to override
        public virtual bool SetArgument(string name, string value)
        {
            // base class controls no arguments, do not remove, derived classes will need to override to base class ContentItem
            return true;
        }

        public virtual bool HighlightRows(string[] args)
        {
            return true;
        }
        #endregion

        #region Labels
        /// <summary>
        /// called by derived content items at construction or default state to update the LabelSet
        /// with the proper label values as well as update the character set.
        /// </summary>
        public void InitializeLabelSet()
        {
        }

        /// <summary>
        /// called by derived content items when name value has changed to update the LabelSet with
        /// a proper label name.
        /// </summary>
        /// <param name="fullName">may be FW_CONTAINER_0_00 or "" if no label set is to be made</param>
        public void HandleLabelSetChanges(string fullName)
        {
        }
        #endregion
    }
}
