using C = RENRORIX.Contracts;
using CM = ContentManager;
using CMDM = ContentManager.DataModel;

using ZalvaTro.Contracts.Players;

namespace RENRORIX.RENRORIXDownload.ZalvaTroScripting
{
    /// <summary>
    /// Manages the calling of script handlers that are no part of the default scripting commands set.
    /// </summary>
    public interface IExpandedScriptHandlerDepot {
        /// <summary>
        /// Registers the script handler with the depot.
        /// </summary>
        /// <param name="commandName">Name of the command the handler is registered to invoke</param>
        /// <param name="handler">The script handler</param>
        void Register(string commandName, IExpandedScriptHandler handler);

        /// <summary>
        /// Executes the script handler if it is registered.
        /// </summary>
        /// <param name="commandName">The name of the command to execute</param>
        /// <param name="playlistPlayer">The playlist player on which to execute the command (some commands only operate locally)</param>
        /// <param name="statement">The command that was requested</param>
        /// <returns>Whether the call succeeded, failed, or if no handler for the given command exists</returns>
        bool ExecuteScript(string commandName, IPlaylistPlayer playlistPlayer, IScriptStatement statement);
    }

}
