/*
 * Routes script statements to one template player and to the named regions inside it. The
 * constructor registers this handler with the playlist handler under the template's friendly name,
 * and Dispose removes that registration. Execute matches the statement's method name against a
 * fixed list and hands it to a private handler. Region-targeted handlers take the region name as
 * the first argument, look it up in a dictionary filled by AddRegion and emptied by RemoveRegion,
 * and forward the remaining arguments to that region's player. Bad argument counts and unknown
 * regions are logged and reported as false rather than thrown.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Concurrent;
using ZalvaTro.Contracts.Players;

#endregion

namespace Signage.Templates
{
	/// <summary>
	/// Handles script passed to a Template.
	/// </summary>
	public class TemplateScriptHandler
		: ITemplateScriptHandler
	{
		/// <summary>
		/// Set by Dispose and checked only by AddRegion, so regions that register after disposal do
		/// not refill the dictionary that Dispose cleared.
		/// </summary>
		private bool _IsDisposed = false;

        /// <summary>
        /// Template player that receives content, push, pop and restart commands; Dispose sets it
        /// to null.
        /// </summary>
        private ITemplatePlayer _Player = null;
        /// <summary>
        /// Exposes the same reference as _Player, so after Dispose it returns null.
        /// </summary>
        public ITemplatePlayer Template
		{
			get { return _Player; }
		}

		/// <summary>
		/// Playlist-level handler that this instance registers with at construction and unregisters
		/// from in Dispose.
		/// </summary>
		private IPlaylistScriptHandler _PlaylistPlayer = null;
		public IPlaylistScriptHandler PlaylistPlayer
		{
			get { return _PlaylistPlayer; }
		}

		/// <summary>
		/// Keyed by region name with the default ordinal, case-sensitive string comparer. TryAdd
		/// rejects an existing key, so the first handler registered under a name stays until that
		/// name is removed.
		/// </summary>
		private ConcurrentDictionary<string, IRegionScriptHandler> _Regions = new ConcurrentDictionary<string, IRegionScriptHandler>();
		/// <summary>
		/// Both fields are assigned before AddTemplate runs, because registration reads
		/// _Player.FriendlyName and passes this instance to the playlist handler.
		/// </summary>
		public TemplateScriptHandler(IPlaylistScriptHandler playlistHandler, ITemplatePlayer player)
		{
			_PlaylistPlayer = playlistHandler;
			_Player = player;

			AddTemplate();
		}

		/// <summary>
		/// Registers this handler with the playlist handler, keyed by the template's friendly name.
		/// </summary>
		private void AddTemplate()
		{
			// Registration is skipped when either reference is null, and any exception it raises
			// is swallowed, so construction never fails because of it.
			try
			{
				if ( _PlaylistPlayer != null &&
					 _Player != null )
				{
					_PlaylistPlayer.AddTemplate(_Player.FriendlyName, this);
				}
			}
			catch(System.Exception)
			{
				// Fail silently.
			}
		}

		#region Script Level Overrides
		/// <summary>
		/// Executes script destined for this Template.
		/// </summary>
		public bool Execute(IScriptStatement statement)
		{
			// Checks proceed top to bottom and the first matching name wins. A name that matches
			// nothing falls through to the warning at the end.
			if (statement.MethodEquals("PlayContent"))
			{
				return HandlePlayContent(statement);
			}

			// Region-Specific functions
			if (statement.MethodEquals("SetCanSize"))
			{
				return HandleSetCanSize(statement);
			}
			if (statement.MethodEquals("SetCanZoom"))
			{
				return HandleSetCanZoom(statement);
			}
			if (statement.MethodEquals("SetCanRotate"))
			{
				return HandleSetCanRotate(statement);
			}
			if (statement.MethodEquals("SetCanDrag"))
			{
				return HandleSetCanDrag(statement);
			}
			if (statement.MethodEquals("SetLeft"))
			{
				return HandleSetLeft(statement);
			}
			if (statement.MethodEquals("SetRight"))
			{
				return HandleSetRight(statement);
			}
			if (statement.MethodEquals("SetTop"))
			{
				return HandleSetTop(statement);
			}
			if (statement.MethodEquals("SetBottom"))
			{
				return HandleSetBottom(statement);
			}
			if (statement.MethodEquals("SetWidth"))
			{
				return HandleSetWidth(statement);
			}
			if (statement.MethodEquals("SetHeight"))
			{
				return HandleSetHeight(statement);
			}
			if (statement.MethodEquals("SetAngle"))
			{
				return HandleSetAngle(statement);
			}
			if (statement.MethodEquals("SetLinearVelocity"))
			{
				return HandleSetLinearVelocity(statement);
			}
			if (statement.MethodEquals("SetAngularVelocity"))
			{
				return HandleSetAngularVelocity(statement);
			}
			if (statement.MethodEquals("SetZIndex"))
			{
				return HandleSetZIndex(statement);
			}
			if (statement.MethodEquals("ClearLeft"))
			{
				return HandleClearLeft(statement);
			}
			if (statement.MethodEquals("ClearTop"))
			{
				return HandleClearTop(statement);
			}
			if (statement.MethodEquals("ClearWidth"))
			{
				return HandleClearWidth(statement);
			}
			if (statement.MethodEquals("ClearHeight"))
			{
				return HandleClearHeight(statement);
			}
			if (statement.MethodEquals("ClearAngle"))
			{
				return HandleClearAngle(statement);
			}
			if (statement.MethodEquals("ClearZIndex"))
			{
				return HandleClearZIndex(statement);
			}
			if (statement.MethodEquals("SetArgument"))
			{
				return HandleSetArgument(statement);
			}
			if (statement.MethodEquals("PushContent"))
			{
				return HandlePushContent(statement);
			}
			// Any arguments are ignored, and the player's result is returned unchanged.
			if (statement.MethodEquals("PopContent"))
			{
				// No script parameters.
				return _Player.PopContent();
			}
			if (statement.MethodEquals("Restart"))
			{
				return HandleRestart(statement);
			}
			// Reached only when no known method name matched. The statement is logged by name and
			// reported as not handled.
			Logging.Logger.WarnFormat("Content player didn't understand script invocation \"{0}\".", statement.Method);
			return false;
		}
		#endregion

		#region Script Handlers
		/// <summary>
		/// Script order is content name, then region name, then optional argument text, while
		/// PlayContentFromScript takes the region first. For example, PlayContent("Logo", "Main")
		/// plays Logo in region Main.
		/// </summary>
		private bool HandlePlayContent(IScriptStatement statement)
		{
			if (  statement.ArgCountEquals(2) ||
				  statement.ArgCountEquals(3) )
			{
				// With two arguments there is no argument text, so null is passed on.
				string argFile = statement.ArgCountEquals(3) ? statement.Args[2] : null;
				return PlayContentFromScript(statement.Args[1], statement.Args[0], argFile);
			}
			Logging.Logger.Warn("Incorrect number of arguments passed to PlayContent");

			return false;
		}

		/// <summary>
		/// The pattern shared by the Set handlers: exactly two arguments, a region name and a value
		/// string. The value is passed on unparsed, and the region player's return value becomes
		/// the script result.
		/// </summary>
		private bool HandleSetCanSize(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				// Returns null for a null or empty name, for an unregistered name, and when the
				// handler has no region player. Each of these cases is reported the same way.
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set CanSize. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetCanSize(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetCanSize");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetCanZoom.
		/// </summary>
		private bool HandleSetCanZoom(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set CanZoom. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetCanZoom(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetCanZoom");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetCanRotate.
		/// </summary>
		private bool HandleSetCanRotate(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set CanRotate. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetCanRotate(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetCanRotate.");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetCanDrag.
		/// </summary>
		private bool HandleSetCanDrag(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set CanDrag. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetCanDrag(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetCanDrag.");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetLeft.
		/// </summary>
		private bool HandleSetLeft(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set Left. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetLeft(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetLeft");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetRight.
		/// </summary>
		private bool HandleSetRight(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set Right. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetRight(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetRight");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetTop.
		/// </summary>
		private bool HandleSetTop(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set Top. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetTop(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetTop");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetBottom.
		/// </summary>
		private bool HandleSetBottom(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set Bottom. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetBottom(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetBottom");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetWidth.
		/// </summary>
		private bool HandleSetWidth(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set Width. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetWidth(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetWidth");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetHeight.
		/// </summary>
		private bool HandleSetHeight(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set Height. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetHeight(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetHeight");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetAngle.
		/// </summary>
		private bool HandleSetAngle(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set Angle. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetAngle(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetAngle");
			return false;
		}

		/// <summary>
		/// Unlike the other setters, this one needs three arguments: the region name plus two
		/// values, passed in script order. A two-argument call is rejected with a warning.
		/// </summary>
		private bool HandleSetLinearVelocity(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(3))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set LinearVelocity. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetLinearVelocity(statement.Args[1], statement.Args[2]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetLinearVelocity");
			return false;
		}

		/// <summary>
		/// Takes a single value after the region name, unlike the linear velocity handler.
		/// </summary>
		private bool HandleSetAngularVelocity(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set AngularVelocity. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetAngularVelocity(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetAngularVelocity");
			return false;
		}

		/// <summary>
		/// Same two-argument pattern, forwarding the value to SetZIndex.
		/// </summary>
		private bool HandleSetZIndex(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(2))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to set ZIndex. Region \"{0}\" not found.", regionName);
					return false;
				}

				return regionPlayer.SetZIndex(statement.Args[1]);
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to SetZIndex");
			return false;
		}

		/// <summary>
		/// The pattern shared by the Clear handlers: exactly one argument, the region name. Once
		/// the region is found the clear is called and true is returned, because the clear methods
		/// give back no result.
		/// </summary>
		private bool HandleClearLeft(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(1))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to clear Left. Region \"{0}\" not found.", regionName);
					return false;
				}

				regionPlayer.ClearLeft();
				return true;
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to ClearLeft");
			return false;
		}

		/// <summary>
		/// Same one-argument pattern, clearing Top.
		/// </summary>
		private bool HandleClearTop(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(1))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to clear Top. Region \"{0}\" not found.", regionName);
					return false;
				}

				regionPlayer.ClearTop();
				return true;
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to ClearTop");
			return false;
		}

		/// <summary>
		/// Same one-argument pattern, clearing Width.
		/// </summary>
		private bool HandleClearWidth(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(1))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to clear Width. Region \"{0}\" not found.", regionName);
					return false;
				}

				regionPlayer.ClearWidth();
				return true;
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to ClearWidth");
			return false;
		}

		/// <summary>
		/// Same one-argument pattern, clearing Height.
		/// </summary>
		private bool HandleClearHeight(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(1))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to clear Height. Region \"{0}\" not found.", regionName);
					return false;
				}

				regionPlayer.ClearHeight();
				return true;
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to ClearHeight");
			return false;
		}

		/// <summary>
		/// Same one-argument pattern, clearing Angle.
		/// </summary>
		private bool HandleClearAngle(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(1))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to clear Angle. Region \"{0}\" not found.", regionName);
					return false;
				}

				regionPlayer.ClearAngle();
				return true;
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to ClearAngle");
			return false;
		}

		/// <summary>
		/// Same one-argument pattern, clearing ZIndex.
		/// </summary>
		private bool HandleClearZIndex(IScriptStatement statement)
		{
			if (statement.ArgCountEquals(1))
			{
				string regionName = statement.Args[0];
				IRegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
				if (regionPlayer == null)
				{
					Logging.Logger.WarnFormat("Script error. Unable to clear ZIndex. Region \"{0}\" not found.", regionName);
					return false;
				}

				regionPlayer.ClearZIndex();
				return true;
			}

			Logging.Logger.Warn("Incorrect number of arguments passed to ClearZIndex");
			return false;
		}

		/// <summary>
		/// Whatever the statement holds, this logs the argument-count warning and returns false.
		/// </summary>
		private bool HandleSetArgument(IScriptStatement statement)
		{
			Logging.Logger.Warn("Incorrect number of arguments passed to SetArgument");
			return false;
		}

		/// <summary>
		/// Unlike PlayContent, arguments go to PushContent in script order: Args[0], Args[1], then
		/// the optional third argument, or null when there are only two.
		/// </summary>
		private bool HandlePushContent(IScriptStatement statement)
		{
			if (  statement.ArgCountEquals(2) ||
				  statement.ArgCountEquals(3) )
			{
				string argFile = statement.ArgCountEquals(3) ? statement.Args[2] : null;
				return _Player.PushContent(statement.Args[0], statement.Args[1], argFile);
			}
			Logging.Logger.Warn("Incorrect number of arguments passed to PushContent");

			return false;
		}

		/// <summary>
		/// With no arguments the whole template restarts. With any arguments only the first is
		/// used, as a region name. For example, Restart("Ticker", "x") restarts only Ticker's
		/// sequence.
		/// </summary>
		private bool HandleRestart(IScriptStatement statement)
		{
			if (statement.Args.Length != 0)
			{
				string regionName = statement.Args.First();
				IRegionPlayer regionPlayer = null;
				// Failure covers an empty name, an unknown name and a handler without a region
				// player alike.
				if (TryGetRegionPlayer(regionName, out regionPlayer))
				{
					regionPlayer.RestartSequence();
					return true;
				}
				Logging.Logger.WarnFormat("Unable to find a region with name \"{0}\" in the current template \"{1}\". Ignoring script command.", 
					regionName, _Player.FriendlyName);

				return false;
			}
			else
			{
				// A restart of the whole template is reported as success without checking any
				// result.
				_Player.Restart();
				return true;
			}
		}
		#endregion

		#region Region Management
		/// <summary>
		/// Adds a region to the list of known regions.
		/// </summary>
		public void AddRegion(string name, IRegionScriptHandler region)
		{
			// After disposal the region is dropped. Setting the parameter to null only changes the
			// local copy, not the caller's reference.
			if (_IsDisposed)
			{
				region = null;
				return;
			}

			// A duplicate name keeps the existing handler and only logs a warning. A null name
			// makes TryAdd throw ArgumentNullException.
			if (!_Regions.TryAdd(name, region))
			{
				// Uses Name here, whereas other messages use FriendlyName, and falls back to an
				// empty string after Dispose has nulled the player.
				Logging.Logger.WarnFormat("Unable to add region with name \"{0}\" in the current template \"{1}\". Ignoring script command.",
					name, _Player != null ? _Player.Name : string.Empty);
			}
		}

		/// <summary>
		/// Removes a region from the list of know regions.
		/// </summary>
		public void RemoveRegion(string name)
		{
			IRegionScriptHandler region;
			// A name that is not present is logged only at debug level. This method is not gated
			// by _IsDisposed.
			if (!_Regions.TryRemove(name, out region))
			{
				Logging.Logger.DebugFormat("Unable to remove region with name \"{0}\" in the current template \"{1}\". Ignoring script command.",
					name, _Player != null ? _Player.Name : string.Empty);
			}
		}
		#endregion

		/// <summary>
		/// Plays content on the specified region.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This function is special in that it accepts the script-level
		/// representation of the Content rather than an actual Content
		/// object. This is so scripts (which work with the Content's
		/// friendly name rather than actual object references) can play
		/// content.
		/// </para>
		/// </remarks>
		public bool PlayContentFromScript(string regionName, string contentFriendlyName, string contentArgumentText)
		{
			// Passes the call to the template player without any checks of its own.
			return _Player.PlayContentFromScript(regionName, contentFriendlyName, contentArgumentText);
		}

		/// <summary>
		/// Resolves the handler first and then its region player, so callers get null for any
		/// failure in that chain.
		/// </summary>
		public IRegionPlayer RegionPlayerByRegionName(string name)
		{
			IRegionScriptHandler handler = RegionHandlerByRegionName(name);
			if (handler == null)
			{
				return null;
			}

			return handler.RegionPlayer;
		}

		public IRegionScriptHandler RegionHandlerByRegionName(string name)
		{
			IRegionScriptHandler region = null;
			// The guard avoids the ArgumentNullException that ConcurrentDictionary.TryGetValue
			// throws on a null key, and treats an empty name as not found.
			if (!string.IsNullOrEmpty(name))
			{
				// On a miss, TryGetValue leaves region at its default of null, which is what gets
				// returned.
				_Regions.TryGetValue(name, out region);
			}

			return region;
		}

		/// <summary>
		/// The out value is null whenever this returns false.
		/// </summary>
		public bool TryGetRegionPlayer(string regionName, out IRegionPlayer regionPlayer)
		{
			regionPlayer = RegionPlayerByRegionName(regionName);
			return regionPlayer != null;
		}

		/// <summary>
		/// Same as TryGetRegionPlayer, but yields the script handler instead of its player.
		/// </summary>
		public bool TryGetRegionHandler(string regionName, out IRegionScriptHandler region)
		{
			region = RegionHandlerByRegionName(regionName);
			return region != null;
		}

		#region Disposable Pattern
		/// <summary>
		/// The flag is set first so that later AddRegion calls are ignored.
		/// </summary>
		public void Dispose()
		{
			_IsDisposed = true;

			if (_PlaylistPlayer != null &&
				_Player != null)
			{
				// Has to run before _Player is nulled, because the friendly name is read from it.
				// On a second Dispose both references are already null, so RemoveTemplate is not
				// called again.
				_PlaylistPlayer.RemoveTemplate(Template.FriendlyName);
			}
			_PlaylistPlayer = null;
			_Player = null;
			// Clears the entries without disposing the region handlers themselves.
			_Regions.Clear();
		}
		#endregion
	}
}
