using System;
using System.Collections.Concurrent;
using System.Linq;
using RENRORIX.Contracts;

namespace RENRORIX.ScriptEngineLib
{
    /// <summary>
    /// Script Create Objects is the primary data structure for the engine. 
    /// It holds all of the dynamic objects that are either lazy loaded or accessed via commands.
    /// </summary>
    public class ScriptCreateObjects : IDisposable
    {
        #region Enums

        /// <summary>
        /// Named values for the alterCmd argument of LookupItem.
        /// </summary>
        public const bool AlterItemLookup = true;

        public const bool NormalItemLookup = false;

        #endregion enums

        #region Data Members

        private readonly ConcurrentDictionary<string, IContentItem> _ContentItemLookupList;
        private bool _RegionRevvedFlag;
        public readonly ConcurrentDictionary<string, RegionStack> _RegionStackList;
        private RegionStack _ParentRegionStack;

        private bool _OneRegionHadAnItem;
        private bool _RegionRunning = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptCreateObjects"/> class.
        /// </summary>
        /// <param name="parentRegionStack">The parent region stack.</param>
        public ScriptCreateObjects(RegionStack parentRegionStack)
        {
            _ParentRegionStack = parentRegionStack;
            _ContentItemLookupList = new ConcurrentDictionary<string, IContentItem>();
            _RegionStackList = new ConcurrentDictionary<string, RegionStack>();
        }
        #endregion

        #region Look up Association functions

        /// <summary>
        /// Lookups the item by name.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <param name="alterCmd">if set to <c>true</c> [alter CMD].</param>
        /// <returns></returns>
        public IContentItem LookupItem(string name, bool alterCmd = false)
        {
            IContentItem item = null;
            if (!string.IsNullOrEmpty(name))
            {
                // The name is upper-cased before the lookup.
                if (!_ContentItemLookupList.TryGetValue(name.ToUpper(), out item))
                {
                    // The parent panel can be found by its own name only when alterCmd is set and
                    // no listed item matched. It is compared without regard to case.
                    if (alterCmd && _ParentRegionStack.ParentPanel != null)
                    {
                        if (!string.IsNullOrEmpty(_ParentRegionStack.ParentPanel.Name) && name.Equals(_ParentRegionStack.ParentPanel.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            item = _ParentRegionStack.ParentPanel;
                        }
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Content item name added.
        /// </summary>
        /// <param name="obj">The iContentItem instance</param>
        public void ContentItemNameAdded(IContentItem obj)
        {
            if (obj != null)
            {
                if (!string.IsNullOrEmpty(obj.Name))
                {
                    IContentItem lookupObj;
                    // A name can be registered only once. A second item with the same name throws
                    // instead of replacing the first.
                    if (!_ContentItemLookupList.TryGetValue(obj.Name, out lookupObj))
                    {
                        _ContentItemLookupList.TryAdd(obj.Name, obj);
                    }
                    else
                    {
                        throw new Exception(string.Format("IContentItem with the name: {0} already exists.", obj.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Content item name removed.
        /// </summary>
        /// <param name="obj">The iContentItem instance</param>
        public void ContentItemNameRemoved(IContentItem obj)
        {
            if (obj != null)
            {
                if (!string.IsNullOrEmpty(obj.Name))
                {
                    IContentItem lookupObj;
                    if (_ContentItemLookupList.TryGetValue(obj.Name, out lookupObj))
                    {
                        // Removes the entry only if it belongs to this same instance, so another
                        // item registered under the name is left in place.
                        if (lookupObj == obj)
                        {
                            IContentItem removedItem;
                            _ContentItemLookupList.TryRemove(obj.Name, out removedItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lookups the panel.
        /// </summary>
        /// <param name="name">The name of the panel.</param>
        /// <returns></returns>
        public IContentItem LookupPanel(string name)
        {
            IContentItem panel = _ParentRegionStack.ParentPanel;
            // Null names, empty names and one-character names all resolve to the parent panel. The
            // parent panel is also used when the named item is missing or is not a panel.
            if (name != null && name.Length > 1)
            {
                IContentItem temp = LookupItem(name);
                if (temp != null  && temp.IsPanelItem())
                {
                    panel = temp;
                }
                else
                {
                    // The parent panel's Name, when there is a parent panel, is read for the
                    // message.
                    _ParentRegionStack.Log.DebugFormat("Could not find panel \"{0}\" so use \"{1}\" as parent.", name, _ParentRegionStack.ParentPanel != null ? _ParentRegionStack.ParentPanel.Name : null);
                }
            }

            return panel;
        }

        /// <summary>
        /// Alls the region run once.
        /// </summary>
        /// <returns></returns>
        public bool AllRegionRunOnce()
        {
            // A stopped instance reports every region as done. With no regions, All also returns
            // true.
            return !(_RegionRunning) || _RegionStackList.All(regionStack => regionStack.Value.RunOnceDone);
        }
        #endregion  // Look up associations.

        #region destroy content time

        /// <summary>
        /// Destroys the content item.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        public void DestroyContentItem(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                IContentItem item = LookupItem(name);
                if (item != null)
                {
                    DestroyContentItem(item);
                }
            }
        }

        /// <summary>
        /// Destroy the content item.
        /// </summary>
        /// <param name="item"></param>
        protected void DestroyContentItem(IContentItem item)
        {
            if (item != null)
            {
                ContentItemNameRemoved(item);
                item.Dispose();
            }
        }
        #endregion  

        #region Region Lookups
        /// <summary>
        /// Lookups the region.
        /// </summary>
        /// <returns></returns>
        public RegionStack LookupRegion(string name)
        {
            RegionStack rv = null;
            if (!string.IsNullOrEmpty(name))
            {
                _RegionStackList.TryGetValue(name.ToUpper(), out rv);
            }

            return rv;
        }

        /// <summary>
        /// Lookups the name of the stackby command.
        /// </summary>
        /// <returns></returns>
        public RegionStack LookupStackbyCommandName(string name, int templateIndex)
        {
            // ToArray takes a snapshot, so regions added or removed during the search do not
            // affect it. The first match wins.
            return _RegionStackList.Values.ToArray().FirstOrDefault(r => r.EqualsCommandName(name, templateIndex));
        }

        /// <summary>
        /// Regions the name added.
        /// </summary>
        internal void RegionNameAdded(RegionStack obj)
        {
            if (obj != null && !string.IsNullOrEmpty(obj._Region.Name))
            {
                // Clearing the flag makes AreObjectsRevvedUp check every region again, including
                // the new one.
                _RegionRevvedFlag = false;
                RegionStack rv;
                if (!_RegionStackList.TryGetValue(obj._Region.Name, out rv))
                {
                    _RegionStackList.TryAdd(obj._Region.Name, obj);
                }
                else
                {
                    // A duplicate region name throws, and the region already registered is kept.
                    throw new Exception(string.Format("???? RegionStack with the name: {0} already exists.", obj._Region.Name));
                }
            }
        }

        /// <summary>
        /// Region name removed.
        /// </summary>
        internal void RegionRemoved(RegionStack obj)
        {
            if (!string.IsNullOrEmpty(obj != null ? obj._Region.Name : null))
            {
                RegionStack rv;
                _RegionStackList.TryRemove(obj._Region.Name, out rv);
                // Clears the cached result so AnyRegionPlayedItem checks the remaining regions
                // again.
                _OneRegionHadAnItem = false;
            }
        }
        #endregion  // Region Lookups

        #region process event

        /// <summary>
        /// Processes the event.
        /// </summary>
        internal void ProcessEvent(ScriptEventHelper eventData)
        {
            foreach (var region in _RegionStackList)
            {
                region.Value.ProcessEvent(eventData);
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Clears the lookups and releases the parent region stack.
        /// </summary>
        public void Dispose()
        {

            // Only the lookups are cleared. The items and region stacks themselves are not
            // disposed here.
            if (_ContentItemLookupList.Any())
            {
                _ContentItemLookupList.Clear();
            }
            if (_RegionStackList.Any())
            {
                _RegionStackList.Clear();
            }

            // After this, LookupPanel and alterCmd lookups would dereference a null parent.
            _ParentRegionStack = null;

        }
        #endregion

        #region Update functions

        /// <summary>
        /// Evals the child qualifications.
        /// This is called once each frame to determine each object's qualifications.
        /// </summary>
        public void EvalChildQualifications()
        {
            foreach (var item in _RegionStackList)
            {
                item.Value.EvalutateQualifications();
            }
        }

        /// <summary>
        /// Determines whether all object managed within this instance have been revved up.
        /// </summary>
        /// <returns></returns>
        public bool AreObjectsRevvedUp()
        {
            // The result is latched. Once it is true, nothing is rechecked until RegionNameAdded
            // clears the flag.
            if (!_RegionRevvedFlag)
            {
                _RegionRevvedFlag = true;
                // Stops at the first region that is not revved up. Content items are checked only
                // after every region passes.
                foreach (var item in _RegionStackList)
                {
                    _RegionRevvedFlag = item.Value.IsRevvedUp();
                    if (!_RegionRevvedFlag)
                    {
                        break;
                    }
                }

                // once all regions are revved up, check the content items.
                if (_RegionRevvedFlag)
                {
                    foreach (var item in _ContentItemLookupList)
                    {
                        // An empty item list leaves the flag true, as does an empty region list.
                        _RegionRevvedFlag = item.Value.IsStarteddUp();
                        if (!_RegionRevvedFlag)
                        {
                            break;
                        }
                    }
                }
            }
            return _RegionRevvedFlag;
        }

        /// <summary>
        /// Anies the region played item.
        /// </summary>
        /// <returns></returns>
        public bool AnyRegionPlayedItem()
        {
            if (!_OneRegionHadAnItem)
            {
                // Latches true after the first region with a playable item. It is reset only by
                // ChildSignaledNoMoreItems or RegionRemoved.
                _OneRegionHadAnItem = _RegionStackList.Any(regionStack => regionStack.Value.AnyItemPlayable());
            }

            return _OneRegionHadAnItem;
        }

        /// <summary>
        /// Children signaled no more items.
        /// </summary>
        public void ChildSignaledNoMoreItems()
        {
            _OneRegionHadAnItem = false;
        }

        /// <summary>
        /// Alls the regions had time to played item.
        /// </summary>
        /// <returns></returns>
        public bool AllRegionsHadTimeToPlayedItem()
        {
            // No regions counts as all regions having had time to play.
            return !_RegionStackList.Any() || _RegionStackList.All(regionStack => regionStack.Value.HadTimeToPlayItems());
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            _RegionRunning = true;
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            _RegionRunning = false;
        }
        #endregion //  Update functions
    }
}
