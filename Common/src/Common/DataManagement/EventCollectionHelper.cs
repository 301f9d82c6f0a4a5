using System;
using System.Collections.Generic;
using System.Linq;
using RENRORIX.Contracts;

namespace Common.DataManagement
{
    /// <summary>
    ///     Store event collections and file to main event watcher when something comes back true.
    ///     
    ///     So this is the main event pump.  It takes collections and returns a set of events to an appropriate handler.
    ///     
    ///     Collection Names are considered global, just like event names.
    /// </summary>
    public class EventCollectionHelper : IDisposable
    {
        /// <summary>
        /// Collection names that other code uses as keys for Add and AddResetContentCheck.
        /// </summary>
        public const string PinchAndZoomField = "PinchAndZoomField";
        public const string DurationField = "DurationField";
        public const string FontVariableField = "FontVariableField";
        public const string FilenameField = "FilenameField";
        public const string DataFormField = "DataFormField";
        public const string DataContentField = "DataContentField";
        public const string BackgroundImageField = "BackgroundImageField";
        public const string DeploymentField = "DeploymentField";

        /// <summary>
        ///     Result of a wait that timed out without any event being set
        /// </summary>
        private const Int32 WaitTimeout = System.Threading.WaitHandle.WaitTimeout;

        #region private fields

        /// <summary>
        ///     A collection of event collections to process when the update function gets called
        /// </summary>
        private List<ECHItem> _UpdateCollections;

        /// <summary>
        ///     A list of event collections that will be processed before allowing an event action to occur (automatically removed
        ///     until it's added again)
        /// </summary>
        private List<ECHItem> _ResetItemCollections;

        #endregion
        
        /// <summary>
        ///     Add an event collection to the update pump
        /// </summary>
        public void Add(String name, IMCPSystemEventCollection collection, GetEventCollectionDelegate callback)
        {
            // The lists are created lazily. Update, ResetContent and Dispose all accept a list
            // that was never created.
            if (_UpdateCollections == null)
            {
                _UpdateCollections = new List<ECHItem>();
            }

            // A name is removed from the reset list first, so a given name is pumped by only one
            // of the two lists at a time.
            RemoveResetContentCheck(name);
            // Re-adding an existing name replaces its collection and callback in place and keeps
            // its position in the pump order.
            ECHItem item = _UpdateCollections.FirstOrDefault(a => a.Name.Equals(name));
            if (item != null)
            {
                item.Collection = collection;
                item.OnCallback = callback;
            }
            else
            {
                _UpdateCollections.Add(new ECHItem(name, collection, callback));
            }
        }

        /// <summary>
        ///     Remove an event collection from the pump
        /// </summary>
        public void Remove(String name)
        {
            if (_UpdateCollections != null)
            {
                ECHItem item = _UpdateCollections.FirstOrDefault(a => a.Name.Equals(name));
                if (item != null)
                {
                    // The item is taken out of the list before it is disposed. Its Name becomes
                    // null, and the Name.Equals lookups would throw if it stayed in the list.
                    _UpdateCollections.Remove(item);
                    item.Dispose();
                }
            }
        }

        /// <summary>
        ///     Add an event collection to the Reset content check to stop sending events of the same type until a reset has been done
        /// </summary>
        public void AddResetContentCheck(String name, IMCPSystemEventCollection collection, GetEventCollectionDelegate callback)
        {
            if (_ResetItemCollections == null)
            {
                _ResetItemCollections = new List<ECHItem>();
            }

            // This mirrors Add: a name moved to the reset list stops being pumped by Update until
            // Add is called again.
            Remove(name);
            ECHItem item = _ResetItemCollections.FirstOrDefault(a => a.Name.Equals(name));
            if (item != null)
            {
                item.Collection = collection;
                item.OnCallback = callback;
            }
            else
            {
                _ResetItemCollections.Add(new ECHItem(name, collection, callback));
            }
        }

        /// <summary>
        ///     Remove an event collection from the item pump
        /// </summary>
        public void RemoveResetContentCheck(String name)
        {
            if (_ResetItemCollections != null)
            {
                ECHItem item = _ResetItemCollections.FirstOrDefault(a => a.Name.Equals(name));
                if (item != null)
                {
                    _ResetItemCollections.Remove(item);
                    item.Dispose();
                }
            }
        }

        /// <summary>
        ///     Check all our 'hot' collections for any events that have occurred and generate those events to the handler
        /// </summary>
        public void Update()
        {
            if (_UpdateCollections != null && _UpdateCollections.Any())
            {
                foreach (ECHItem item in _UpdateCollections)
                {
                    // WaitAny(0) polls without blocking. Any result other than the timeout code
                    // means at least one event in the collection is set.
                    if (item.Collection.WaitAny(0) != WaitTimeout)
                    {
                        // The callback runs before ResetAll, so the handler can still see which
                        // events fired. Callbacks must not Add or Remove names during this loop,
                        // because changing the list inside the foreach throws.
                        item.OnCallback?.Invoke(item.Collection);
                        // All events are reset after handling, so one firing is delivered once
                        // rather than on every later Update.
                        item.Collection.ResetAll();
                    }
                }
            }
        }

        /// <summary>
        ///     Check all our 'hot' reset collections for any events that have occurred and reset events in the handler
        /// </summary>
        public void ResetContent()
        {
            if (_ResetItemCollections != null && _ResetItemCollections.Any())
            {
                foreach (var item in _ResetItemCollections)
                {
                    // This uses the same poll, deliver and reset order as Update, but over the
                    // reset-check list. It runs only when ResetContent is called.
                    if (item.Collection.WaitAny(0) != WaitTimeout)
                    {
                        item.OnCallback?.Invoke(item.Collection);
                        item.Collection.ResetAll();
                    }
                }
            }
        }

        /// <summary>
        ///     Dispose the event helper
        /// </summary>
        public void Dispose()
        {
            if (_UpdateCollections != null && _UpdateCollections.Any())
            {
                foreach (ECHItem item in _UpdateCollections)
                {
                    // Each item drops its references before the list is cleared. The helper can
                    // still be used afterwards, because Add recreates entries.
                    item.Dispose();
                }
                if (_UpdateCollections != null)
                {
                    _UpdateCollections.Clear();
                }
            }
            if (_ResetItemCollections != null && _ResetItemCollections.Any())
            {
                foreach (var item in _ResetItemCollections)
                {
                    item.Dispose();
                }
                if (_ResetItemCollections != null)
                {
                    _ResetItemCollections.Clear();
                }
            }
        }


        /// <summary>
        ///     get the name of a passed in event collection from collections
        /// </summary>
        public String GetNameOfCollection(IMCPSystemEventCollection collection)
        {
            String result = String.Empty;
            Boolean continueLooking = true;
            if (collection != null)
            {
                if (_UpdateCollections != null && _UpdateCollections.Any())
                {
                    Int32 val = -1;
                    // Collections are matched by reference. The update list is searched first, so
                    // if the same collection is in both lists, the update name wins.
                    if ((val = _UpdateCollections.FindIndex(a => a.Collection == collection)) >= 0)
                    {
                        result = _UpdateCollections[val].Name;
                        continueLooking = false;
                    }
                }
                if (continueLooking && _ResetItemCollections != null && _ResetItemCollections.Any())
                {
                    Int32 val = -1;
                    if ((val = _ResetItemCollections.FindIndex(a => a.Collection == collection)) >= 0)
                    {
                        result = _ResetItemCollections[val].Name;
                        continueLooking = false;
                    }
                }
            }
            // Returns an empty string when the collection is null or not registered in either
            // list.
            return result;
        }

        /// <summary>
        ///     Item to store the event collection and associated context information in eventually some coherent way
        /// </summary>
        protected class ECHItem
        {
            /// <summary>
            ///     The actual collection object we are monitoring for events from
            /// </summary>
            public IMCPSystemEventCollection Collection;

            /// <summary>
            ///     What happens in the event the event action is processed and needs to be read
            /// </summary>
            public GetEventCollectionDelegate OnCallback;

            /// <summary>
            ///     Name of the collection
            /// </summary>
            public String Name;

            /// <summary>
            ///     Constructor
            /// </summary>
            public ECHItem(String name, IMCPSystemEventCollection collection, GetEventCollectionDelegate callback)
            {
                Name = name;
                Collection = collection;
                OnCallback = callback;
            }

            /// <summary>
            ///     Dispose, release the references held by the item
            /// </summary>
            internal void Dispose()
            {
                // The item's references are nulled so a stale holder can no longer reach the
                // collection or callback. The item must already be out of its list.
                Name = null;
                Collection = null;
                OnCallback = null;
            }
        }

        /// <summary>
        ///     How involved do we get with the reading and resetting our collection?
        /// </summary>
        public delegate void GetEventCollectionDelegate(IMCPSystemEventCollection collection);
    }
}
