/*
 * A panel scaler that owns at most one child ScriptEngine and drives it each frame.
 * TakeScriptOwnership disposes any previous engine before storing the new one. Update runs the
 * script until it blocks and resets it on a reset or deleted-resource result. ResetEngineSize
 * sizes the panel from the script's dimensions.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;  //GameTime

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using RENRORIX.ScriptEngineLib;

using Common.Component;
using Common.DataManagement;

namespace AlvoNo.ChildScriptEngine
{
	public class EngineSubPanelScaler : PanelScaler
	{
		private ScriptEngine _ScriptEngine;
		public EngineSubPanelItem ParentItem { get; set; }

		public EngineSubPanelScaler(RENRORIXGameEngine engine, IMCPContentMgr contentManager, PanelScaler parent, string name, int startingwidth, int startingheight) : base(engine, contentManager, parent, name, startingwidth, startingheight)
		{
		}

		public EngineSubPanelScaler(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler parent, string name, int startingwidth, int startingheight) : base(parentScreen, contentManager, parent, name, startingwidth, startingheight)
		{
		}

		#region - Content Item Notifications -
		public override void SignalTicketOfItemReset()
		{
		}
		#endregion - Content Item Notifications -

		#region Loops
		public override void Update(GameTime gameTime)
		{
			if (_ScriptEngine != null)
			{
				// Other run results need no action here; only the two cases below restart the
				// script.
				var status = _ScriptEngine.RunTillBlock(gameTime);
				switch (status)
				{
					case ScriptRunResults.ScriptReset:
					case ScriptRunResults.DeletedResourceError:
						{
							_ScriptEngine.Reset();
						}
						break;
				}
			}

			base.Update(gameTime);
		}
		#endregion

		/// <summary>
		/// Each dimension is clamped to at least 50. Example: a 30x800 script resets to 50x800;
		/// with no engine nothing changes.
		/// </summary>
		public void ResetEngineSize()
		{
			if (_ScriptEngine != null)
			{
				ResetOriginalSize((int) Math.Max(_ScriptEngine.ScriptWidth, 50), (int)Math.Max(_ScriptEngine.ScriptHeight, 50));
			}
		}

		public void TakeScriptOwnership(ScriptEngine engine)
		{
			DisposeScriptEngine();

			_ScriptEngine = engine;
		}

		#region Dispose
		public override void Dispose()
		{
			DisposeScriptEngine();
			ParentItem = null;

			base.Dispose();
		}

		/// <summary>
		/// Clears the field before calling Dispose, so nothing reaches the engine through this
		/// panel while it is being torn down, and a second call does nothing.
		/// </summary>
		protected void DisposeScriptEngine()
		{
			ScriptEngine tempEngine = _ScriptEngine;
			_ScriptEngine = null;

			if (tempEngine == null)
			{
				return;
			}
			tempEngine.Dispose();
		}
		#endregion
	}
}
