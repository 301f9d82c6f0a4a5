/*
 * Keeps one shared, process-wide store of named cache items, reached through CreateInstance
 * because the constructor is protected. Items are stored, fetched and marked inactive by name, and
 * Maintenance later removes and disposes those whose Done flag is set. Every operation takes the
 * same lock around the concurrent dictionary, so a lookup followed by a change, as in ReleaseData,
 * happens as one step.
 */
using System.Linq;
using System.Collections.Concurrent;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload
{
    public class CacheDataManager : ICacheDataManager
    {
        private static CacheDataManager _sCacheDataManager = null;

        public static CacheDataManager CreateInstance()
        {
            if (_sCacheDataManager == null)
            {
                _sCacheDataManager = new CacheDataManager();
            }
            return _sCacheDataManager;
        }
        protected CacheDataManager()
        {
        }

        #region ICacheDataManager Members

        protected object _LockObject = new object();
        protected readonly ConcurrentDictionary<string, ICacheDataItem> _DataItems = new ConcurrentDictionary<string, ICacheDataItem>();

        public bool StoreData(string name, ICacheDataItem data)
        {
            lock (_LockObject)
            {
                // Storing under an existing name replaces the old item without disposing it, and
                // the result is always true.
                _DataItems.AddOrUpdate(name, data, (key, oldValue) => data);
                return true;
            }
        }

        public T RetrieveData<T>(string name)
            where T : class
        {
            // Yields null both when the name is absent and when the stored item is not a T.
            return RetrieveData(name) as T;
        }

        public ICacheDataItem RetrieveData(string name)
        {
            lock (_LockObject)
            {
                ICacheDataItem data;
                _DataItems.TryGetValue(name, out data);
                return data;
            }
        }

        public void ReleaseData(string name)
        {
            lock (_LockObject)
            {
                // Re-enters the lock already held here; C# monitors are reentrant, so this does
                // not block.
                ICacheDataItem item = RetrieveData(name);
                if (item != null)
                {
                    item.Active = false;
                }
            }
        }

        /// <summary>
        /// Run through the data items and remove and dispose any item that is done
        /// </summary>
        public void Maintenance()
        {
            lock (_LockObject)
            {
                // Iterates over a snapshot so that entries can be removed from the dictionary
                // inside the loop.
                var itemsToRemove = _DataItems.ToArray();
                foreach (var pair in itemsToRemove)
                {
                    ICacheDataItem item;
                    if (pair.Value.Done)
                    {
                        bool removeResult = _DataItems.TryRemove(pair.Key, out item);
                        if (removeResult && item != null)
                        {
                            item.Dispose();
                            item = null;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
