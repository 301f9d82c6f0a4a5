/*
 * Hosts a child script engine inside a screen, sized to this component's starting area.
 * GetDeployment looks up the deployment for Url and takes its translation-file ticket. If the
 * ticket already has a stored path, it builds the engine at once. Each Update polls two signals
 * without blocking: a ticket update, which rebuilds the engine from the new path, and a script
 * template size change, which resizes the sub-panel. Sizing either fills the starting area or
 * keeps the script's aspect ratio, depending on MaintainAspectRatio.
 */
using System;
using System.Threading; // for EventWaitHandle
using Microsoft.Xna.Framework; // for Vector2, Gametime
using log4net;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using RENRORIX.RENRORIXDownload.Deployments;

using Common.Engine;


namespace AlvoNo.ChildScriptEngine
{
	/// <summary>
	/// Screen component that owns one EngineSubPanelItem, created by CreateScriptEngine, and keeps
	/// its panel sized within StartingWidth by StartingHeight.
	/// </summary>
	public class EngineComponent : GameScreen
	{
		public bool MaintainAspectRatio { get; set; }
		/// <summary>
		/// Created lazily by CreateScriptEngine and disposed before each rebuild, so there is at
		/// most one sub-panel at a time.
		/// </summary>
		private EngineSubPanelItem _EngineSubPanel;
		/// <summary>
		/// Stored here and passed to the sub-panel when it is created, so SetDataHelper must run
		/// before CreateScriptEngine.
		/// </summary>
		private IExpandingDataHelper _DataHelper;
		protected ICacheDeploymentInfo _DeploymentInfo;
		protected IAssetTicket _TranslationFileTicket;
		protected AssetUrl _DeploymentUrl;
		/// <summary>
		/// Subscribed once, on the first CreateScriptEngine call, and cleared on Dispose.
		/// </summary>
		protected IMCPSystemEvent _TemplateSizeChanged;

		#region Constructors
		public EngineComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, string name, PanelScaler parentscaler = null, int startingwidth = 0, int startingheight = 0) :
			base(parentScreen, contentManager, name, parentscaler, startingwidth, startingheight)
		{
			_DeploymentUrl = new AssetUrl();
		}

		public EngineComponent(RENRORIXGameEngine engine, IMCPContentMgr contentManager, string name, PanelScaler parentscaler = null, int startingwidth = 0, int startingheight = 0) :
			base(engine, contentManager, name, parentscaler, startingwidth, startingheight)
		{
			_DeploymentUrl = new AssetUrl();
		}
		#endregion
		/// <summary>
		/// The setter casts with as, so any value that is not an AssetUrl stores null.
		/// </summary>
		public IAssetUrl Url { get { return _DeploymentUrl; } set { _DeploymentUrl = value as AssetUrl; } }

		#region Dispose
		/// <summary>
		/// Releases the deployment info back to the factory and disposes the ticket, which mirrors
		/// what GetDeployment acquires.
		/// </summary>
		public override void Dispose()
		{
			DisposeSubItem();
			if (_DeploymentInfo != null)
			{
				DeploymentStateFactory.ReleaseDeploymentInfo(_DeploymentInfo);
			}
			_DeploymentInfo = null;
			_TemplateSizeChanged = null;
			_TranslationFileTicket?.Dispose();
			_TranslationFileTicket = null;
			base.Dispose();
		}

		private void DisposeSubItem()
		{
			_EngineSubPanel?.Dispose();
			_EngineSubPanel = null;
		}
		#endregion

		#region  -  Loops  -
		public override void Update(GameTime gameTime)
		{
			UpdateTestColors(gameTime);
			// Runs before the size check, so a rebuild in the same frame clears a pending size
			// signal and does not resize twice.
			CheckDeploymentUpdate();
			CheckTemplateSizeUpdate();
			base.Update(gameTime);
		}
		#endregion

		#region - Update Assets - 
		private void CheckDeploymentUpdate()
		{
			// WaitOne(0) only tests the handle and returns at once, so the frame never blocks
			// while a download is pending.
			if (_TranslationFileTicket?.AssetUpdatEvent.Event != null && _TranslationFileTicket.AssetUpdatEvent.Event.WaitOne(0))
			{
				// CreateScriptEngine recalculates the size itself, so a pending template-size
				// signal would only repeat that work.
				_TemplateSizeChanged?.Event?.Reset();
				CreateScriptEngine(_TranslationFileTicket.Storage?.Path);
			}
		}

		private void CheckTemplateSizeUpdate()
		{
			if (_TemplateSizeChanged?.Event != null && _TemplateSizeChanged.Event.WaitOne(0))
			{
				// Reset is called before handling so the signal is acted on once and not again on
				// every later frame.
				_TemplateSizeChanged.Event.Reset();
				_EngineSubPanel?.Panel?.ResetEngineSize();
				RecalculateEngineSize();
			}
		}
		#endregion

		#region  -  Draw  -
		private void UpdateTestColors(GameTime gameTime)
		{
		}
		#endregion

		#region - Create engine -
		public void SetDataHelper(IExpandingDataHelper dataHelper)
		{
			_DataHelper = dataHelper;
		}

		/// <summary>
		/// Releases any earlier deployment info and disposes the earlier ticket before acquiring
		/// new ones, so calling this again after a Url change does not leak them. When the ticket
		/// has no stored path yet, no engine is built here; CheckDeploymentUpdate builds it once
		/// the ticket's update event fires.
		/// </summary>
		public void GetDeployment()
		{
			if (_DeploymentInfo != null)
			{
				DeploymentStateFactory.ReleaseDeploymentInfo(_DeploymentInfo);
			}
			_DeploymentInfo = DeploymentStateFactory.GetDeploymentInfo(_DeploymentUrl);
			if (_TranslationFileTicket != null)
			{
				_TranslationFileTicket.Dispose();
			}
			_TranslationFileTicket = _DeploymentInfo.GetTranslationFileTicket();
			if (!string.IsNullOrEmpty(_TranslationFileTicket?.Storage?.Path))
			{
				CreateScriptEngine(_TranslationFileTicket.Storage.Path);
			}
		}

		/// <summary>
		/// Always discards the current sub-panel and builds a new one, then resets the ticket's
		/// update event so the same update is not picked up again by the next Update.
		/// </summary>
		public void CreateScriptEngine(string filename)
		{
			DisposeSubItem();
			if (_TemplateSizeChanged == null)
			{
				RENRORIXGameEngine.RENRORIXSystemEventNotify.Subscribe("ScriptTemplateSizeChanged", out _TemplateSizeChanged);
			}
			if (_EngineSubPanel == null)
			{
				_EngineSubPanel = new EngineSubPanelItem( this, null, Name, _ContentManager, this);
				_EngineSubPanel?.SetDataHelper(_DataHelper);
			}
			_TranslationFileTicket?.AssetUpdatEvent.Event?.Reset();
			_EngineSubPanel?.CreateScriptEngine(filename);
			RecalculateEngineSize();
		}

		private void RecalculateEngineSize()
		{
			if (MaintainAspectRatio)
			{
				AdjustPanelAndMaintainAspectRatio();
			}
			else
			{
				AdjustPanelToFillArea();
			}
		}

		/// <summary>
		/// Letterboxes the script panel inside the starting area. Source sizes are clamped to at
		/// least 10 so the ratio never divides by zero. Example: a 400x100 panel (ratio 4) in
		/// 2020x1180 (about 1.71) takes the first branch, giving width 2020, height 505 and y
		/// offset 337.5. A 100x400 panel (ratio 0.25) gets width 295, height 1180 and x offset
		/// 862.5.
		/// </summary>
		private void AdjustPanelAndMaintainAspectRatio()
		{
			EngineSubPanelScaler panel = _EngineSubPanel?.Panel;
			if (panel == null || StartingHeight <= 0)
			{
				return;
			}

			int srcwidth = Math.Max(panel.StartingWidth, 10);
			int srcheight = Math.Max(panel.StartingHeight, 10);
			double srcaspectratio = (double)srcwidth / (double)srcheight;
			double destaspectratio = (double)StartingWidth / (double)StartingHeight;
			int width;
			double height;
			if (srcaspectratio  > destaspectratio)
			{
				width = StartingWidth;
				height = StartingWidth / srcaspectratio;
				panel.Origin = Vector2.Zero;
				panel.Position = new Vector2(0, (float)((StartingHeight - height) / 2));
				panel.Width = width;
				panel.Height = (int)height;
			}
			else
			{
				int tempheight = StartingHeight;
				double temp = StartingHeight * srcaspectratio;

				panel.Origin = Vector2.Zero;
				panel.Position = new Vector2((float)((StartingWidth - temp) / 2), 0);
				panel.Width = (int)temp;
				panel.Height = tempheight;
			}
		}
		/// <summary>
		/// Stretches the panel to the full starting size with no offset; the StartingHeight guard
		/// matches the aspect-ratio path.
		/// </summary>
		private void AdjustPanelToFillArea()
		{
			EngineSubPanelScaler panel = _EngineSubPanel?.Panel;
			if (panel == null || StartingHeight <= 0)
			{
				return;
			}
			panel.Origin = Vector2.Zero;
			panel.Position = Vector2.Zero;
			panel.Width = _StartingWidth;
			panel.Height = _StartingHeight;
		}
		#endregion
	}
}
