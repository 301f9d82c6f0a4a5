using M = RENRORIX.Contracts;
using Cde = RENRORIX.RENRORIXDownload.Deployments;

namespace RENRORIX.RENRORIXDownload.Assets
{
    /// <summary>
    /// Provides access to information about a given asset and its deployment.
    /// </summary>
    public interface IAssetDemeanor
    {
        /// <summary>
        ///   Specifies whether this asset should be store in the cache map.  Defaults to true.
        /// </summary>
        /// <value><c>true</c> if the retriever should store this asset in the cache, <c>false</c> if the retriever should ignore it.</value>
        bool StoreInCacheMap { get; }

        /// <summary>
        ///   Gets a value indicating whether this asset should notify <see cref="AssetController"/> of reset contents.  Defaults to true.
        /// </summary>
        /// <value><c>true</c> if notify on reset content; otherwise, <c>false</c>.</value>
        bool NotifyOnResetContent { get; }

        /// <summary>
        ///   Gets a value indicating whether the asset was registered during a deployment or not.  
        /// </summary>
        bool RegisteredThisDeployment { get; }

        /// <summary>
        /// Specifies that the ticket was requested by the retriever during it's Download Operation.
        /// </summary>
        void RequestedTicket();

        /// <summary>
        /// Called when an observer that relies on this asset is aware of the asset.
        /// </summary>
        void AddObserverReference();

        /// <summary>
        /// Called when an observer that relies on this asset is released and a reference is no longer available.
        /// </summary>
        void RemoveObserverReference();

        /// <summary>
        /// Decrements the numberof references to an asset.
        /// </summary>
        void ReferenceDecrement();

        /// <summary>
        /// Called when the asset has been successfully downloaded.
        /// </summary>
        void AssetWasDownloaded();

        /// <summary>
        /// Returns true if an update is required.
        /// </summary>
        /// <returns>A value indicating whether an update is required</returns>
        bool UpdateRequired();

        /// <summary>
        /// Called when an update is forced by the system.
        /// </summary>
        void ForceUpdate();

        /// <summary>
        ///   Returns a value indicating whether an asset can be removed via cache maintenance.
        /// </summary>
        /// <value><c>true</c> if eligible for cleanup; otherwise, <c>false</c>.</value>
        bool EligibleForCleanup { get; }

        /// <summary>
        ///   Returns a value indicating whether an asset should be released if the current <see cref="DeploymentData" /> is destroyed.
        /// </summary>
        /// <value><c>true</c> if release on item destroy; otherwise, <c>false</c>.</value>
        bool ReleaseOnItemDestroy { get; }

        /// <summary>
        ///   Flushes the asset cache for the asset.  If <see cref="M.IAssetTicket.PreviousID"/> is specified, flushes those items as well.
        /// </summary>
        void FlushCache();

        /// <summary>
        /// Invoked when a deployment has reset. 
        /// </summary>
        /// <remarks>
        /// Invoked when a deployment has reset, but and item is not committed immediately, therefore items that should NOT be flushed immediately should hook this event.
        /// <see cref="NotifyOnResetContent" /> should have a value of <c>true</c> if this event is to be called.
        /// </remarks>
        void DeploymentReset();

        /// <summary>
        /// Invoked when item exists, but content is not committed immediately.
        /// </summary>
        /// <remarks>
        /// Invoked when item exists, but content is not committed immediately.  <see cref="NotifyOnResetContent"/> should have a value of <c>true</c> if this event is to be called.
        /// </remarks>
        void ItemReset();
    }

}
