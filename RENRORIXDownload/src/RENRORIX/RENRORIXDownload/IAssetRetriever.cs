using System;

using RENRORIX.RENRORIXDownload;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload {
    // Purposefully not IDisposable to handle the case of multiple retrievers retrieving the same asset
    // from the same source in parallel (such as the case with HTTP downloader).
    public interface IAssetRetriever {
        /// <summary>
        /// Blocks until the asset is obtained, fails, or cancelEvent is signaled.
        /// </summary>
        void GetAsset(System.Threading.WaitHandle cancelEvent);

        CachedAssetStorage LocalStorage { get; set; }
        Boolean? Success { get; }
        /// <summary>
        /// Meaningful once Success has been set.
        /// </summary>
        Int32 StatusCode { get; }
        AssetUrl Url { get; set; }
        DateTime? LastModified { get; set; }
    }
}
