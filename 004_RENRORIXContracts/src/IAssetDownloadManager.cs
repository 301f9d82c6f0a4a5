using System.Collections.Concurrent;

namespace RENRORIX.Contracts
{
    /// <summary>
<<<<<<< HEAD
    /// Registers assets for download and keeps them up to date; the ticket gives access to the
    /// stored content.
=======
    /// Registers assets for download and reads asset addresses from script attributes.
>>>>>>> part-017
    /// </summary>
    public interface IAssetDownloadManager
    {
        void Register(IAssetUrl url, out IAssetTicket ticket, bool forceUpdateNow = false);
<<<<<<< HEAD
        /// <summary>
        /// Builds an asset address from the attributes of a script RESOURCE or FONT statement.
        /// </summary>
=======
>>>>>>> part-017
        IAssetUrl ParseScriptingAttributes(ConcurrentDictionary<string, IScriptAttribute> attributelist);
    }
}
