using System;
using System.Collections.Concurrent;
using ContentManager.DataModel;

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;

using ZalvaTro.Download;
using ZalvaTro.Contracts.Players;
using AlvoNo.Behaviors.Players;
using log4net;
using Newtonsoft.Json.Linq;

namespace AlvoNo
{
  #region class: AlvoNoContentItem

  /// <summary>
  /// AlvoNoContentItem : RENRORIX.Contracts.IContentItem, IDisposable
  /// </summary>
  public abstract class AlvoNoContentItem : RENRORIX.Contracts.IContentItem, IDisposable
  {
    protected string _Name = string.Empty;
    protected string _FriendlyName = string.Empty;
    protected string _FormatGuid = string.Empty;
    private readonly RENRORIX.RENRORIXGameEngine _RENRORIXGameEngine;

    protected RENRORIX.Contracts.IMCPContentMgr _ContentMgr { get; set; }

    // the IContentItemNotify instance
    protected RENRORIX.Contracts.IContentItemNotify _Notify;
    /// <summary>
    /// Denotes whether or not to log proof of play for this item. This is to prevent a clump of periodic proof of play 
    /// entries for items that are simply updating the current screen.
    /// </summary>
    protected bool _LogContentPlay = false;
    protected Common.Component.Labeling.BaseLabelSet _BaseLabelSet;
    protected bool _OwnScriptHandler = true;
    protected RENRORIX.Contracts.IContentItem _ParentItem;
    private RENRORIX.Contracts.IVariableContainer _Vars = null;
    private RENRORIX.RENRORIXDownload.IExpandingDataHelper _DataHelper = null;
    private ZalvaTro.Download.ITextResolver _LocalTextResolver;
    protected ContentManager.DataModel.IPlayerContext _PlayerContext = null;
    public ContentItemCategories ContentItemCategory = ContentItemCategories.UNKNOWN_ContentItem;

    public RENRORIXGameEngine RENRORIXGameEngine
    {
      get { return _RENRORIXGameEngine; }
    }

    public RENRORIX.Contracts.IMCPGameEngine RENRORIXGameEngineInterface
    {
      get
      {
        return _RENRORIXGameEngine;
      }
    }

    protected ILog _Log;
    protected RENRORIX.LogWriter_ProofOfPlay _ProofOfPlayLog = null;
    protected IScriptHandler _ScriptHandler;

    public IGameScreen AttachedScreen { get; set; }
    public virtual RENRORIX.Contracts.IGameScreen ChildScreen { get => AttachedScreen; }

    /// <summary>
    /// Started only once the item has a component; returns false when GetComponent still yields
    /// null.
    /// </summary>
    public bool IsStarteddUp()
    {
      bool isStarted = false;
      RENRORIX.Contracts.IMCPGameComponent myGC = GetComponent();
      if (myGC != null)
        isStarted = myGC.IsStarted;
      return isStarted;
    }

    /// <summary>
    /// Gets and sets the name of this content item. Will be an all-upper cased string.
    /// </summary>
    public string Name
    {
      get
      {
        return _Name;
      }
      set
      {
        // Stored names are upper-cased, so a value differing only in case still passes this check
        // and re-runs the remove/add notification pair.
        if (_Name != value)
        {
          // If the current name is empty then we're setting it for the first time, 
          // so there's nothing to remove.
          if (!String.IsNullOrEmpty(_Name))
          {
            if (_Notify != null)
              _Notify.ContentItemNameRemoved(this);
          }
          _Name = value;
          // Null or empty names are stored as given and never announced; Dispose sets null so only
          // the removal fires.
          if (!String.IsNullOrEmpty(_Name))
          {
            _Name = value.ToUpper();
            if (_Notify != null)
              _Notify.ContentItemNameAdded(this);
          }
        }
      }
    }

    /// <summary>
    /// Gets and sets whether proof of play is logged for this content item.
    /// </summary>
    public bool LogContentPlay
    {
      get
      {
        return _LogContentPlay;
      }
      protected set
      {
        _LogContentPlay = value;
      }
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

    public RENRORIX.Contracts.IContentItem ParentItem
    {
      get
      {
        return _ParentItem;
      }
      set
      {
        // Reassigning the same parent is a no-op, which keeps the parent from holding this child
        // twice.
        if (_ParentItem != value)
        {
          // Detach from the old parent before attaching to the new one so the item sits in exactly
          // one parent's child list.
          if (_ParentItem != null)
            _ParentItem.RemoveChildItem(this);
          _ParentItem = value;
          if (_ParentItem != null)
            _ParentItem.AddChildItem(this);
        }
      }
    }

    public RENRORIX.Contracts.IVariableContainer Variables
    {
      get
      {
        return _Vars;
      }
      set
      {
        _Vars = value;
        // Keeps an already-built data helper in step with the variables; a helper built later
        // picks up _Vars in the DataHelper getter.
        if (_DataHelper != null)
        {
          _DataHelper.Variables = value;
        }
      }
    }

    public RENRORIX.RENRORIXDownload.IExpandingDataHelper DataHelper
    {
      get
      {
        // Built lazily on first use; needs RENRORIXGameEngine and _ContentMgr to be non-null by then.
        if (_DataHelper == null)
        {
          _DataHelper = new RENRORIX.RENRORIXDownload.ExpandingDataHelper(this.RENRORIXGameEngine.RENRORIXLocalServiceProvider, this.PlayerContext, _ContentMgr.RootDirectory);
          _DataHelper.Variables = _Vars;

        }
        return _DataHelper;
      }
    }

    public ZalvaTro.Download.ITextResolver ItemTextResolver
    {
      get
      {
        if (_LocalTextResolver == null)
        {
          // CurrentIndex of -1 is set on the live data container before any resolution happens.
          _LocalTextResolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(new ZalvaTro.Download.LiveDataContainer(this.PlayerContext) { CurrentIndex = -1 });
        }
        return _LocalTextResolver;
      }
    }

    /// <summary>
    /// PlayerContext - get based on the required goal for this content item,     
    ///                 e.g, Site information, Plans information, etc.
    /// </summary>
    public ContentManager.DataModel.IPlayerContext PlayerContext
    {
      get
      {
        // Created once from the variables current at first access; assigning Variables afterwards
        // does not rebuild this context.
        if (_PlayerContext == null)
        {
          _PlayerContext = new RENRORIX.RENRORIXDownload.BasicContextRENRORIX(Variables);
        }
        return _PlayerContext;
      }
    }

    public virtual IScriptHandler ScriptHandler
    {
      get
      {
        if (_ScriptHandler == null)
        {
          // A parent handler is passed only if it is an IRegionScriptHandler; otherwise the cast
          // yields null and the handler has no parent.
          IScriptHandler parentHandler = (ParentItem != null ? ParentItem.ScriptHandler : null);
          IContentPlayer contentPlayer = new ContentPlayerImpl(this) { FriendlyName = this.FriendlyName };
          _ScriptHandler = new Signage.Contents.ContentScriptHandler(parentHandler as IRegionScriptHandler, contentPlayer);
          // A handler built here is owned by this item and disposed in Dispose; derived classes
          // can change the flag for a handler set from outside.
          _OwnScriptHandler = true;
        }
        return _ScriptHandler;
      }
      protected set { _ScriptHandler = value; }
    }

    public virtual bool Done
    {
      get
      {
        bool done = false;
        RENRORIX.Contracts.IMCPGameComponent myGC = GetComponent();
        if (myGC != null)
          done = myGC.Done;
        return done;
      }
    }

    public virtual bool DoneTransition
    {
      get
      {
        bool doneTransition = false;

        RENRORIX.Contracts.IMCPGameComponent myGC = GetComponent();
        if (myGC != null)
          doneTransition = myGC.DoneTransition;
        return doneTransition;
      }
    }

    /// <summary>
    /// Description
    /// Creates the content item and attaches it to its parent and screen.
    /// </summary>
    /// <param name="gameScreen"></param>
    /// <param name="parent"></param>
    /// <param name="notify"></param>
    /// <param name="mgr"></param>		
    protected AlvoNoContentItem(RENRORIX.Contracts.IGameScreen gameScreen, RENRORIX.Contracts.IContentItem parent, RENRORIX.Contracts.IContentItemNotify notify, RENRORIX.Contracts.IMCPContentMgr mgr)
    {
      _Notify = notify;
      _ContentMgr = mgr;
      this.AttachedScreen = gameScreen;
      if (parent != null)
      {
        ParentItem = parent;
        Scaler = parent.Scaler;
        // The engine comes from the parent first, then the screen; when neither gives an
        // RENRORIXGameEngine, _Log and _ProofOfPlayLog stay null.
        if (parent.RENRORIXGameEngineInterface is RENRORIX.RENRORIXGameEngine)
          _RENRORIXGameEngine = parent.RENRORIXGameEngineInterface as RENRORIX.RENRORIXGameEngine;
        else if (gameScreen != null)
          _RENRORIXGameEngine = gameScreen.Engine as RENRORIX.RENRORIXGameEngine;
      }
      else if (gameScreen != null)
      {
        Scaler = gameScreen.Scaler;
        if (gameScreen.Engine is RENRORIX.RENRORIXGameEngine)
          _RENRORIXGameEngine = gameScreen.Engine as RENRORIX.RENRORIXGameEngine;
      }

      if (_RENRORIXGameEngine != null)
      {
        // RENRORIX.Log.ProofOfPlayLogger is not initialized if this is used in a non-RENRORIX environment.
        _Log = RENRORIXGameEngine.DebugLogger;
        _ProofOfPlayLog = _RENRORIXGameEngine.ProofOfPlayLogger as RENRORIX.LogWriter_ProofOfPlay;
      }
    }


    public RENRORIX.Contracts.IMCPGameComponent Scaler { get; protected set; }
    /// <summary>
    /// Description
    /// Used to create the sorted attributes structure.  This virtual
    /// method will need to be implemented in the derived classes.
    /// </summary>        
    protected virtual void ResetSortedAttributes()
    {
      // A direct cast, so a component that is not an RENRORIX.GameComponent throws InvalidCastException
      // instead of reaching the null check.
      RENRORIX.GameComponent myGC = (RENRORIX.GameComponent)GetComponent();
      if (myGC != null)
      {
        // Routes the component's status updates to the overridable StatusUpdateFunction.
        myGC.StatusUpdate = StatusUpdateFunction;
      }
    }

    /// <summary>
    /// Description
    /// ProcessSortedAttributes is used when we have received an <A NAME= line
    /// that defines the Start of this Content Item.  It is overridden in derived
    /// classes to perform specific functions for that type of item.
    /// </summary>
    protected virtual void ProcessSortedAttributes()
    {
    }

    public virtual void Dispose()
    {
      if (_BaseLabelSet != null)
      {
        _BaseLabelSet.Dispose();
      }

      // Only a handler this item owns is disposed; the reference is cleared either way.
      if (_ScriptHandler != null && _OwnScriptHandler)
        _ScriptHandler.Dispose();
      _ScriptHandler = null;

      // Written before Name is cleared below, because the end entry is keyed by the item name.
      if (_LogContentPlay && _ProofOfPlayLog != null)
      {
        _ProofOfPlayLog.WriteItemEndLog(Name);
      }

      // Goes through the setter so the parent removes this child before the field is cleared.
      ParentItem = null;
      // Through the setter, so the notifier gets ContentItemNameRemoved while _Notify is still
      // set.
      Name = null;
      _Vars = null;
      AttachedScreen = null;
      _Notify = null;
      _ParentItem = null;
    }

    /// <summary>
    /// Description
    /// This method is used add childern components to the 
    /// this ContentItem
    /// The loop, screen and region contnet items will use this.
    /// </summary>
    /// <param name="child"></param>
    public virtual void AddChildItem(RENRORIX.Contracts.IContentItem child)
    {
    }

    /// <summary>
    /// RemoveChildItem
    /// </summary>
    /// <param name="child"></param>
    public virtual void RemoveChildItem(RENRORIX.Contracts.IContentItem child)
    {

    }

    /// <summary>
    /// Get the enclosing RENRORIXGameComponent.
    /// </summary>
    /// <returns></returns>
    public abstract RENRORIX.Contracts.IMCPGameComponent GetComponent();

    public virtual RENRORIX.Contracts.IMCPGameComponent GetParentComponent()
    {
      return ParentItem != null ? ParentItem.GetComponent() : null;
    }

    public virtual bool IsPanelItem()
    {
      return false;
    }

    public virtual void StatusUpdateFunction(RENRORIX.GameComponent gc)
    {
    }

    public bool ValidAttributeValue(string itemName, string name, RENRORIX.Contracts.IScriptAttribute attribute)
    {
      bool valid = true;

      // Only the value is checked; itemName and name are not used by this check.
      if (string.IsNullOrEmpty(attribute.Value))
      {
        valid = false;
      }
      return valid;
    }


    /// <summary>
    /// Sets a named argument on this item. Derived classes override this to
    /// handle the arguments they support.
    /// </summary>
    /// <param name="name"> The name of the value to set.</param>
    /// <param name="value"> The value to set.</param>
    /// <returns>bool - return false if the value wasn't found or couldn't be set correctly. Otherwise return true.</returns>
    public virtual bool SetArgument(string name, string value)
    {
      return true;
    }

    /// <summary>
    /// This function is used to add support in the HighlightRows API 
    /// </summary>
    /// <param name="args"> The rows to highlight.</param>
    /// <returns>bool - return false if the rows couldn't be highlighted correctly. Otherwise return true.</returns>
    public virtual bool HighlightRows(string[] args)
    {
      return true;
    }

    public virtual void InitializeLabelSet()
    {
    }

    public virtual void HandleLabelSetChanges(string fullName)
    {
    }

    public enum ContentItemCategories
    {
      UNKNOWN_ContentItem = -1,			// For an unknown ContentItem category type.
      SCREEN_ContentItem = 0,				// For a screen ContentItem category type.
      IOEVENT_ContentItem = 1,			// For an ioevent ContentItem category type.
      UI_ContentItem = 2,					// For a ui ContentItem category type.
      PANEL_ContentItem = 3,				// For a panel ContentItem category type.
      /// <summary>
      /// Count of the real categories 0 to 3; UNKNOWN is excluded.
      /// </summary>
      ContentItem_CATEGORY_TOTAL = 4		// A count of the VO content item category types
    };

    public abstract RENRORIX.Contracts.ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist);
    public abstract RENRORIX.Contracts.ParseAttributeStatus ParseAttribute(string attribname, RENRORIX.Contracts.IScriptAttribute attribvalue);
    public abstract RENRORIX.Contracts.ParseAttributeStatus ParseCustomAttribute(string name, RENRORIX.Contracts.IScriptAttribute attribute);
    public abstract RENRORIX.Contracts.ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist);

    public abstract RENRORIX.Contracts.ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist);
  }

  #endregion
}
