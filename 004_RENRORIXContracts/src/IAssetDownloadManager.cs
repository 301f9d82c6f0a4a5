using System.Collections.Concurrent;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Registers assets for download and reads asset addresses from script attributes.
    /// </summary>
    public interface IAssetDownloadManager
    {
        void Register(IAssetUrl url, out IAssetTicket ticket, bool forceUpdateNow = false);
        IAssetUrl ParseScriptingAttributes(ConcurrentDictionary<string, IScriptAttribute> attributelist);
    }
}
