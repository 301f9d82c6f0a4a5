/*
 * Ties a ticket to an AssetStorage by reference count: the constructor adds one reference, and
 * Dispose releases it once and nulls the field, so a repeated Dispose does not release it again.
 * Observer mode is kept in a flag, and the virtual ChangeObserver hook runs only when that flag
 * actually changes, including the reset to false during Dispose.
 */
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload
{
    public class BaseAssetTicket : IAssetTicket
    {
        protected bool                  _IsObserverOnly;
        protected IMCPSystemEvent       _AssetUpdateEvent;
        protected AssetStorage          _Storage;
        private readonly string         _OriginalUrl;
        private readonly bool           _ReleaseOnDestroy;

        public bool IsObserverOnly
        {
            get { return _IsObserverOnly; }
            set
            {
                // The hook runs with the new value before the field is updated.
                if (_IsObserverOnly != value) ChangeObserver(value);
                _IsObserverOnly = value;
            }
        }

        public IMCPSystemEvent AssetUpdatEvent { get { return _AssetUpdateEvent; } }
        public IAssetStorage Storage { get { return _Storage; } }
        public string OriginalUrl { get { return _OriginalUrl; } }
        public bool IsAssetReleasedOnItemDestroy() { return _ReleaseOnDestroy; }
        public virtual void ItemReset() { }

        public BaseAssetTicket(AssetStorage storage, IMCPSystemEvent assetUpdateEvent, string originalurl, bool releaseOnDestroy)
        {
            _OriginalUrl        = originalurl;
            _AssetUpdateEvent   = assetUpdateEvent;
            _Storage            = storage;
            _ReleaseOnDestroy   = releaseOnDestroy;

            if (_Storage != null)
                _Storage.AddReference();
        }

        public virtual void Dispose()
        {
            // Observer state is undone before the storage reference is released.
            if (_IsObserverOnly)
            {
                ChangeObserver(false);
                _IsObserverOnly = false;
            }

            if (_Storage != null)
            {
                _Storage.Release();
                _Storage = null;
            }
        }

        protected virtual void ChangeObserver(bool addReference) { }
    }
}
