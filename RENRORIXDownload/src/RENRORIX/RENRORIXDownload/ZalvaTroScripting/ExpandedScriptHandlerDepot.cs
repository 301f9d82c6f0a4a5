using System;
using System.Collections.Generic;
using ZalvaTro.Contracts.Players;

namespace RENRORIX.RENRORIXDownload.ZalvaTroScripting
{
	/// <summary>
	/// This class provides a place to register external classes to process specific script statement commands that have been
	/// tagged as expanded script.  The design is to move standard scripts into their own class, but not perform an
	/// engineering change where those come out of the main scripter.  Therefore, those standard commands processed by the
	/// main scripter will never be tagged as expanded.
	/// </summary>
	public class ExpandedScriptHandlerDepot : IExpandedScriptHandlerDepot
	{
		#region Protected Members

		/// <summary>
		/// Created lazily by GetInstance without a lock, so two threads calling it first at the
		/// same time could each build an instance.
		/// </summary>
		protected static ExpandedScriptHandlerDepot _DepotInstance;

		/// <summary>
		/// Each scripting command (ex. NoOp) can have more than one handler registered.  So a Dictionary was
		/// chosen for initial speed (set manual Capacity) and constant access time.
		/// </summary>
		protected Dictionary<string, HandlerBag> _HandlerDictionary;

		/// <summary>
		/// Constructor
		/// </summary>
		private ExpandedScriptHandlerDepot()
		{
			_HandlerDictionary = new Dictionary<string, HandlerBag>();
		}

		#endregion

		#region Static Public Factory Methods

		/// <summary>
		/// Static Factory to create a ExpandedScriptHandlerDepot.  This is a singleton, so
		/// only one instance is created and availible.
		/// </summary>
		/// <returns>the newly created Depot</returns>
		public static ExpandedScriptHandlerDepot GetInstance()
		{
			return _DepotInstance ?? (_DepotInstance = new ExpandedScriptHandlerDepot());
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Registration valve.
		/// </summary>
		/// <param name="commandName">A case insensitive commandname</param>
		/// <param name="handler">Your class that has the method to process it.</param>
		public void Register(string commandName, IExpandedScriptHandler handler)
		{
			if (String.IsNullOrEmpty(commandName))
			{
				return;
			}

			// Make it case insensitive.
			commandName = commandName.ToUpper();

			if (_HandlerDictionary.ContainsKey(commandName))
			{
				_HandlerDictionary[commandName]._Handlers.Add(handler);
			}
			else
			{
				_HandlerDictionary[commandName] = new HandlerBag(handler);
			}
		}

		/// <summary>
		/// The method that the Main Scripter calls when it hits a registered Expanded Script command.
		/// </summary>
		/// <param name="commandName">The same command name registered.</param>
		/// <param name="playlistPlayer">Playlist Player object.</param>
		/// <param name="statement">A ScriptStatement to process.</param>
		/// <returns>boolean true if successful</returns>
		public bool ExecuteScript(string commandName, IPlaylistPlayer playlistPlayer, IScriptStatement statement)
		{
			if (String.IsNullOrEmpty(commandName))
			{
				return false;
			}

			bool retValue = false;

			// Make it case insensitive.
			commandName = commandName.ToUpper();

			if (_HandlerDictionary.ContainsKey(commandName))
			{
				// Call each handler
				retValue = _HandlerDictionary[commandName].ExecuteScript(playlistPlayer, statement);
			}

			return retValue;
		}

		#endregion

		#region Static Constructor

		/// <summary>
		/// Static Constructor for thread safety.
		/// </summary>
		static ExpandedScriptHandlerDepot()
		{
		}

		#endregion

		#region Inner Class

		/// <summary>
		/// Having a bag class allows us to register more than one handler for the same command.  Even though it is assumed that you
		/// would not want the same script to do something in two places very different.
		/// </summary>
		protected class HandlerBag
		{
			public List<IExpandedScriptHandler> _Handlers = new List<IExpandedScriptHandler>();

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="handler"></param>
			public HandlerBag(IExpandedScriptHandler handler)
			{
				if (handler != null)
				{
					_Handlers.Add(handler);
				}
			}

			/// <summary>
			/// Handlers run in registration order. Later ones are skipped once one returns true, so
			/// the result is true only if some handler succeeded.
			/// </summary>
			public bool ExecuteScript(IPlaylistPlayer playlistPlayer, IScriptStatement statement)
			{
				bool retValue = false;

				foreach (IExpandedScriptHandler handler in _Handlers)
				{
					retValue = handler.ExecuteScript(playlistPlayer, statement);

					// Stop at the first handler that succeeds.
					if (retValue)
					{
						break;
					}
				}

				return retValue;
			}
		}

		#endregion
	}
}
