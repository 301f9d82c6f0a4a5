using System.Collections.Concurrent;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Registers assets for download and keeps them up to date; the ticket gives access to the
    /// stored content.
    /// </summary>
    public interface IAssetDownloadManager
    {
        void Register(IAssetUrl url, out IAssetTicket ticket, bool forceUpdateNow = false);
        /// <summary>
        /// Builds an asset address from the attributes of a script RESOURCE or FONT statement.
        /// </summary>
        IAssetUrl ParseScriptingAttributes(ConcurrentDictionary<string, IScriptAttribute> attributelist);
    }
}
