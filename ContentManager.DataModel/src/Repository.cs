using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using ContentManager.Util;
using static global::Logging;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Non-generic version of Repository.
    /// </summary>
    public abstract class Repository
    {
        /// <summary>
        /// Items are keyed by UniqueId, so each id appears at most once; the concurrent dictionary
        /// makes single reads and writes thread-safe, but check-then-act sequences below are not
        /// atomic.
        /// </summary>
        protected IDictionary<Guid, ILevel> _items = new ConcurrentDictionary<Guid, ILevel>();

        /// <summary>
        /// Adds an item to the repository.
        /// Returns true when successful.
        /// </summary>
        /// <param name="item">
        /// Item to add.
        /// </param>
        public bool AddItem(ILevel item)
        {
            bool added = false;

            if (item != null)
            {
                // An existing id is never overwritten here; a duplicate returns false and leaves
                // the stored item in place. Use ReplaceItem to overwrite.
                added = !_items.ContainsKey(item.UniqueId);
                if (added)
                    _items[item.UniqueId] = item;
            }

            return added;
        }

        /// <summary>
        /// Clear the contents of the repository.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Determines whether the repository contains an item.
        /// </summary>
        /// <param name="item">
        /// Item to inquire about.
        /// </param>
        public bool Contains(ILevel item)
        {
            bool found = false;

            if (item != null)
                found = _items.ContainsKey(item.UniqueId);

            return found;
        }

        /// <summary>
        /// Deletes an item from the repository.
        /// Returns true when successful.
        /// </summary>
        /// <param name="item">
        /// Item to delete.
        /// </param>
        public bool DeleteItem(ILevel item)
        {
            bool removed = false;

            // Removal is by id only, so any object with the same UniqueId removes the stored
            // entry, even if it is a different instance.
            if (item != null)
                removed = _items.Remove(item.UniqueId);

            return removed;
        }

        /// <summary>
        /// Finds a descendent of repository content item.
        /// </summary>
        /// <param name="id">
        /// Unique Id to search for.
        /// </param>
        /// <remarks>
        /// Useful for immutable ids like RenderBehaviours and EventDestinations.
        /// </remarks>
        public ILevel FindDescendent(Guid id)
        {
            ILevel val = null;
            // Only descendants are searched; a top-level item whose own id matches is not returned
            // by this method. Use Find for top-level ids.
            foreach (ILevel item in _items.Values)
            {
                val = FindDescendentInNodes(id, item);
                if (val != null)
                    break;
            }

            return val;
        }

        /// <summary>
        /// Loads items from a collection into this collection.
        /// </summary>
        /// <param name="items">
        /// Items to add from.
        /// </param>
        public void LoadItems(IEnumerable<ILevel> items)
        {
            // The old contents are discarded first, so a null collection leaves the repository
            // empty; duplicate ids in the input keep the last one seen.
            _items.Clear();
            if (items != null)
                foreach (ILevel item in items)
                    _items[item.UniqueId] = item;
        }

        /// <summary>
        /// Replaces an entry in the repository.
        /// Returns true if the item was replaced.
        /// </summary>
        /// <param name="item">
        /// Item to add.
        /// </param>
        public bool ReplaceItem(ILevel item)
        {
            bool added = false;

            if (item != null)
            {
                // The result reports whether an entry already existed, but the item is stored
                // either way, so false means it was added, not rejected.
                added = _items.ContainsKey(item.UniqueId);
                _items[item.UniqueId] = item;
            }

            return added;
        }

        /// <summary>
        /// Updates an item in the repository
        /// </summary>
        /// <param name="item">
        /// Source of new values.
        /// </param>
        public bool UpdateItem(ILevel item)
        {
            ILevel updateItem = null;
            bool updated = false;

            if (item != null)
            {
                updated = _items.TryGetValue(item.UniqueId, out updateItem);
                // The stored instance is updated in place rather than swapped, so references held
                // elsewhere see the new values.
                if (updated)
                    updateItem.Assign(item);
            }

            return updated;
        }
 
        /// <summary>
        /// Searches the nodes exposed by a parent item for match.
        /// </summary>
        /// <param name="id">
        /// Guid to match
        /// </param>
        /// <param name="parent">
        /// Parent to start at.
        /// </param>
        /// <returns>
        /// Null if not found.
        /// </returns>
        private ILevel FindDescendentInNodes(Guid id, ILevel parent)
        {
            ILevel val = null;
            if (parent != null)
            {
                foreach (ILevel item in parent.Nodes)
                {
                    // Depth-first search: a node's own id is tested before its subtree, and the
                    // first match found ends the walk.
                    if (item.UniqueId == id)
                    {
                        val = item;
                        break;
                    }
                    else
                    {
                        val = FindDescendentInNodes(id, item);
                        if (val != null)
                            break;
                    }
                }
            }

            return val;
        }
    }

    /// <summary>
    /// A repository that contains many items of the same type.
    /// </summary>
    /// <remarks>
    /// The repository will generally contain editor-specific container
    /// items.  As such, the Id (unique identifier) will be locally
    /// generated. Collections of reusable items that would appear inside
    /// a schedule need to be managed by classes specific to their context.
    /// </remarks>
    public class Repository<T> : Repository where T : ExternallyReferencedLevel
    {
        /// <summary>
        /// Finds an item in the repository based on Id.
        /// </summary>
        /// <param name="id">
        /// Id to match.
        /// </param>
        public T Find(Guid id)
        {
            ILevel val;
            _items.TryGetValue(id, out val);
            // Returns null when the id is absent, since the out value is left null; an item of
            // another ILevel type throws on the cast.
            return (T)val;
        }

        /// <summary>
        /// Iterates through items in the collection.
        /// </summary>
        public IEnumerable<T> Items
        {
            get
            {
                // The cast is lazy, so an item that is not a T throws only when enumeration
                // reaches it.
                return _items.Values.Cast<T>();
            }
        }

        /// <summary>
        /// Generates a unique Id for an item and any of its descendants.
        /// </summary>
        /// <param name="item">
        /// Item to generate an Id for.
        /// </param>
        /// <param name="idMapping">
        /// MapComponentsStatic to old ids to maintain relationships.
        /// Can be null to ignore relationships.
        /// </param>
        /// <param name="dataHelper">
        /// Data lookup helper used to find candidate feeds on the system.
        /// </param>
        /// <remarks>
        /// Repository object is definitely a dirty editor-only service. Using the
        /// dataHelper is a hack. So be it.
        /// </remarks>
        public void GenerateUniqueId(T item, IDictionary<Guid, Guid> idMapping,
            IDataLookupHelper dataHelper)
        {
            Guid oldId = item.UniqueId;
            // The old id must be read before regeneration, because afterwards the item no longer
            // maps back to its old key.
            item.GenerateUniqueIds(idMapping, dataHelper);
            // Rekeying removes the old key and then adds the new one; Add throws if the new id is
            // already stored.
            _items.Remove(oldId);
            _items.Add(item.UniqueId, item);
        }
    }
}
