/*
 * Stores IDSItem entries by name under a single lock. A lookup that misses can fall back through a
 * chain of parent stores, while adds and removals only touch this store.
 */
using System.Collections.Generic;
using System.Linq;
using RENRORIX.Contracts;

namespace RENRORIX
{
    public class DataStore : IDataStore
    {
        protected DataStore _ParentDataStore;
        protected object _Lock = new object();

        public DataStore(DataStore parentDataStore)
        {
            _ParentDataStore = parentDataStore;
        }

        protected Dictionary<string, IDSItem> _DSList = new Dictionary<string, IDSItem>();

        /// <summary>
        /// Returns false instead of throwing when Dictionary.Add rejects the name, such as a
        /// duplicate or null key. The ref item is never reassigned.
        /// </summary>
        public bool AddItem(string itemName, ref IDSItem item)
        {
            bool success = true;
            lock (_Lock)
            {
                try
                {
                    _DSList.Add(itemName, item);
                }
                catch
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// doNotRecurse only stops the step to the parent. The parent is always searched with
        /// recursion on, and it takes its own lock while this one is held.
        /// </summary>
        public bool GetItem(string itemName, out IDSItem item, bool doNotRecurse = false)
        {
            bool success = false;
            lock (_Lock)
            {
                success = _DSList.TryGetValue(itemName, out item);
                if (!success && !doNotRecurse && _ParentDataStore != null)
                {
                    success = _ParentDataStore.GetItem(itemName, out item, false);
                }
            }
            return success;
        }

        public bool RemoveItem(string itemName)
        {
            lock (_Lock)
            {
                return _DSList.Remove(itemName);
            }
        }

        /// <summary>
        /// Returns how many entries were cleared. Parent stores are left untouched.
        /// </summary>
        public int RemoveAll()
        {
            lock (_Lock)
            {
                int returnValue = _DSList.Count();
                _DSList.Clear();
                return returnValue;
            }
        }
    }
}
