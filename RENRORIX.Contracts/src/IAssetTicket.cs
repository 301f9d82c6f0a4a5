using System;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Where an asset's content is kept and what it holds.
    /// </summary>
    public interface IAssetStorage
    {
        AssetStorageMedium Medium { get; }
        string Path { get; }
        string Data { get; }
        object ObjectData { get; set; }
        int StatusCode { get; }

        bool IsError();
        bool EqualStorage(IAssetStorage other);
    }

    /// <summary>
    /// A holder's claim on a registered asset; the update event fires when the asset changes.
    /// </summary>
    public interface IAssetTicket : IDisposable
    {
        IAssetStorage Storage { get; }
        IMCPSystemEvent AssetUpdatEvent { get; }
        string OriginalUrl { get; }
        bool IsObserverOnly { get; set; }

        bool IsAssetReleasedOnItemDestroy();
        /// <summary>
        /// Called when the item holding the ticket is reset.
        /// </summary>
        void ItemReset();
    }
}
