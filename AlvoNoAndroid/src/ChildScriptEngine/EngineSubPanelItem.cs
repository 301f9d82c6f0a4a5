/*
 * Builds the root panel for a child script engine and holds the content items that engine adds to
 * it. Initialize creates an EngineSubPanelScaler, which becomes this item's Scaler.
 * CreateScriptEngine discards that panel, reads the script with a configuration naming this item
 * as its root panel, and hands the engine to a panel if one exists again after the read. Otherwise
 * it disposes the engine. Children are tracked in a list and destroyed newest first on disposal.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using RENRORIX.ScriptEngineLib;

using Common.Component;
using Common.DataManagement;

namespace AlvoNo.ChildScriptEngine
{
	/// <summary>
	/// Creates a Sub-Engine. 
	/// </summary>
	public class EngineSubPanelItem : AlvoNoScreenContentItem
	{
		public EngineSubPanelScaler Panel;
		protected PanelScaler _OriginalParentPanel;
		public List<IContentItem> ChildContentItems;
		private IExpandingDataHelper _DataHelper;

		/// <summary>
		/// Used by EngineComponent; the parent scaler is given explicitly instead of taken from the
		/// base Scaler.
		/// </summary>
		public EngineSubPanelItem(IGameScreen gameScreen, IContentItemNotify notify, string name, IMCPContentMgr mgr, PanelScaler parentScaler)
			: base(gameScreen, null, notify, mgr)
		{
			Name = name;
			_OriginalParentPanel = parentScaler;
			ChildContentItems = new List<IContentItem>();
		}

		#region - Constructors -
		public EngineSubPanelItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr) :
			base(gameScreen, parent, notify, mgr)
		{
			
			_OriginalParentPanel = Scaler as PanelScaler;
			ChildContentItems = new List<IContentItem>();
		}
		#endregion Constructors - 

		#region - Attributes -
		public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
		{
			return ParseAttributeStatus.Unhandled;
		}
		#endregion

		/// <summary>
		/// Creates the panel only when none exists, so repeated calls keep the same one. It has
		/// zero starting size and is named after the item plus "child".
		/// </summary>
		public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			if (Panel == null)
			{
				var screen = AttachedScreen as GameScreen;

				Panel = new EngineSubPanelScaler(screen, _ContentMgr, _OriginalParentPanel, (Name + "child"), 0, 0);
				Panel.AddComponent(screen ?? RENRORIXGameEngine.DefaultScreen);
				Scaler = Panel;
				Panel.ParentItem = this;
				Panel.Initialized = true;
			}

			return ParseAttributeStatus.Handled;
		}

		public override IMCPGameComponent GetComponent()
		{
			return Panel;
		}

		#region - Transitions -
		public override ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			return ParseAttributeStatus.Unhandled;
		}
		#endregion

		#region  -  Dispose -
		public override void Dispose()
		{
			Panel?.Dispose();
			Panel = null;
			DisposeChildren();
			_DataHelper = null;
			base.Dispose();
		}

		/// <summary>
		/// Takes children from the end of the list, asks the notifier to destroy each by name, and
		/// disposes only those actually removed from the list.
		/// </summary>
		public void DisposeChildren()
		{
			while (ChildContentItems.Count > 0)
			{
				IContentItem childItem = ChildContentItems[ChildContentItems.Count - 1];
				if (_Notify != null && childItem != null)
				{
					_Notify.DestroyContentItem(childItem.Name);
				}

				if (childItem != null && ChildContentItems.Remove(childItem))
				{
					childItem.Dispose();
				}
			}
		}
		#endregion

		public override bool IsPanelItem()
		{
			return true;
		}
		#region - Children -
		public override void AddChildItem(IContentItem child)
		{
			if (child != null)
			{
				ChildContentItems?.Add(child);
			}
		}

		public override void RemoveChildItem(IContentItem child)
		{
			if (child != null && ChildContentItems != null)
			{
				ChildContentItems.Remove(child);
			}
		}
		#endregion

		public void SetDataHelper(IExpandingDataHelper dataHelper )
		{
			_DataHelper = dataHelper;
		}

		/// <summary>
		/// Panel is cleared first, so ownership goes only to a panel built again during the read,
		/// through Initialize. If none exists afterwards, the engine is disposed instead of
		/// leaking.
		/// </summary>
		public void CreateScriptEngine(string filename)
		{
			Panel?.Dispose();
			Panel = null;

			var engine = new ScriptEngine(CreateEngineConfigurationDictionary());
			engine.Read(filename);
			if (Panel != null)
			{
				Panel.TakeScriptOwnership(engine);
			}
			else
			{
				engine.Dispose();
			}

		}

		/// <summary>
		/// Reads _DataHelper.Variables without a null check, so SetDataHelper must be called first,
		/// as EngineComponent does. VariableFactory is added only when the global container
		/// supplies one. The flags mark this as a non-main script that does not take ownership of
		/// its root panel.
		/// </summary>
		private Dictionary<string, object> CreateEngineConfigurationDictionary()
		{
			var configInfo = new Dictionary<string, object>();

			var varContainerFactory = GlobalServicesHelper.GlobalServiceContainer.GetService<IVariableContainerFactory>();

			//System
			configInfo["ScriptDirectory"] = string.Empty;
			configInfo["LocalContentManager"] = _ContentMgr;
			configInfo["ContentItemDepot"] = GlobalServicesHelper.GlobalServiceContainer.GetService<IContentItemDepot>();

			configInfo["AssetDownload"] = RENRORIX.RENRORIXDownload.AssetManager.GetInstance();
			configInfo["FontsContainer"] = FontsContainer.Instance;
			if (varContainerFactory != null)
			{
				configInfo["VariableFactory"] = varContainerFactory;
			}

			configInfo["Variables"] = _DataHelper.Variables;

			//Engine Parent

			configInfo["GameScreen"] = AttachedScreen as GameScreen;
			configInfo["RootPanelItem"] = this;
			configInfo["RootPanelTakeOwnership"] = false;
			configInfo["IsMainDeploymentScript"] = false;
			configInfo["GlobalServiceContainer"] = GlobalServicesHelper.GlobalServiceContainer;
			return configInfo;
		}
	}
}
