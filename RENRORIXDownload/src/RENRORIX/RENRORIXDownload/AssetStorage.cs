/*
 * Adds reference counting and a last-release timestamp to cached storage, guarded by the base
 * class's lock. AddReference clears the timestamp while the storage is in use. Release stamps the
 * current time when the count falls to zero, then asks the loaded cache map to refresh its stored
 * parameters for this storage.
 */
using RENRORIX.Contracts;
using System;
using log4net;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// Storage for asset result used for caching
    /// </summary>
    public class AssetStorage : CachedAssetStorage
    {
        /// <summary>
        /// Null while at least one reference is held; otherwise the UTC time of the last drop to
        /// zero or of construction.
        /// </summary>
        private DateTime? _LastReleaseTime;

        public DateTime? LastReleaseTime
        {
            get
            {
                lock (_DataLock)
                {
                    return _LastReleaseTime;
                }
            }
        }

        /// <summary>
        /// A new storage counts as released now, since it starts with no references.
        /// </summary>
        public AssetStorage(AssetStorageMedium medium = AssetStorageMedium.None) : base(medium)
        {
            _LastReleaseTime = DateTime.UtcNow;
        }

        public AssetStorage(AssetStorageMedium medium, DateTime? lastReleaseTime) : base(medium)
        {
            _LastReleaseTime = lastReleaseTime;
        }

        /// <summary>
        /// Copying from a plain CachedAssetStorage leaves the release time null.
        /// </summary>
        public AssetStorage(CachedAssetStorage otherStorage) : base(otherStorage)
        {
            var otherAssetStorage = otherStorage as AssetStorage;
            if (otherAssetStorage != null)
            {
                _LastReleaseTime = otherAssetStorage._LastReleaseTime;
            }
        }

        private int _RefCnt;

        /// <summary>
        /// Number of referencees to this storage wrapper.
        /// </summary>
        public int ReferenceCount
        {
            get
            {
                lock (_DataLock)
                {
                    return _RefCnt;
                }
            }
        }

        /// <summary>
        /// Add a reference to this storage.
        /// </summary>
        public void AddReference()
        {
            lock (_DataLock)
            {
                _RefCnt++;
                _LastReleaseTime = null;
            }
        }

        /// <summary>
        /// Release the associated asset's and storage's reference count.
        /// </summary>
        public void Release()
        {
            bool releaseCachedParams = false;

            lock (_DataLock)
            {
                // A Release with the count already at zero keeps the count at zero and keeps the
                // old timestamp, but still refreshes the cache map below.
                if (_RefCnt > 0)
                {
                    _RefCnt--;
                    if (_RefCnt == 0)
                    {
                        _LastReleaseTime = DateTime.UtcNow;
                    }
                }

                if (_RefCnt <= 0)
                {
                    releaseCachedParams = true;
                }
            }

            // The refresh runs outside the lock, and only when the count is zero and a cache map
            // is loaded.
            if (releaseCachedParams && AssetManager.CacheMappedFiles != null)
            {
                AssetManager.CacheMappedFiles.RefreshStorageParams(this);
            }
        }


        /// <summary>
        /// Compares release time, path, modified time, content-disposition name and status code;
        /// the reference count and the data are not compared.
        /// </summary>
        public bool Same(AssetStorage other)
        {
            if (_LastReleaseTime == other.LastReleaseTime && Path == other.Path && LastModifiedTime == other.LastModifiedTime
                && ContentDispositionFileName == other.ContentDispositionFileName && LastReleaseTime == other.LastReleaseTime
                && StatusCode == other.StatusCode)
            {
                return true;
            }

            return false;
        }
    }
}
