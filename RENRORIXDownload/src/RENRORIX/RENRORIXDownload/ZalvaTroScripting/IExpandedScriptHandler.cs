using ContentManager;

using ZalvaTro.Contracts.Players;
using ZalvaTro.Contracts;

using M = RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload.ZalvaTroScripting
{
    /// <summary>
    ///   Provides access to callback for an expanded Playlist Scripting.
    /// </summary>
    public interface IExpandedScriptHandler {
        /// <summary>
        /// Notifies the expanded script handler that a command is available that is not part of the default script handler set.
        /// </summary>
        /// <param name="playlistPlayer">Reference to the playlist player that is calling the script handler.</param>
        /// <param name="statement">The specific statement that is being executed.</param>
        /// <returns>A value indicating whether the command was successfully</returns>
        bool ExecuteScript(IPlaylistPlayer playlistPlayer, IScriptStatement statement);
    }
}
