/*
 * Serves as the abstract base for nodes in a tree of content objects. Each node carries an
 * identity (a unique GUID, a database id, a row version and a token), a name capped at
 * MaxNameLength and a parent link that keeps ParentId in step. Most tracking members are virtual
 * defaults that report new, dirty and tracked and ignore their setters, so derived types supply
 * real persistence state. Cloning goes through CloneImpl: it builds a fresh instance of the
 * runtime type, copies ids only for a plain Clone and calls Assign, while the Clone helpers pass
 * the same independent flag and id map into nested BaseLevel values. The collection helpers set
 * the parent, change the list and then route through MarkChangedForAdd, MarkChangedForDelete or
 * MarkChanged, and IterateLevels and IterateDependentPersistentItems walk the tree in preorder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using log4net;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public abstract class BaseLevel : ILevel, IAssignable, ICloneable
    {
        /// <summary>
        /// CloneImpl creates copies with Activator.CreateInstance(GetType()), so every derived type
        /// needs a public parameterless constructor like this one.
        /// </summary>
        public BaseLevel()
        {
        }

        protected BaseLevel(string name)
        {
            _name = name;
        }

        [XmlIgnore]
        public virtual long DatabaseId
        {
            get
            {
                return _databaseId;
            }
            set
            {
                _databaseId = value;
            }
        }

        public virtual int RowVersion
        {
            get
            {
                return _rowVersion;
            }
            set
            {
                _rowVersion = value;
            }
        }

        public virtual long RowToken
        {
            get
            {
                return _rowToken;
            }
            set
            {
                _rowToken = value;
            }
        }

        [XmlIgnore]
        public virtual bool ChangeTrackingEnabled
        {
            // Always reports true here and the setter ignores its value; MarkChangedForAdd,
            // MarkChangedForMove and ReplaceListItems copy this value onto child items.
            get
            {
                return true;
            }
            set
            {
                // noops, but some derived classes need to do this differently.
            }
        }

        [XmlIgnore]
        public virtual Guid UniqueId
        {
            get { return _uniqueId; }
            set
            {
                _uniqueId = value;
            }
        }
        [XmlIgnore]
        public virtual string SerializableUniqueId
        {
            get { return UniqueId.ToString(); }
            // new Guid(value) throws on a null or badly formatted string, so deserialized text
            // must be a valid GUID.
            set { UniqueId = new Guid(value); }
        }
        [XmlIgnore]
        public virtual bool IsNew
        {
            // Always true here; CloneImpl and MarkChangedForAdd assign IsNew = true, which only
            // takes effect in a type that overrides the setter.
            get
            {
                return true;
            }
            set
            {
                // noops, but some derived classes need to do this differently.
            }
        }

        [XmlIgnore]
        public virtual bool IsDirty
        {
            get
            {
                return true;
            }
            set
            {
                // noops, but some derived classes need to do this differently.
            }
        }

        [XmlIgnore]
        public virtual bool IsDirtyNonRecursive
        {
            get
            {
                return false;
            }
        }

        [XmlIgnore]
        public virtual int Index
        {
            get 
	        {
                // Returns this node's position in the parent's Nodes list, or 0 when there is no
                // parent. IndexOf gives -1 if the parent's list does not contain this node; this
                // happens when the parent keeps the base Nodes, which returns a new empty list on
                // every call.
                ILevel p = Parent;
                if (p != null)
                {
                    return p.Nodes.IndexOf(this);
                }

                return 0;
	        }
            set 
	        { 
	        }
        }

        [XmlIgnore]
        public virtual bool NameSpecified
        {
            // These *Specified properties follow the XmlSerializer convention that a property
            // named XSpecified decides whether X is written. Here a zero RowVersion or RowToken is
            // left out of the output.
            get
            {
                return true;
            }
        }

        [XmlIgnore]
        public virtual bool DatabaseIdSpecified
        {
            get
            {
                return DatabaseId != 0;
            }
        }

        [XmlIgnore]
        public virtual bool RowVersionSpecified
        {
            get
            {
                return RowVersion != 0;
            }
        }

        [XmlIgnore]
        public virtual bool RowTokenSpecified
        {
            get
            {
                return RowToken != 0;
            }
        }

        [XmlIgnore]
        public virtual bool Auditable
        {
            get
            {
                return true;
            }
        }

        [XmlIgnore]
        public virtual Type AuditType
        {
            get
            {
                return GetType();
            }
        }

        [XmlIgnore]
        public virtual string AuditName
        {
            get
            {
                return Name;
            }
        }

        [XmlIgnore]
        public virtual IEnumerable<KeyValuePair<string, string>> ChangeLog
        {
            get
            {
                // Returns null rather than an empty sequence, so callers must check for null
                // before enumerating.
                return null; // nothing by default, not every type needs to track the items inside it.  Just audit itself
            }
        }

        public virtual void SetChangeLog(IEnumerable<KeyValuePair<string, string>> changes)
        {
            // not necessary at the base class level
        }

        [XmlIgnore]
        protected bool Cloning
        {
            // Set to true on the new instance only while CloneImpl runs Assign, so a derived
            // Assign can tell a clone apart from an ordinary copy.
            get
            {
                return _cloning;
            }
            private set
            {
                _cloning = value;
            }
        }

        [XmlIgnore]
        private bool CloningIndependent { get; set; }
        
        /// <summary>
        /// Maps each source UniqueId to the UniqueId of its copy during an id-mapped clone. It is
        /// not cleared after cloning.
        /// </summary>
        private IDictionary<Guid, Guid> IdMap { get; set; }

        protected virtual string DefaultName()
        {
            return GetType().Name;
        }

        [ExternalProperty("property_name", false, true, ExternalPropertyAttribute.ExternalObjectType.Global, "", false)]
        public virtual string Name 
        { 
            get
            {
                // A null or empty name is replaced by the runtime type name and stored, so for a
                // derived class named Foo an unnamed instance reports and keeps "Foo".
                if (string.IsNullOrEmpty(_name))
                {
                    _name = DefaultName();
                }
                
                return _name;
            }
            set
            {
                // A 200-character name is cut to its first 128 characters and a warning is logged.
                // A null value is stored as is, and the getter then falls back to the default
                // name.
                if ( value != null && value.Length > MaxNameLength)
                {
                    Logging.Logger.Warn("New name length exceeded limit of " + MaxNameLength.ToString() + " characters. Truncating.");
                    value = value.Substring( 0, MaxNameLength);
                }

                ProcessChange(ref _name, value, "Name");
            }
        }

        [XmlIgnore]
        public virtual ILevel Parent 
        {
            get
            {
                return _parent;
            }
            set
            {
                // Setting Parent also updates ParentId (Guid.Empty for no parent). Setting
                // ParentId directly does not change Parent.
                _parent = value;
                _parentId = _parent == null ? Guid.Empty : _parent.UniqueId;
            }
        }

        public virtual Guid ParentId
        {
            get
            {
                return _parentId;
            }  
            set
            {
                _parentId = value;
            }
        }


        public virtual bool ParentIdSpecified
        {
            get
            {
                // Always false, so XmlSerializer never writes ParentId.
                return false;
            }
        }

        #region ILevel Members

        /// <summary>
        /// Find the first object in the hierarchy of the specified class.
        /// First checks the current instance, then checks the parent instance, then checks the parent's parent etc.
        /// 
        /// For example FindFirstAncestor<T>() where is T is the Channel will attempt to return the Channel instance that
        /// this object is a child of.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public virtual T FindFirstAncestor<T>() where T : BaseLevel
        {
            // Returns this node if it is a T; otherwise it checks the parent and then asks the
            // parent to search its own ancestors. It returns null when no node up to the root is a
            // T.
            T item = null;

            if (this is T)
            {
                item = (T)this;
            }
            else
            {
                ILevel parent = Parent;
                if (parent != null)
                {
                    if (parent is T)
                    {
                        item = (T)parent;
                    }
                    else
                    {
                        item = parent.FindFirstAncestor<T>();
                    }
                }
            }

            return item;
        }

        
        #endregion

        #region IDataBoundNode Members

        [XmlIgnore]
        public virtual IList<ILevel> Nodes
        {
            get
            {
                // The default returns a new empty list on each call, so items added to it are
                // lost; types with children override this.
                return new List<ILevel>();
            }
        }

        [XmlIgnore]
        public virtual ICollection<DynamicUrl> Urls
        {
            get
            {
                return new List<DynamicUrl>();
            }
        }

        #endregion

        protected virtual IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Same pattern as Nodes: an empty, throwaway list unless a derived type overrides
                // it.
                return new List<ILevel>();
            }
        }

        public virtual void IterateDependentPersistentItems(LevelIterator<ILevel> iterator)
        {
            // A null iterator does nothing.
            if (iterator != null)
            {
                IterateDependentPersistentItemsList(iterator, DependentPersistentItems);
            }
        }


        public virtual void AddChildLevel(ILevel child)
        {
            // Guid.Empty means "no next sibling"; IndexOfId turns it into Count, which appends the
            // child at the end.
            AddChildLevel(child, Guid.Empty); // default is the last one
        }

        public virtual void AddChildLevel(ILevel child, Guid nextSiblingId)
        {
            // By default, do nothing
        }

        /// <summary>
        /// Replace the child with the given ID with the given one.
        /// This is necessary because not all objects are instance-aware. This sort of switcheroo is required
        /// for object copying on PropertySet Types.
        /// </summary>
        /// <param name="child"></param>
        public virtual void ReplaceChildLevel(ILevel child)
        {
            // By default, do nothing
        }

        public virtual void DeleteChildLevel(ILevel child)
        {
            // By default, do nothing
        }

        public virtual bool IsOlderVersion(ILevel dbNode)
        {
            // True only when this RowVersion is strictly lower. For example, 3 against 5 gives
            // true and 5 against 5 gives false. A null dbNode throws.
            return RowVersion < dbNode.RowVersion;
        }

        public virtual void SetRowVersion(IDictionary<Guid, int> versionData)
        {
            int newRowVersion;
            // Looks up this node's own UniqueId; when the key is missing, RowVersion stays
            // unchanged. A null dictionary throws.
            if (versionData.TryGetValue(UniqueId, out newRowVersion))
            {
                RowVersion = newRowVersion;
            }
        }

        /// <summary>
        /// This is used to ensure that all the correct Ids are set on objects which maintain a set of Object Ids.
        /// That is true for BaseLevel sub-classes that maintain references to Channels, Templates, PropertySets, and PropertyTypes.
        /// </summary>
        public virtual void AddIdReference(BaseLevel target, string instanceType, string instanceName)
        {
            // By default, do nothing
        }

        public virtual void DeleteIdReference(BaseLevel target, string instanceType, string instanceName)
        {
            // By default, do nothing
        }

        public virtual void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
        {
            // By default, do nothing
        }

        public virtual void AssignIds(BaseLevel source)
        {
            // Copies DatabaseId, RowVersion and UniqueId but not RowToken.
            DatabaseId = source.DatabaseId;
            RowVersion = source.RowVersion;
            UniqueId = source.UniqueId;
        }

        public virtual void Assign(object source)
        {
            // Assigning an object to itself is skipped. Any other source that is not a BaseLevel
            // makes the cast throw InvalidCastException.
            if ( !Object.ReferenceEquals(this, source))
            {
                // it's not itself!
                BaseLevel src = (BaseLevel)source;

                // Reads src.Name through its getter, so an unnamed source gives the copy its
                // stored default type name.
                Name = src.Name;
                // The copy points at the same parent but is not added to that parent's child
                // collection.
                Parent = src.Parent;
            }

        }

        /// <summary>
        /// Returns a clone of the given object, copying references rather than cloning them.  (cloning would result in
        /// many copies of the referrable objects)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="level"></param>
        /// <returns></returns>
        public static T CopyLevel<T>(T level) where T : BaseLevel
        {
            return CopyLevel(level, null);
        }

        public static T CopyLevel<T>(T level, IDictionary<Guid, Guid> idMap) where T : BaseLevel
        {
            // Runs an independent clone, so the copy keeps its own new GUID and zero DatabaseId
            // and RowVersion, and it is marked IsNew.
            return (T)level.CloneIndependent(idMap);
        }

        /// <summary>
        /// Clone an object with optional ID mapping to preserve references between cloned object ID's and their copies.
        /// </summary>
        /// <returns></returns>
        protected virtual object CloneIndependent(IDictionary<Guid, Guid> idMap)
        {
            return CloneImpl(true, idMap);
        }

        public virtual object Clone()
        {
            return CloneImpl(false, null);
        }
        
        private object CloneImpl(bool independentCopy, IDictionary<Guid, Guid> idMap)
        {
            // Builds an empty instance of the exact runtime type and sets the cloning flags and id
            // map on it before Assign runs, so nested Clone<T> calls made from Assign see them.
            BaseLevel newLevel = (BaseLevel)Activator.CreateInstance(GetType());
            newLevel.Cloning = true;
            newLevel.CloningIndependent = independentCopy;
            newLevel.IdMap = idMap;

            // A plain Clone copies the ids first, so the clone shares UniqueId, DatabaseId and
            // RowVersion with the source; an independent copy skips this step.
            if (!independentCopy)
            {
                newLevel.AssignIds(this);
            }

            try
            {
                newLevel.Assign(this);

                if (idMap != null)
                {
                    // Written after Assign returns, so entries for nested objects cloned during
                    // Assign are added before the entry for this object. For example, with source
                    // id S and copy id C, the map gains S → C.
                    idMap[UniqueId] = newLevel.UniqueId;
                }

                if (independentCopy)
                {
                    newLevel.IsNew = true;
                }
            }
            finally
            {
                // The finally block clears the flags even if Assign throws; IdMap stays set on the
                // new instance.
                newLevel.Cloning = false;
                newLevel.CloningIndependent = false;
            }

            return newLevel;
        }

        protected T Clone<T>(T source) where T : ICloneable
        {
            // A null source gives default(T).
            if (source == null)
            {
                return default(T);
            }
            BaseLevel bl = source as BaseLevel;
            if (bl != null)
            {
                // BaseLevel values are cloned with this instance's independent flag and id map, so
                // nested objects follow the owner's clone mode; other ICloneable values use their
                // own Clone.
                return (T)bl.CloneImpl(CloningIndependent, IdMap);
            }
            return (T)source.Clone();
        }

        protected IEnumerable<T> CloneEnumerable<T>(IEnumerable<T> source) where T : ICloneable
        {
            if (source == null)
            {
                return null;
            }
            // Select is deferred, so clones are made each time the result is enumerated, using
            // CloningIndependent and IdMap as they are at that moment.
            return source.Select(x => Clone(x));
        }

        protected IDictionary<K,V> CloneDictionary<K,V>(IDictionary<K, V> source) where V : ICloneable
        {
            if (source == null)
            {
                return null;
            }
            // Keys are copied as they are and each value is cloned through Clone<T>; the result is
            // a new plain Dictionary.
            Dictionary<K, V> result = new Dictionary<K, V>();
            foreach (var item in source)
            {
                V newVal = Clone(item.Value);
                result.Add(item.Key, newVal);
            }
            return result;
        }

        protected IDictionary<string, Guid> CloneStringToGuidDictionary(IDictionary<string, Guid> source)
        {
            if (source == null)
            {
                return null;
            }

            // Returns a ConcurrentDictionary; Guid is a value type, so each entry holds its own
            // copy of the id.
            ConcurrentDictionary<string, Guid> result = new ConcurrentDictionary<string, Guid>();
            foreach (var item in source)
            {
                result.TryAdd(item.Key, item.Value);
            }
 
            return result;
        }

        protected void Delete<T>(T item, ICollection<T> items, string propName)
        {
            // Locks on the collection object itself, so other code that locks the same collection
            // is serialized with this removal.
            lock (items)
            {
                int index = -1;
                bool didFind = false;
                foreach (T cur in items)
                {
                    index++;
                    // The match uses EqualsHelpers.ObjectEquals; if nothing matches, nothing is
                    // removed and MarkChangedForDelete is not called.
                    if (EqualsHelpers.ObjectEquals(cur, item))
                    {
                       didFind = true;
                        break;
                    }
                }
                if (didFind == true)
                {
                    items.Remove(item);
                    MarkChangedForDelete(item, propName);
                }
            }
        }

        protected bool Add<T>(int index, T item, IList<T> items, string propName) where T : ILevel
        {
            bool result = false;
            // Returns false and changes nothing for a null item or one the list already contains.
            // The parent is set before insertion, and an out-of-range index makes Insert throw.
            if (item != null) 
            { 
                if (!items.Contains(item))
                {
                    item.Parent = this;
                    items.Insert(index, item);
                    MarkChangedForAdd(item, propName);
                    result = true;                    
                }
            }

            return result;
        }

        protected bool AddToSet<T>(T item, ICollection<T> items, string propName, bool isNewItem = true) where T : ILevel
        {
            bool result = false;
            if (item != null) 
            { 
                if (!items.Contains(item))
                {
                    item.Parent = this;
                    items.Add(item);
                    // A new item goes through MarkChangedForAdd, which flags it as new; an
                    // existing item moved here (isNewItem false) goes through MarkChangedForMove,
                    // which leaves its IsNew flag alone.
                    if (isNewItem)
                    {
                        MarkChangedForAdd(item, propName);
                    }
                    else
                    {
                        MarkChangedForMove(item, propName);
                    }
                    result = true;
                }
            }

            return result;
        }
        
        protected int IndexOfId<T>(Guid id, IList<T> items) where T : ILevel
        {
            // Returns Count when the id is empty or not found, so the result can be used directly
            // as an insertion index. For example, with 3 items and an unknown id the result is 3,
            // which appends.
            int result = items.Count;

            if (id != Guid.Empty)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].UniqueId == id)
                    {
                        result = i;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Mark a child object changed for an add. 
        /// Derived classes can override this to apply logic for their specific scenario
        /// such as managing dirty flags.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item">Item added to the collection</param>
        /// <param name="propName">Property name</param>
        protected virtual void MarkChangedForAdd<T>(T item, string propName)
        {
            BaseLevel itemLevel = item as BaseLevel;
            if (itemLevel != null)
            {
                // Flags the added child as new only when this level tracks changes, then copies
                // this level's tracking setting down, because tracking applies to the whole tree.
                if (ChangeTrackingEnabled)
                {
                    itemLevel.IsNew = true;
                }
                // Status of ChangeTracking is not just local to this level.  The entire tree depends on this setting.
                itemLevel.ChangeTrackingEnabled = this.ChangeTrackingEnabled;
            }


            MarkChanged(propName);
        }

        private void MarkChangedForMove<T>(T item, string propName)
        {
            BaseLevel itemLevel = item as BaseLevel;
            if (itemLevel != null)
            {
                itemLevel.MarkCollectionItemChangedForMove();
                itemLevel.ChangeTrackingEnabled = this.ChangeTrackingEnabled;
            }

            MarkChanged(propName);
        }

        protected void MarkCollectionItemChangedForMove()
        {
        }

        /// <summary>
        /// Mark a child object changed for an delete. 
        /// Derived classes can override this to apply logic for their specific scenario
        /// such as managing dirty flags.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item">Item removed from the collection</param>
        /// <param name="propName">Property name</param>
        protected virtual void MarkChangedForDelete<T>(T item, string propName)
        {
            MarkChanged(propName);
        }
        
        /// <summary>
        /// NOTE: Only moves in a linear list.  Sets are in random order so can't do this.
        /// </summary>
        protected bool Move<T>(int index, T item, IList<T> items, string propName) where T : BaseLevel
        {
            // Remove comes before Insert, so the index refers to positions after removal. For
            // example, moving A to index 2 in [A,B,C] gives [B,C] and then [B,C,A]. An item not in
            // the list returns false and nothing changes.
            bool didMove = items.Remove(item);
            if (didMove)
            {
                items.Insert(index, item);
                MarkChanged(propName);
            }
            return didMove;
        }

        protected void Replace<T>(T item, IList<T> items, string propName) where T : BaseLevel
        {
            lock (items)
            {
                // IndexOf uses Equals, so an item that is equal but a different instance takes the
                // old slot; the same instance causes no change.
                int index = items.IndexOf(item);
                if (index >= 0)
                {
                    T oldItem = items[index];
                    if (!Object.ReferenceEquals(item, oldItem))
                    {
                        item.Parent = this;
                        items[index] = item;
                        MarkChangedForAdd(item, propName);
                    }
                }
            }
        }

        protected void ReplaceInSet<T>(T item, ICollection<T> items, string propName) where T : BaseLevel
        {
            lock (items)
            {
                // For ordered collections the replacement is added at the end rather than at the
                // old position.
                var toRemove = items.FirstOrDefault(x => x.Equals(item));

                if (toRemove != null)
                {
                    if (!Object.ReferenceEquals(item, toRemove))
                    {
                        items.Remove(toRemove);
                        items.Add(item);
                        item.Parent = this;
                        MarkChangedForAdd(item, propName);
                    }
                }
            }
        }

        protected void ProcessChange<T>(ref T memberVar, T newVal)
        {
            // These overloads only assign the value; propName and relation have no effect here.
            memberVar = newVal;
        }

        protected void ProcessChange<T>(ref T memberVar, T newVal, string propName)
        {
            memberVar = newVal;
        }

        protected void ProcessChange<T>(ref T memberVar, T newVal, string propName, string relation)
        {
            memberVar = newVal;
        }


        protected virtual void MarkChanged(string propName)
        {
            // Forwards with the shared Changed marker; the two-argument overload does nothing
            // here, so derived types override it to record changes.
            MarkChanged(propName, Changed);
        }

        protected virtual void MarkChanged(string propName, string propValue)
        {
            // noop
        }


        protected void ProcessDictionaryChange<T>(IDictionary<string, T> myItems, IDictionary<string, T> theirItems)
        {
            ProcessDictionaryChange(myItems, theirItems, string.Empty);
        }

        protected void ProcessDictionaryChange<T>(IDictionary<string, T> myItems, IDictionary<string, T> theirItems, string propName)
        {
            // Brings myItems into line with theirItems. For example, mine {a:1,b:2} and theirs
            // {b:3,c:4} remove a, set b to 3 and add c; MarkChanged runs once for the removals and
            // once for each changed key, three calls in this case. A null theirItems clears a
            // non-empty myItems.
            if (theirItems == null)
            {
                if (myItems.Count > 0)
                {
                    MarkChanged(propName);
                    myItems.Clear();
                }
            }
            else
            {
                // Remove from here those we don't have in theirs
                var delete = from item in myItems.Keys
                             where theirItems.ContainsKey(item) == false
                             select item;

                // The keys to delete are copied into a list first, because removing from myItems
                // while enumerating its Keys would invalidate the enumerator.
                List<string> dex = new List<string>(delete);
                foreach (var name in dex)
                {
                    myItems.Remove(name);
                }

                if (dex.Count > 0)
                {
                    MarkChanged(propName);
                }

                foreach (KeyValuePair<string, T> kvp in theirItems)
                {
                    string key = kvp.Key;
                    T value = kvp.Value;

                    BaseLevel blValue = value as BaseLevel;

                    T cur;
                    // reset status to unchanged
                    bool changed = false;
                        if (myItems.TryGetValue(key, out cur))
                        {
                            if (EqualsHelpers.ObjectEquals(cur, value) != true)
                            {
                                myItems[key] = value;
                                changed = true;

                            }
                        }
                        else
                        {
                            //
                            // In theirs but not in mine
                            myItems[key] = value;
                            changed = true;
                        }

                    if (changed)
                    {
                        MarkChanged(propName);
                        // Runs only for added or replaced values; values that are not BaseLevel
                        // are ignored.
                        EnsureValidDatabaseIds(blValue);
                     }
                }
            }
        }

        public override string ToString()
        {
            // Produces text such as "Home: Channel", and uses the default name if none is set.
            return Name + ": " + GetType().Name;
        }

        public virtual void IterateLevels(LevelIterator<ILevel> iterator)
        {
            if (iterator != null)
            {
                bool keepGoing = true;
                // Visits this node before its children. Setting keepGoing to false skips this
                // node's children only, because each recursive call has its own flag, so siblings
                // higher up are still visited. Children that are not BaseLevel are skipped.
                iterator(this, out keepGoing);

                if (Nodes != null)
                {
                    foreach (ILevel myChild in Nodes)
                    {
                        if (!keepGoing)
                        {
                            break;
                        }

                        if (myChild is BaseLevel)
                        {
                            ((BaseLevel)myChild).IterateLevels(iterator);
                        }
                    }
                }
            }
        }


        protected virtual void ReplaceMineWithTheirs<T>(ICollection<T> myItems, IEnumerable<T> theirItems) where T : class
        {
            ReplaceMineWithTheirs(myItems, theirItems, string.Empty);
        }

        protected virtual void ReplaceMineWithTheirs<T>(ICollection<T> myItems, IEnumerable<T> theirItems, string propName) where T : class
        {
            // Skips the case where both arguments are the same collection, because
            // ReplaceListItems clears myItems first and would then have nothing left to copy.
            if (!Object.ReferenceEquals(myItems, theirItems))
            {
                ReplaceListItems(myItems, theirItems, propName);
            }
        }

        protected virtual void ProcessListChange<T>(ICollection<T> myItems, IEnumerable<T> theirItems) where T : class
        {
            ProcessListChange(myItems, theirItems, string.Empty);
        }

        protected virtual void ProcessListChange<T>(ICollection<T> myItems, IEnumerable<T> theirItems, string propName) where T : class
        {
            // Replaces the contents only when EqualsHelpers.ListEquals reports a difference, so
            // MarkChanged is not called for identical lists.
            if (!EqualsHelpers.ListEquals(myItems, theirItems))
            {
                ReplaceListItems(myItems, theirItems, propName);
            }
        }

        protected void ProcessAssociationChange<T>(ref T myAssociation, T theirAssociation, string propName) where T : BaseLevel
        {
            myAssociation = theirAssociation;
        }

        protected virtual void ReplaceItems<T>(ICollection<T> myItems, IEnumerable<T> theirItems, string propName = null) where T : struct
        {
            // A null myItems throws; a null theirItems empties myItems when it was not already
            // equal.
            if (myItems == null)
                throw new ArgumentNullException("myItems");

            if (!EqualsHelpers.ListEquals(myItems, theirItems))
            {
                myItems.Clear();

                if (theirItems != null)
                {
                    foreach (T curItem in theirItems)
                    {
                        myItems.Add(curItem);
                    }
                }
                MarkChanged(propName);
            }

        }


        private void EnsureValidDatabaseIds<T>(T memberVar)
        {
            BaseLevel bl = memberVar as BaseLevel;
            if (bl != null)
            {
                // Acts only when this owner has no database identity (DatabaseId and RowVersion
                // both zero) and the value reports IsNew false.
                if (DatabaseId == 0 && RowVersion == 0 && (bl.IsNew == false))
                {
                    bl.SetDatabaseIdsToNewRecursive();
                }
            }
        }

        private void ReplaceListItems<T>(ICollection<T> myItems, IEnumerable<T> theirItems, string propName) where T : class
        {
            if (myItems == null)
                throw new ArgumentNullException("myItems");

            // Always clears and always calls MarkChanged, even when the new contents match the old
            // ones; BaseLevel items also take this level's tracking setting.
            myItems.Clear();

            if (theirItems != null)
            {
                foreach (T curItem in theirItems)
                {
                    BaseLevel bl = curItem as BaseLevel;
                    if (bl != null)
                    {
                        EnsureValidDatabaseIds(bl);
                        bl.ChangeTrackingEnabled = this.ChangeTrackingEnabled;
                    }
                    myItems.Add(curItem);
                }
            }

            MarkChanged(propName);
        }

        private static void IterateDependentPersistentItemsList(LevelIterator<ILevel> iterator, IEnumerable<ILevel> dependentItems)
        {
            if (iterator != null)
            {
                // Walks in preorder; keepGoing false skips only that item's own dependents. Items
                // that are not BaseLevel are never passed to the iterator.
                foreach (ILevel myChild in dependentItems)
                {
                    BaseLevel bl = myChild as BaseLevel;
                    if (bl != null)
                    {
                        bool keepGoing;
                        iterator(myChild, out keepGoing);
                        if (keepGoing)
                        {
                            IterateDependentPersistentItemsList(iterator, bl.DependentPersistentItems);
                        }
                    }
                }
            }
        }


        private void SetDatabaseIdsToNew()
        {
            DatabaseId = 0;
            RowVersion = 0;
        }

        private void SetDatabaseIdsToNewRecursive()
        {
            // No-op
        }

        protected void SetNewNonRecursive(bool isNew)
        {
            // NOTE: No-op.
        }

        public virtual void DumpIds(string when)
        {
            // Does nothing unless debug logging is on, then logs this node's ids and recurses into
            // DependentPersistentItems, passing an empty header to each child.
            if (Logging.IsDebugEnabled)
            {
                if (!string.IsNullOrEmpty(when))
                {
                    Logging.Logger.Debug(when);
                }
                string msg = string.Format("Name = {0}, Type={1}, UniqueId={2}, DatabaseId={3}, RowVersion={4}", Name, GetType(), UniqueId, DatabaseId, RowVersion);
                Logging.Logger.Debug(msg);
                foreach (ILevel child in DependentPersistentItems)
                {
                    BaseLevel bl = child as BaseLevel;
                    if (bl != null)
                    {
                        bl.DumpIds(string.Empty);
                    }
                }
            }
        }

        private long _databaseId = 0;
        private int _rowVersion = 0;
        private long _rowToken = 0;
        /// <summary>
        /// Each new instance gets a fresh GUID; a plain Clone overwrites it with the source's id
        /// through AssignIds.
        /// </summary>
        private Guid _uniqueId = Guid.NewGuid();
        private Guid _parentId = Guid.Empty;
        private ILevel _parent;
        private string _name = string.Empty;
        private bool _cloning;

        protected static string Changed = ChangeTracker.Changed;

        /// <summary>
        /// The limit used by the Name setter to truncate.
        /// </summary>
        public const int MaxNameLength = 128;

    }
}
