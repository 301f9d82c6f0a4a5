using ZalvaTro.Contracts.Players;
using RENRORIX;
using RENRORIX.Contracts;
using System;
using System.Linq;
using System.Collections.Concurrent;
using log4net;

namespace PushNotificationPluginAndroid
{
	/// <summary>
	/// Base for the player's content items: it wires an item to its parent, screen, engine and
	/// loggers, and lazily builds its script handler, data helper, text resolver and player
	/// context.
	/// </summary>
	public abstract class BaseContentItem : IContentItem
	{
		readonly RENRORIXGameEngine _RENRORIXGameEngine;
		protected IContentItemNotify _Notify;
		protected bool _LogContentPlay = false;
		protected IContentItem _ParentItem;
		private IVariableContainer _Vars;
		private RENRORIX.RENRORIXDownload.IExpandingDataHelper _DataHelper;
		private ZalvaTro.Download.ITextResolver _LocalTextResolver;
		protected ContentManager.DataModel.IPlayerContext _PlayerContext;
		/// <summary>
		/// Added the At-Attribute capability of having a specific name or friendly name
		/// These varables are used to hold the Name and well as the FriendlyName AND the FormatGUID for the given element

		/// </summary>
		protected string _Name = string.Empty;
		protected string _FriendlyName = string.Empty;
		protected string _FormatGuid = string.Empty;

		protected RENRORIX.LogWriter_ProofOfPlay _ProofOfPlayLog;

		protected BaseContentItem(RENRORIX.Contracts.IGameScreen gameScreen, RENRORIX.Contracts.IContentItem parent, RENRORIX.Contracts.IContentItemNotify notify, RENRORIX.Contracts.IMCPContentMgr mgr)
		{
			_Notify = notify;
			_ContentMgr = mgr;
			AttachedScreen = gameScreen;
			// A parent's engine is preferred; the screen's engine is used only when the parent's
			// engine is not an RENRORIXGameEngine, or when there is no parent.
			if( parent != null)
			{
				// Setting ParentItem calls parent.AddChildItem, so the parent learns about this
				// item while it is still only partly constructed.
				ParentItem = parent;
				Scaler = parent.Scaler;

				if (parent.RENRORIXGameEngineInterface is RENRORIXGameEngine) {
					_RENRORIXGameEngine = parent.RENRORIXGameEngineInterface as RENRORIXGameEngine;
				}
				else
				{
					if( gameScreen != null)
					{
						_RENRORIXGameEngine = gameScreen.Engine as RENRORIXGameEngine;
					}
				}
			}
			else
			{
				if( gameScreen != null)
				{
					Scaler = gameScreen.Scaler;
					_RENRORIXGameEngine = gameScreen.Engine as RENRORIXGameEngine;
				}
			}
				
			// Without an engine, _Log and _ProofOfPlayLog stay null, so Dispose skips the end log.
			if( _RENRORIXGameEngine != null)
			{
				_Log = RENRORIXGameEngine.DebugLogger;
				_ProofOfPlayLog = _RENRORIXGameEngine.ProofOfPlayLogger as RENRORIX.LogWriter_ProofOfPlay;
			}
		}

		public RENRORIX.Contracts.IMCPGameComponent Scaler{get;protected set;}
		protected IMCPContentMgr _ContentMgr{get;set;}
		
		/// <summary>
		/// This function sets the sortedAttributes value, the MCPgameComponent function name, and runs the set game component in one.
		/// This function highlights the heirarchy and the most important values which are used by the gamecomponents to override the 
		/// functions
		/// </summary>
		protected virtual void ResetSortedAttributes()
		{
			// The direct cast throws if GetComponent returns a component that is not an
			// RENRORIX.GameComponent.
			GameComponent gameComponent = (GameComponent)GetComponent();
			if(gameComponent != null)
			{
				gameComponent.StatusUpdate = StatusUpdateFunction;
			}
		}

		protected virtual void ProcessSortedAttributes()
		{
		}

		public virtual void Dispose()
		{
			// The handler is disposed only when this item created it through the ScriptHandler
			// getter; a handler assigned from outside is left to its owner.
			if (_ScriptHandler != null && _OwnScriptHandler) {
				_ScriptHandler.Dispose ();
			}

			_ScriptHandler = null;

			if ( _LogContentPlay && _ProofOfPlayLog != null )
			{
				// Add in proof of play 'ending' play log.
				_ProofOfPlayLog.WriteItemEndLog( Name);
			}

			ParentItem = null;

			// Setting Name to null here fires ContentItemNameRemoved before _Notify is cleared.
			Name = null;
			Variables = null;
			AttachedScreen = null;

			_Notify = null;
			_ParentItem = null;
		}

		/// <summary>
		/// By default, Base Content item type is a leaf type item;  you may override this for item that may have Children; such as panels
		/// </summary>
		/// <param name="child">Child.</param>
		public virtual void AddChildItem(RENRORIX.Contracts.IContentItem child)
		{
		}
		
		/// <summary>
		/// By default, Base Content item type is a leaf type item;  you may override this for item that may have Children; such as panels
		/// </summary>
		/// <param name="child">Child.</param>
		public virtual void RemoveChildItem(RENRORIX.Contracts.IContentItem child)
		{
		}

		/// <summary>
		/// Returns its own component if at base heirachy or if component is different from parents
		/// </summary>
		/// <returns>The own component.</returns>
		public virtual RENRORIX.Contracts.IMCPGameComponent GetParentComponent()
		{
			/// By default returns null;  means item has the same component as its parent (and is thus part of the same component tree)  
			return null;
		}

		/// <summary>
		/// safe to call in base method;  items that ARE panel items should overide this method to return TRUE
		/// </summary>
		/// <returns><c>true</c>, if item is a panel item e.g. a child of a panel item ? <c>false</c> otherwise.</returns>
		public virtual bool IsPanelItem()
		{
			/// By default returns false; sub classes which are panels must override and set appropriately
			return false;
		}

		public string ExpandFile(string attrValue, ref RENRORIX.Contracts.IAssetTicket ticket, bool streamingCandidate = false)
		{
			RENRORIX.Contracts.IMCPSystemEventCollection collector = new Common.Engine.RENRORIXSystemEventCollection();
			return DataHelper.ExpandFile(attrValue, ref ticket, collector, streamingCandidate);
		}

		/// Very basic implementation; can the children of this class perform more work by overriding; if so, pass it up.
		public virtual void StatusUpdateFunction(RENRORIX.GameComponent gc)
		{
		}

		/// <summary>
		/// List of all content item types; defined as int & thus can serve as constants 
		/// </summary>
		public enum ContentItemCategories {
			UNKNOWN_ContentItem = -1,		//  use this state only initialize & before proper state; shouldn't end up going to production

			SCREEN_ContentItem,						// container item
			IOEVENT_ContentItem, 					// components which are event only;  no containers for children
			UI_ContentItem,
			PANEL_ContentItem, 						// container item

			ContentItem_CATEGORY_TOTAL				
		};

		public ContentItemCategories ContentItemCategory = ContentItemCategories.UNKNOWN_ContentItem;

		protected ZalvaTro.Contracts.Players.IScriptHandler _ScriptHandler;

		public virtual ZalvaTro.Contracts.Players.IScriptHandler ScriptHandler{ 
			get {
				if (_ScriptHandler == null) {
					// The handler is created on first access and chained to the parent's handler
					// when the parent's handler is an IRegionScriptHandler.
					IScriptHandler parentHandler = (ParentItem != null ? ParentItem.ScriptHandler : null);

					ZalvaTro.Contracts.Players.IContentPlayer iContent = new Behaviors.Players.ContentPlayerImpl();
					iContent.FriendlyName = FriendlyName;

					_ScriptHandler = new Signage.Contents.ContentScriptHandler (parentHandler as IRegionScriptHandler, iContent);
					_OwnScriptHandler = true;
				}

				return _ScriptHandler; 
			} 
			protected set {
				_ScriptHandler = value;
			}
		}

		protected bool _OwnScriptHandler = true;
 
		public RENRORIXGameEngine RENRORIXGameEngine{
			get{ 
				return _RENRORIXGameEngine; 
			}
		}
		public RENRORIX.Contracts.IMCPGameEngine RENRORIXGameEngineInterface{
			get{ 
				return _RENRORIXGameEngine; 
			}
		}
		public RENRORIX.Contracts.IGameScreen AttachedScreen{ get; set;}
		public virtual RENRORIX.Contracts.IGameScreen ChildScreen { 
			get {
				return AttachedScreen;
			}
		}

		protected ILog _Log;

		public bool ValidAttributeValue(string itemName, string name, RENRORIX.Contracts.IScriptAttribute attribute)
		{
			bool result = true;

			// By default, attribute values are valid if its value not empty
			if(string.IsNullOrEmpty(attribute.Value))
			{
				result = false;
			}
			return result;
		}

		public bool IsStarteddUp()
		{
			bool result = false;
			RENRORIX.Contracts.IMCPGameComponent gameComponent = this.GetComponent();
			if(gameComponent != null)
			{
				result = gameComponent.IsStarted;
			}

			return result;
		}



		public abstract RENRORIX.Contracts.ParseAttributeStatus Initialize(ConcurrentDictionary<string, RENRORIX.Contracts.IScriptAttribute> attributelist);
		public abstract RENRORIX.Contracts.ParseAttributeStatus ParseAttribute(string attribname, RENRORIX.Contracts.IScriptAttribute attribvalue);
		public abstract RENRORIX.Contracts.ParseAttributeStatus ParseCustomAttribute(string name, RENRORIX.Contracts.IScriptAttribute attribute);
		public abstract RENRORIX.Contracts.ParseAttributeStatus Alter(ConcurrentDictionary<string, RENRORIX.Contracts.IScriptAttribute> attributelist);

		public RENRORIX.Contracts.ParseAttributeStatus Transition (ConcurrentDictionary<string, RENRORIX.Contracts.IScriptAttribute> attributelist)
		{
			return RENRORIX.Contracts.ParseAttributeStatus.Success;
		}

		public virtual bool SetArgument(string name, string value)
		{
			return true;
		}

		public virtual bool HighlightRows(string[] args)
		{
			return true;
		}

		public abstract RENRORIX.Contracts.IMCPGameComponent GetComponent();

		public string Name{
			get {
				return _Name;
			}
			// Names are stored uppercased, and the notifier is told to drop the old name before
			// the new one is added, so lookups never hold both names.
			set {
				
				// The comparison uses the raw value, so assigning the same name in a different
				// case removes and re-adds the uppercased name.
				if( _Name != value)
				{
					// remove existing reference & replace with new
					if (!string.IsNullOrEmpty (_Name) && _Notify != null)
					{
						_Notify.ContentItemNameRemoved (this);
					}

					_Name = value;

					if (!string.IsNullOrEmpty (_Name))
					{
						_Name = value.ToUpper ();

						if (_Notify != null) {
							_Notify.ContentItemNameAdded (this);
						}
					}
				}

			}
		}

		/// <summary>
		/// Label which can be used for referencing ui elements by function; e.g. TIMER.MIN  or TIMER.SEC  for timer object values
		/// </summary>
		/// <value>The label.</value>
		public string Label{ get; set;}

		public RENRORIX.Contracts.IContentItem ParentItem{
			get{
				return _ParentItem;
			}
			set{
				// Moving an item detaches it from its old parent before attaching it to the new
				// one; assigning the same parent does nothing.
				if( _ParentItem != value)
				{
					if( _ParentItem != null)
					{
						_ParentItem.RemoveChildItem( this);
					}

					_ParentItem = value;

					if( _ParentItem != null)
					{
						_ParentItem.AddChildItem( this);
					}
				}
			}
		}

		public RENRORIX.Contracts.IVariableContainer Variables { 
			get {
				return _Vars;
			}
			set {
				_Vars = value;

				if (_DataHelper != null) {
					_DataHelper.Variables = value;
				}
			}
		}
		public bool LogContentPlay{
			get{ 
				return _LogContentPlay;
			}
			protected set{
				_LogContentPlay = value;
			}
		}

		public RENRORIX.RENRORIXDownload.IExpandingDataHelper DataHelper {
			get {
				if (_DataHelper == null) {
					// Built on first use; RENRORIXGameEngine and _ContentMgr must be set by then or
					// this throws.
					_DataHelper = new RENRORIX.RENRORIXDownload.ExpandingDataHelper (this.RENRORIXGameEngine.RENRORIXLocalServiceProvider, this.PlayerContext, _ContentMgr.RootDirectory){ Variables = _Vars };
				}

				return _DataHelper;
			}
		}

		public ZalvaTro.Download.ITextResolver ItemTextResolver{
			get{
				if( _LocalTextResolver == null)
				{
					_LocalTextResolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver( new ZalvaTro.Download.LiveDataContainer(this.PlayerContext){ CurrentIndex=-1 });
				}

				return _LocalTextResolver;
			}
		}

		#region FunctionClasses for Name handling

		public string FriendlyName {
			get {
				return _FriendlyName;
			}
		}

		public string FormatGuid {
			get {
				return _FormatGuid;
			}
		}
		#endregion

		/// <summary>
		/// Each ContentItem needs an individualized copy of the IContext, this allows it to resolve things like labels and prefixes
		/// + it cannot be 'shared' because if a file is removed all x number of items will attempt to remove it from their cache
		/// only the first bring removing it but all the others getting an exception
		/// 
		/// </summary>
		/// <value>The player context.</value>
		public ContentManager.DataModel.IPlayerContext PlayerContext{
			get{
				if( _PlayerContext == null)
				{
					// Each item gets its own context built over its current Variables.
					_PlayerContext = new RENRORIX.RENRORIXDownload.BasicContextRENRORIX( this.Variables);
				}

				return _PlayerContext;
			}
		}

		public virtual bool Done{
			get{
				bool result = false;
				RENRORIX.Contracts.IMCPGameComponent component = this.GetComponent();
				if(component != null)
				{
					result = component.Done;
				}

				return result;
			}

		}
		public virtual bool DoneTransition{
			get{ 
				bool result = false;
				RENRORIX.Contracts.IMCPGameComponent component = this.GetComponent();
				if(component != null)
				{
					result = component.DoneTransition;
				}

				return result;
			}
		}

		#region Label set handling
		public void InitializeLabelSet ()
		{
		}

		public void HandleLabelSetChanges (string fullName)
		{ 
		}
		#endregion


	}
}
