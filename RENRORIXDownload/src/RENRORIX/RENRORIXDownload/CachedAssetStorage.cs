/*
 * Holds the result of one asset download, either a file path or in-memory text, with timestamps,
 * file size and status code, most of them behind one lock. It also tracks a probation and jail
 * state for repeated failures. IsError counts that state as an error, alongside a fixed set of
 * HTTP status codes and the manager's unknown-error code. Copies come from the copy constructor,
 * which picks fields by medium, or from TransferDataFrom, which overwrites every field of an
 * existing instance.
 */
using RENRORIX.Contracts;
using System;
using System.Text;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// Storage for asset result used for caching
    /// </summary>
    public class CachedAssetStorage : IDisposable, IAssetStorage
    {
        private string _Path = string.Empty;
        private AssetStorageMedium _Medium;
        private string _UrlFileName = string.Empty;
        /// <summary>
        /// Protected, so AssetStorage guards its own fields with the same lock.
        /// </summary>
        protected readonly object _DataLock = new object();
        private StringBuilder _Data;

        public const int StatusCodeResultSuccess = 0;
        /// <summary>
        /// Starts at -1, which is neither StatusCodeResultSuccess nor one of the codes IsError
        /// treats as a failure.
        /// </summary>
        protected int _StatusCodeResult = -1;

        private DateTime? _LastDownloadedTime;
        public DateTime? LastDownloadedTime
        {
            get
            {
                lock (_DataLock)
                {
                    return _LastDownloadedTime;
                }
            }
            set
            {
                lock (_DataLock)
                {
                    _LastDownloadedTime = value;
                }
            }
        }

        private DateTime? _LastModifiedTime;
        public DateTime? LastModifiedTime
        {
            get
            {
                lock (_DataLock)
                {
                    return _LastModifiedTime;
                }
            }

            set
            {
                lock (_DataLock)
                {
                    _LastModifiedTime = value;
                }
            }
        }

        public AssetStorageMedium Medium
        {
            get
            {
                lock (_DataLock)
                {
                    return _Medium;
                }
            }
        }

        public string ContentDispositionFileName
        {
            get
            {
                lock (_DataLock)
                {
                    return _UrlFileName;
                }
            }
            set
            {
                lock (_DataLock)
                {
                    _UrlFileName = value;
                }
            }
        }

        public string Path
        {
            get
            {
                lock (_DataLock)
                {
                    return _Path;
                }
            }
            set
            {
                lock (_DataLock)
                {
                    _Path = value;
                }
            }
        }

        /// <summary>
        /// Reads return an empty string when nothing was stored; the setter reuses one
        /// StringBuilder and replaces its contents.
        /// </summary>
        public string Data
        {
            get
            {
                lock (_DataLock)
                {
                    if (_Data != null)
                    {
                        return _Data.ToString();
                    }

                    return string.Empty;
                }
            }
            set
            {
                lock (_DataLock)
                {
                    if (_Data == null)
                    {
                        _Data = new StringBuilder();
                    }
                    else
                    {
                        _Data.Clear();
                    }

                    _Data.Append(value);
                }
            }
        }

        /// <summary>
        /// Not locked, and not copied by the copy constructor or by TransferDataFrom; EqualStorage
        /// compares it by reference.
        /// </summary>
        public object ObjectData { get; set; }

        public int StatusCode
        {
            get
            {
                lock (_DataLock)
                {
                    return _StatusCodeResult;
                }
            }

            set
            {
                lock (_DataLock)
                {
                    _StatusCodeResult = value;
                }
            }
        }


        public CachedAssetStorage(AssetStorageMedium medium = AssetStorageMedium.None)
        {
            _Medium = medium;
            _Path = string.Empty;
        }

        public CachedAssetStorage(CachedAssetStorage otherStorage)
        {
            // Only the source is locked. Disk copies the path, Memory copies the text and leaves
            // the path empty, and any other medium copies neither. Name, status, modified time and
            // size are copied in every case.
            lock (otherStorage._DataLock)
            {
                _Medium = otherStorage.Medium;
                if (otherStorage.Medium == AssetStorageMedium.Disk)
                {
                    _Path = otherStorage.Path;
                    _LastDownloadedTime = otherStorage._LastDownloadedTime;
                }
                else if (otherStorage.Medium == AssetStorageMedium.Memory)
                {
                    _Path = string.Empty;
                    // Monitor locks are re-entrant, so reading otherStorage.Data while holding its
                    // lock does not block.
                    Data = otherStorage.Data;
                    _LastDownloadedTime = otherStorage._LastDownloadedTime;
                }
                _UrlFileName = otherStorage.ContentDispositionFileName;
                _StatusCodeResult = otherStorage._StatusCodeResult;
                _LastModifiedTime = otherStorage._LastModifiedTime;
                _LastDownloadedFilesize = otherStorage._LastDownloadedFilesize;
            }
        }

        /// <summary>
        /// Clears path and text but keeps status, timestamps and medium.
        /// </summary>
        public void Dispose()
        {
            Path = string.Empty;
            _Data?.Clear();
        }

        public void TransferDataFrom(CachedAssetStorage otherStorage)
        {
            // Locks this instance first and then the source, so both stay consistent during the
            // copy.
            lock (_DataLock)
            {
                lock (otherStorage._DataLock)
                {
                    InternalTransferDataFrom(otherStorage);
                }
            }
        }

        protected virtual void InternalTransferDataFrom(CachedAssetStorage otherStorage)
        {
            _Medium = otherStorage.Medium;
            _Path = otherStorage._Path;
            _LastDownloadedTime = otherStorage._LastDownloadedTime;
            _LastModifiedTime = otherStorage._LastModifiedTime;
            _LastDownloadedFilesize = otherStorage._LastDownloadedFilesize;
            _UrlFileName = otherStorage._UrlFileName;
            _StatusCodeResult = otherStorage._StatusCodeResult;

            // A source without text leaves this instance without a builder too, so Data reads as
            // empty.
            if (otherStorage._Data == null)
            {
                _Data = null;
            }
            else
            {
                Data = otherStorage.Data;
            }
        }

        #region Probation and Jail handling
        protected bool _OnProbation = false;
        protected bool _IsJailed = false;
        protected int _CurrentProbationCount = 0;

        /// <summary>
        /// The states are normal, probation and jailed. The first call starts probation at count 1,
        /// each later call adds one, and passing maxProbationCount jails the asset. For example,
        /// with 5 the sixth call without a decrement reaches 6 and jails it. Calls made while
        /// jailed do nothing.
        /// </summary>
        public void PutAssetOnProbation(int maxProbationCount)
        {
            if (!_IsJailed)
            {
                if (!_OnProbation)
                {
                    _OnProbation = true;
                    _CurrentProbationCount = 0;
                }
                if (_OnProbation)
                {
                    _CurrentProbationCount++;
                    if (_CurrentProbationCount > maxProbationCount)
                    {
                        _OnProbation = false;
                        _IsJailed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Lowers the count by one without going below zero. It never ends probation by itself;
        /// only ResetProbationAndJail clears that.
        /// </summary>
        public void DecrementProbationCount()
        {
            _CurrentProbationCount--;
            if (_CurrentProbationCount < 0)
            {
                _CurrentProbationCount = 0;
            }
        }

        public void ResetProbationAndJail()
        {
            _IsJailed = false;
            _OnProbation = false;
            _CurrentProbationCount = 0;
        }

        /// <summary>
        /// Moves a jailed asset back onto probation with a zero count, so the next failure counts 1
        /// again; it has no effect otherwise.
        /// </summary>
        public void AssetRetrievalAttempt()
        {
            if (_IsJailed)
            {
                _IsJailed = false;
                _OnProbation = true;
                _CurrentProbationCount = 0;
            }
        }

        public bool OnProbation
        {
            get
            {
                return _OnProbation;
            }
        }

        public bool IsJailed
        {
            get
            {
                return _IsJailed;
            }
        }

        public int CurrentProbationCount
        {
            get
            {
                return _CurrentProbationCount;
            }
        }
        #endregion Probation and Jail handling

        protected long _LastDownloadedFilesize = 0;
        public long LastDownloadedFilesize
        {
            get
            {
                lock (_DataLock)
                {
                    return _LastDownloadedFilesize;
                }
            }
            set
            {
                lock (_DataLock)
                {
                    _LastDownloadedFilesize = value;
                }
            }
        }

        /// <summary>
        /// Requires the same runtime type and medium, then equal path and text under
        /// invariant-culture comparison and the same ObjectData reference. Status, timestamps and
        /// size are ignored.
        /// </summary>
        public bool EqualStorage(IAssetStorage other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (other.GetType() != GetType())
            {
                return false;
            }

            if (Medium != other.Medium)
            {
                return false;
            }

            return string.Equals(Path, other.Path, StringComparison.InvariantCulture)
                && string.Equals(Data, other.Data, StringComparison.InvariantCulture) && ObjectData == other.ObjectData;
        }

        /// <summary>
        /// Besides the listed HTTP codes and the unknown-download code, any probation or jail state
        /// counts as an error, so a status of 200 during probation still returns true.
        /// </summary>
        public bool IsError()
        {
            return _StatusCodeResult == 500 || _StatusCodeResult == 404 || _StatusCodeResult == 400 ||
                    _StatusCodeResult == 408 || _StatusCodeResult == 401 || _StatusCodeResult == 503 || _StatusCodeResult == 413 ||
                    _StatusCodeResult == AssetManager.UNKNOWN_DOWNLOAD_ERROR_CODE || _OnProbation || _IsJailed;
        }
    }
}
