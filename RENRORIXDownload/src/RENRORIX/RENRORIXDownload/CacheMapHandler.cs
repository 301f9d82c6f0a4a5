using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CommonShared;
using ContentManager.DataModel;
using ContentManager.Util;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload.Assets;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// Keeps the cache map (CacheMap.xml in the asset cache folder): one entry per downloaded file
    /// that may be reused after a restart. Changes only signal a save; the asset thread writes the
    /// file when the signal event fires.
    /// </summary>
    public class CacheMapHandler : IDisposable
    {
        public const string DefaultCacheMapFileName = "CacheMap.xml";

        private readonly object _Lock = new object();
        private readonly AutoResetEvent _SaveSignal = new AutoResetEvent(false);
        private readonly string _CacheFolder;
        private bool _Disposed;

        /// <summary>
        /// Path of the cache map file last loaded.
        /// </summary>
        public static string CacheMapFile { get; private set; }

        public CacheMap CacheMapInstance { get; private set; }

        private CacheMapHandler(string cacheFolder, CacheMap map)
        {
            _CacheFolder = cacheFolder;
            CacheMapInstance = map ?? new CacheMap();
        }

        /// <summary>
        /// Reads the cache map of the given folder; a missing or unreadable map gives an empty one.
        /// A null file name means CacheMap.xml.
        /// </summary>
        public static CacheMapHandler LoadCacheMap(string assetCacheFolder, string cacheMapFileName)
        {
            CacheMapFile = Path.Combine(assetCacheFolder ?? string.Empty, cacheMapFileName ?? DefaultCacheMapFileName);
            CacheMap map = null;
            try
            {
                if (File.Exists(CacheMapFile))
                {
                    map = XmlSerializerUtil.FromFile<CacheMap>(CacheMapFile, SerializerBuilder.GetSerializer(typeof(CacheMap), "CacheMap"));
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Error($"Could not read the cache map {CacheMapFile}.", e);
                map = null;
            }
            return new CacheMapHandler(assetCacheFolder, map);
        }

        /// <summary>
        /// Signalled when the map has changed and should be saved.
        /// </summary>
        public WaitHandle GetSignalEvent()
        {
            return _SaveSignal;
        }

        public void SignalSave()
        {
            if (!_Disposed)
                _SaveSignal.Set();
        }

        public void SaveCacheMap()
        {
            if (string.IsNullOrEmpty(CacheMapFile))
                return;
            try
            {
                CacheMap copy;
                lock (_Lock)
                {
                    copy = new CacheMap { FileList = new List<CacheMapFileEntry>(CacheMapInstance.FileList) };
                }
                XmlSerializerUtil.ToFile(copy, CacheMapFile, SerializerBuilder.GetSerializer(typeof(CacheMap), "CacheMap"));
            }
            catch (Exception e)
            {
                Logging.Logger.Error($"Could not save the cache map {CacheMapFile}.", e);
            }
        }

        /// <summary>
        /// Records the asset's current file and download state under its lookup key.
        /// </summary>
        public void UpdateCachedMap(CachedAsset asset)
        {
            AssetStorage storage = asset?.SaveAssetStorage;
            AssetUrl url = asset?.SaveUrlData;
            if (storage == null || url == null || string.IsNullOrEmpty(storage.Path))
                return;

            string cachedFilename = NameInCacheFolder(storage.Path);
            lock (_Lock)
            {
                // An asset found again under another key (the same address written another way)
                // keeps the entry of its file, now under that key.
                CacheMapFileEntry entry = FindEntry(asset.SaveKey)
                    ?? CacheMapInstance.FileList.FirstOrDefault(e => string.Equals(e.CachedFilename, cachedFilename, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    entry = new CacheMapFileEntry();
                    CacheMapInstance.FileList.Add(entry);
                }
                entry.KeyLookup = asset.SaveKey;
                entry.Demeanor = asset._Demeanor?.GetType().Name;
                entry.CachedFilename = cachedFilename;
                entry.StatusCode = storage.StatusCode;
                entry.LastDownloadedTime = storage.LastDownloadedTime;
                entry.LastModifiedTime = storage.LastModifiedTime;
                entry.LastDownloadedFilesize = storage.LastDownloadedFilesize;
                entry.LastReleaseTime = storage.LastReleaseTime;
                entry.UrlFileName = storage.ContentDispositionFileName;
                entry.UpdateInterval = url.UpdateInterval;
                entry.Url = url.Url;
                entry.AdditionalResource = url.IsResource;
                entry.Retrieval = url.Retrieval;
            }
            SignalSave();
        }

        public void Remove(CachedAsset asset)
        {
            if (asset == null)
                return;
            lock (_Lock)
            {
                CacheMapFileEntry entry = FindEntry(asset.SaveKey);
                if (entry == null)
                    return;
                CacheMapInstance.FileList.Remove(entry);
            }
            SignalSave();
        }

        public void Remove(CacheMapFileEntry entry)
        {
            bool removed;
            lock (_Lock)
            {
                removed = CacheMapInstance.FileList.Remove(entry);
            }
            if (removed)
                SignalSave();
        }

        /// <summary>
        /// The bare file names of the files the map names, so cache cleanup keeps them.
        /// </summary>
        public List<string> GetNamesOfCachedFiles()
        {
            lock (_Lock)
            {
                return CacheMapInstance.FileList
                    .Where(entry => !string.IsNullOrEmpty(entry.CachedFilename))
                    .Select(entry => Path.GetFileName(entry.CachedFilename))
                    .ToList();
            }
        }

        /// <summary>
        /// Copies the release time of a storage that is no longer in use into the entries that
        /// name its file.
        /// </summary>
        public void RefreshStorageParams(AssetStorage storage)
        {
            if (string.IsNullOrEmpty(storage?.Path))
                return;
            bool changed = false;
            string name = NameInCacheFolder(storage.Path);
            lock (_Lock)
            {
                foreach (CacheMapFileEntry entry in CacheMapInstance.FileList)
                {
                    if (string.Equals(entry.CachedFilename, name, StringComparison.OrdinalIgnoreCase) &&
                        entry.LastReleaseTime != storage.LastReleaseTime)
                    {
                        entry.LastReleaseTime = storage.LastReleaseTime;
                        changed = true;
                    }
                }
            }
            if (changed)
                SignalSave();
        }

        /// <summary>
        /// A file storage for the entry's cached file, or null when the entry names no file.
        /// </summary>
        public static AssetStorage CreateStorageFromParams(CacheMapFileEntry entry)
        {
            if (string.IsNullOrEmpty(entry?.CachedFilename))
                return null;
            return new AssetStorage(AssetStorageMedium.File, entry.LastReleaseTime)
            {
                Path = Path.Combine(AssetManager.AssetCacheFolder ?? string.Empty, entry.CachedFilename),
                StatusCode = entry.StatusCode,
                LastDownloadedTime = entry.LastDownloadedTime,
                LastModifiedTime = entry.LastModifiedTime,
                LastDownloadedFilesize = entry.LastDownloadedFilesize,
                ContentDispositionFileName = entry.UrlFileName
            };
        }

        /// <summary>
        /// The asset address the entry was downloaded from. The entry takes the address as read
        /// back and the lookup key the asset list files it under.
        /// </summary>
        public static IAssetUrl CreateAssetFromParamsAndUpdateEntryUrl(CacheMapFileEntry entry)
        {
            var url = new AssetUrl();
            url.UpdatedUrl(entry.Url ?? new DynamicUrl(DeploymentBehavior.Download));
            url.UpdateIntervalString = entry.UpdateInterval.ToString();
            url.IsResource = entry.AdditionalResource;
            url.Retrieval = entry.Retrieval;

            entry.Url = url.Url;
            entry.KeyLookup = CreateFastLookupKey(url, DemeanorFactory.Create(null, url));
            return url;
        }

        /// <summary>
        /// Key of an asset in the asset list and the cache map: the behaviour and the full address.
        /// </summary>
        public static string CreateFastLookupKey(AssetUrl url, IAssetDemeanor demeanor)
        {
            return $"{demeanor?.GetType().Name}|{url?.DynamicUrlString}";
        }

        private CacheMapFileEntry FindEntry(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            return CacheMapInstance.FileList.FirstOrDefault(entry => entry.KeyLookup == key);
        }

        /// <summary>
        /// Files in the asset cache folder are named without the folder, others keep their path.
        /// </summary>
        private string NameInCacheFolder(string path)
        {
            if (!string.IsNullOrEmpty(_CacheFolder))
            {
                string folder = Path.GetFullPath(_CacheFolder);
                string directory = Path.GetDirectoryName(Path.GetFullPath(path));
                if (string.Equals(folder.TrimEnd(Path.DirectorySeparatorChar), directory?.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    return Path.GetFileName(path);
            }
            return path;
        }

        public void Dispose()
        {
            if (_Disposed)
                return;
            _Disposed = true;
            _SaveSignal.Dispose();
        }
    }
}
