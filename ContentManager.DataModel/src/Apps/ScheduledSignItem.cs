/*
 * Base for scheduled placements of a sign item. It holds the item both as an object and as a
 * unique id, plus its recurrences, interruptions, optional condition, in and out transitions and a
 * variable dictionary. XML serialization keeps only ItemUniqueId, and UpdateReferences later turns
 * that id back into Item through the subclass's FindItem. Child recurrences and interruptions
 * added through the helpers are flagged as company items and copy this object's change tracking,
 * and CompanyId propagates down to them. Variable lookup layers the schedule's own values over the
 * sign item's and over its parents', with _lock held on both read paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using static global::Logging;
using ContentManager.Util;

namespace ContentManager.DataModel.Apps
{
    [Serializable]
    [XmlInclude(typeof(ScheduledContent))]
    [XmlInclude(typeof(ScheduledSignApp))]
    public abstract class ScheduledSignItem<T> : ExternallyReferencedLevel, IScheduled
        where T : SignItem
    {
        /// <summary>
        /// Live item reference; it is not serialized and is rebuilt from _itemUniqueId by
        /// UpdateReferences.
        /// </summary>
        private T _item;
        /// <summary>
        /// Cached name, so Name still has a value while Item is unresolved.
        /// </summary>
        private string _itemName = string.Empty;
        private Guid? _companyId;
        private IList<Recurrence> _recurrences = new List<Recurrence>();
        private IList<Interruption> _interruptions = new List<Interruption>();
        /// <summary>
        /// Serialized link to the item; Guid.Empty means no item.
        /// </summary>
        private Guid _itemUniqueId;
        private BooleanValue _condition;
        private TransitionData _inTransition;
        private TransitionData _outTransition;
        private IDictionary<string, string> _variables = new Dictionary<string, string>(Event.Comparer);

        /// <summary>
        /// Per-instance lock held while variables are read in CollectAllVariables and
        /// TryGetVariableValue.
        /// </summary>
        private readonly object _lock = new object();

        [XmlIgnore]
        public virtual T Item
        {
            get { return _item; }
            set
            {
                // Called before any field changes, so overrides still see the old _item, ItemName
                // and ItemUniqueId.
                ItemChanging(_item, value);

                // Example: assigning null gives an empty ItemName, a null ItemType and, if an id
                // was set before, an ItemUniqueId of Guid.Empty.
                var newUniqueId = value == null ? Guid.Empty : value.UniqueId;
                var oldUniqueId = ItemUniqueId;

                _item = value;
                ItemName = value == null ? string.Empty : value.Name;
                ItemType = value == null ? null : value.GetType();

                if (oldUniqueId != newUniqueId)
                {
                    // set ItemUniqueId last so that it any events 
                    // triggered from Item's setter happen *before* ItemUniqueId event
                    ItemUniqueId = newUniqueId;
                }

                // Runs only after every field, including ItemUniqueId, holds the new item's
                // values.
                ItemChanged(_item);
            }
        }

        /// <summary>
        /// Hooks for subclasses; both are empty here.
        /// </summary>
        protected virtual void ItemChanging(T oldValue, T newValue)
        {
        }

        protected virtual void ItemChanged(T value)
        {
        }

        /// <summary>
        /// Resolves a stored id to an item during UpdateReferences; the result is applied through
        /// the Item setter.
        /// </summary>
        protected abstract T FindItem(IEntityLookupHelper data, Guid id);

        [XmlIgnore]
        public virtual string ItemName
        {
            get { return _itemName; }
            set { _itemName = value; }
        }

        public virtual Guid ItemUniqueId
        {
            get { return _itemUniqueId; }
            set { _itemUniqueId = value; }
        }

        [XmlIgnore]
        public virtual Type ItemType { get; set; }

        #region Helpers

        /// <summary>
        /// Adds without a duplicate check, flags the child as a company item and gives it this
        /// object's change-tracking setting before recording the change under propName.
        /// </summary>
        private void AddChild<TChild>(TChild child, IList<TChild> items, string propName)
            where TChild : BaseLevel, ICompanyItem
        {
            items.Add(child);
            child.IsCompanyItem = true;
            child.ChangeTrackingEnabled = ChangeTrackingEnabled;
            MarkChanged(propName);
        }

        private void ReplaceChild<TChild>(TChild oldChild, TChild newChild, IList<TChild> items, string propName)
            where TChild : BaseLevel, ICompanyItem
        {
            // An equal child is left in place and no change is recorded.
            if (!oldChild.Equals(newChild))
            {
                int index = items.IndexOf(oldChild);
                items[index] = newChild;
                newChild.IsCompanyItem = true;
                newChild.ChangeTrackingEnabled = ChangeTrackingEnabled;
                MarkChanged(propName);
            }
        }

        private void ReplaceChildAt<TChild>(int index, TChild newChild, IList<TChild> items, string propName)
            where TChild : BaseLevel, ICompanyItem
        {
            // Same as ReplaceChild but by position; the public callers check the index range
            // first.
            if (!items[index].Equals(newChild))
            {
                items[index] = newChild;
                newChild.IsCompanyItem = true;
                newChild.ChangeTrackingEnabled = ChangeTrackingEnabled;
                MarkChanged(propName);
            }
        }

        #endregion

        #region ILevel Members

        [XmlIgnore]
        public override Type AuditType
        {
            get
            {
                // Precedence is the item's runtime type, then the remembered ItemType, then the
                // base type.
                var result = base.AuditType;

                if (Item != null)
                {
                    result = Item.GetType();
                }
                else
                {
                    if (ItemType != null)
                    {
                        result = ItemType;
                    }
                }

                return result;
            }
        }

        [XmlIgnore]
        public override string AuditName
        {
            get
            {
                var result = base.AuditName;

                // go up the parent chain to machine level, if it's there
                ILevel scan = this;
                // Walks Parent links until it reaches a Machine or the top. With no Machine
                // ancestor, the base name is returned unchanged.
                while (scan != null && !(scan is Machine))
                {
                    scan = scan.Parent;
                }

                if (scan != null && scan is Machine)
                {
                    // Example: base name "Promo" under machine "Bar 3" gives "Promo - (Bar 3)".
                    result = String.Format("{0} - ({1})", result, scan.Name);
                }

                return result;
            }
        }

        public virtual ScheduledFormatTemplate FindParentTemplate()
        {
            return this.FindFirstAncestor<ScheduledFormatTemplate>();
        }

        public virtual Playlist FindParentPlaylist()
        {
            return this.FindFirstAncestor<Playlist>();
        }

        public virtual Channel FindParentChannel()
        {
            return this.FindFirstAncestor<Channel>();
        }

        public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
        {
            // Base references are resolved first, and then Item is looked up from the stored id.
            // If FindItem returns null while an id was stored, the Item setter resets ItemUniqueId
            // to Guid.Empty.
            base.UpdateReferences(data, clearDirty);

            // update the sign item
            Item = FindItem(data, ItemUniqueId);
        }

        #endregion

        #region IScheduled Members

        public virtual BooleanValue Condition
        {
            get { return _condition; }
            set { ProcessChange(ref _condition, value, "Condition"); }
        }

        public virtual BooleanValue EffectiveCondition
        {
            get
            {
                // The schedule's own condition wins; the item's condition is used only when this
                // one is null.
                var result = _condition;

                if (result == null && Item != null)
                {
                    result = Item.Condition;
                }

                return result;
            }
        }

        [XmlArray("Recurrences")]
        public virtual Recurrence[] SerializableRecurrences
        {
            // XML view; the getter returns a snapshot array.
            get { return Recurrences.ToArray(); }
            // Replaces the list directly rather than through AddChild. Loaded recurrences
            // therefore get no company-item flag or change-tracking setting here, and no change is
            // recorded. A null array throws from the List constructor.
            set { _recurrences = new List<Recurrence>(value); }
        }

        [XmlIgnore]
        public virtual IEnumerable<Recurrence> Recurrences
        {
            get { return _recurrences; }
            protected internal set { this.ReplaceMineWithTheirs(_recurrences, value); }
        }

        /// <summary>
        /// Clears without recording a change.
        /// </summary>
        protected void ClearRecurrences()
        {
            _recurrences.Clear();
        }

        protected void ReplaceRecurrences(IList<Recurrence> value)
        {
            // Refills in order without recording a change or setting child flags; null leaves the
            // list empty.
            ClearRecurrences();

            if (value != null)
            {
                foreach (var r in value)
                {
                    _recurrences.Add(r);
                }

            }
        }

        public virtual void AddRecurrence(Recurrence recurrence)
        {
            AddChild(recurrence, _recurrences, "Recurrences");
        }

        public virtual void RemoveRecurrence(Recurrence recurrence)
        {
            // Records a change even when the recurrence was not in the list.
            _recurrences.Remove(recurrence);
            MarkChanged("Recurrences");
        }

        public virtual void ReplaceRecurrence(Recurrence oldRecurrence, Recurrence newRecurrence)
        {
            // Both arguments must be non-null; whether anything changes is then decided by
            // ReplaceChild's equality check.
            if (oldRecurrence == null)
            {
                throw new ArgumentNullException("oldRecurrence");
            }

            if (newRecurrence == null)
            {
                throw new ArgumentNullException("newRecurrence");
            }

            ReplaceChild(oldRecurrence, newRecurrence, _recurrences, "Recurrences");
        }

        public virtual void ReplaceRecurrenceAt(int index, Recurrence newRecurrence)
        {
            // The index must lie in 0 to Count-1; otherwise this throws ArgumentException rather
            // than ArgumentOutOfRangeException.
            if (index < 0 || index >= _recurrences.Count)
            {
                throw new ArgumentException("Index is out of range of existing recurrences list.");
            }

            if (newRecurrence == null)
            {
                throw new ArgumentNullException("newRecurrence");
            }

            ReplaceChildAt(index, newRecurrence, _recurrences, "Recurrences");
        }

        /// <summary>
        /// Retrieves the latest end date of recurrences and interruptions, if any.
        /// </summary>
        /// <returns>null if there are no recurrences or any item has no end date; otherwise the latest end date.</returns>
        public virtual DateTime? LastRecurrenceOrInterruptionDate()
        {
            // Starts as null, and the first scoped last date replaces it because LatestLastDate
            // compares against DateTime.MinValue. Example: recurrences ending at times A and B,
            // with B later, give B; an interruption ending after B then gives that interruption's
            // date.
            DateTime? result = null;

            // check recurrences
            foreach (var r in Recurrences)
            {
                result = LatestLastDate(result, r.LastDate());
                // Stopping is required here: after a null, the next scoped date would be compared
                // against DateTime.MinValue and would replace the open-ended result.
                if (result == null)
                {
                    break; // no messin' 
                }
            }

            // check interruptions if recurrences are scoped
            if (result != null)
            {
                // Reached only when every recurrence has an end. With no recurrences the result
                // stays null, so interruptions are skipped.
                foreach (var i in Interruptions)
                {
                    result = LatestLastDate(result, i.LastDate());
                    if (result == null)
                    {
                        break; // no messin' 
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A null candidate means no end and forces null. A null running result counts as
        /// DateTime.MinValue, so any scoped candidate beats it.
        /// </summary>
        private static DateTime? LatestLastDate(DateTime? result, DateTime? recurrenceLastDate)
        {
            if (recurrenceLastDate == null) // Forever/infinity, can't go any later
            {
                result = null;
            }
            else if (recurrenceLastDate.Value > (result ?? DateTime.MinValue)) // scoped, need to compare to existing result
            {
                result = recurrenceLastDate;
            }

            return result;
        }

        public virtual void AddInterruption(Interruption interruption)
        {
            AddChild(interruption, _interruptions, "Interruptions");
        }

        public virtual void RemoveInterruption(Interruption interruption)
        {
            // Records a change even when nothing was removed.
            _interruptions.Remove(interruption);
            MarkChanged("Interruptions");
        }

        public virtual void ReplaceInterruption(Interruption oldInterruption, Interruption newInterruption)
        {
            if (oldInterruption == null)
            {
                throw new ArgumentNullException("oldInterruption");
            }

            if (newInterruption == null)
            {
                throw new ArgumentNullException("newInterruption");
            }

            ReplaceChild(oldInterruption, newInterruption, _interruptions, "Interruptions");
        }

        public virtual void ReplaceInterruptionAt(int index, Interruption newInterruption)
        {
            if (index < 0 || index >= _interruptions.Count)
            {
                throw new ArgumentException("Index is out of range of existing interruptions list.");
            }

            if (newInterruption == null)
            {
                throw new ArgumentNullException("newInterruption");
            }

            ReplaceChildAt(index, newInterruption, _interruptions, "Interruptions");
        }

        [XmlIgnore]
        public virtual IEnumerable<Interruption> Interruptions
        {
            get { return _interruptions; }
            protected internal set { this.ReplaceMineWithTheirs(_interruptions, value); }
        }

        [XmlArray("Interruptions")]
        public virtual Interruption[] SerializableInterruptions
        {
            get { return Interruptions.ToArray(); }
            // Same direct replacement as SerializableRecurrences: no child flags are set, no
            // change is recorded, and null throws.
            set { _interruptions = new List<Interruption>(value); }
        }

        public virtual bool OccursOn(DateTime dt)
        {
            // True when any recurrence occurs on dt. Interruptions are not consulted, and an empty
            // list gives false.
            var result = false;

            foreach (var r in Recurrences)
            {
                if (r.OccursOn(dt))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        public virtual TransitionData InTransition
        {
            get { return _inTransition; }
            // Unlike Condition, both transition setters pass Changed to ProcessChange.
            set { ProcessChange(ref _inTransition, value, "In transition data", Changed); }
        }

        public virtual TransitionData OutTransition
        {
            get { return _outTransition; }
            set { ProcessChange(ref _outTransition, value, "Out transition data", Changed); }
        }

        #endregion IScheduled Members

        #region Variable Related

        [XmlIgnore]
        public override string Name
        {
            get
            {
                // Prefers the live item's name and falls back to the cached ItemName while Item is
                // unresolved.
                var result = Item;
                return result != null
                    ? result.Name
                    : ItemName;
            }

            set
            {
                // Writes through to both the item and the cache; with no item the value is
                // dropped.
                var item = Item;
                if (item != null)
                {
                    item.Name = value;
                    ItemName = value == null ? String.Empty : value;
                }
            }
        }

        [XmlIgnore]
        [ExternalProperty("property_variables")]
        public virtual IDictionary<string, string> Variables
        {
            get { return _variables; }
            set { ProcessDictionaryChange(_variables, value, "Variables"); }
        }

        /// <summary>
        /// JSON form of the same _variables instance that Variables and SerializableVariables
        /// expose.
        /// </summary>
        [XmlIgnore]
        public virtual string DbSerializableVariables
        {
            get
            {
                return JsonDictionarySerializer.Serialize(_variables);
            }

            set
            {
                JsonDictionarySerializer.Deserialize(value, _variables);
            }
        }

        public virtual SerializableDictionary<string, string> SerializableVariables
        {
            // The getter returns a copy; the setter clears and refills, so null leaves no
            // variables.
            get { return new SerializableDictionary<string, string>(Variables); }
            set
            {
                _variables.Clear();

                if (value != null)
                {
                    foreach (var keyValue in value)
                    {
                        _variables.Add(keyValue.Key, keyValue.Value);
                    }
                }
            }
        }

        public virtual bool TryGetTypedVariable<TVar>(string varName, bool includeContext, out TVar value)
        {
            // value stays default on every false return. Example: "12" read as int gives 12 and
            // true, while "abc" gives 0 and false and logs a warning.
            value = default(TVar);
            
            // First, get the raw string.
            string strValue;
            // Resolution order and parent lookup come from TryGetVariableValue.
            if (!TryGetVariableValue(varName, includeContext, out strValue))
            {
                return false;
            }
            
            // Now, parse it.
            bool didParse;

            // Only double, int, bool and TimeSpan are supported. Parsing uses the current culture,
            // so "1.5" is read as 1.5 only where '.' is the decimal separator.
            if (typeof (TVar) == typeof (double))
            {
                double i;
                didParse = Double.TryParse(strValue, out i);
                if (didParse)
                {
                    // C# can't directly do this cast, so need to go through object
                    object tmp = i;
                    value = (TVar) tmp;
                }
            }
            else if (typeof (TVar) == typeof (int))
            {
                int i;
                didParse = Int32.TryParse(strValue, out i);
                if (didParse)
                {
                    // C# can't directly do this cast, so need to go through object
                    object tmp = i;
                    value = (TVar) tmp;
                }
            }
            else if (typeof (TVar) == typeof (bool))
            {
                Boolean b;
                didParse = Boolean.TryParse(strValue, out b);
                if (didParse)
                {
                    // C# can't directly do this cast, so need to go through object
                    object tmp = b;
                    value = (TVar) tmp;
                }
            }
            else if (typeof (TVar) == typeof (TimeSpan))
            {
                TimeSpan i;
                didParse = TimeSpan.TryParse(strValue, out i);
                if (didParse)
                {
                    // C# can't directly do this cast, so need to go through object
                    object tmp = i;
                    value = (TVar) tmp;
                }
            }
            else
            {
                // Any other type is logged as an error and yields false.
                Logger.Error("Unexpected type passed to TryGetTypedVariable: " + typeof (TVar) + ". Ignoring.");
                return false;
            }

            if (!didParse)
            {
                Logger.Warn(
                    String.Format("ScheduledContent: did not understand {0} +  variable value \"{1}\". Ignoring.", varName, strValue));
                return false;
            }

            return didParse;
        }

        public virtual void CollectAllVariables(IDictionary<string, Tuple<ILevel, string>> dict, DatabaseSettings settings)
        {
            // Only this instance's lock is held while the parents and the item add their entries.
            lock (_lock)
            {
                // Add parent's variables first, children override.
                if (Parent is Playlist)
                {
                    // Under a playlist, the entries come from the playlist's parent (a Channel or
                    // a Location); the playlist itself contributes none here.
                    if (Parent.Parent is Channel)
                    {
                        ((Channel) Parent.Parent).CollectAllVariables(dict, settings);
                    }
                    else if (Parent.Parent is Location)
                    {
                        ((Location) Parent.Parent).CollectAllVariables(dict, settings);
                    }
                }
                else if (Parent is ScheduledContent)
                {
                    ((ScheduledContent) Parent).CollectAllVariables(dict, settings);
                }

                // Sign Item second, second
                if (Item != null)
                {
                    // Item entries overwrite parent entries that have the same key.
                    Item.CollectAllVariables(dict, settings);
                }

                // Scheduled item Finally
                foreach (var nv in _variables)
                {
                    // Indexer assignment lets the schedule's own values overwrite everything added
                    // before. Example: a channel with color=red and this schedule with color=blue
                    // leave dict["color"] as (this, "blue").
                    dict[nv.Key] = new Tuple<ILevel, string>(this, nv.Value);
                }
            }
        }

        public virtual bool TryGetVariableValue(string name, bool includeContext, out string value)
        {
            // flags as far as whether if we found a value
            var result = false;

            // Lookup order is own variables, then the item's, then, with includeContext, a
            // ScheduledContent parent searched with context still on. Playlist, channel and
            // location values are not searched here, unlike in CollectAllVariables.
            lock (_lock)
            {
                // try to find the variable in the ScheduledSignItem first
                result = _variables.TryGetValue(name, out value);
                if (!result)
                {
                    // if does not exist, try to find variables in the same scope of the SignItem 
                    var itemVars = Item == null ? null : Item.Variables;
                    if (itemVars != null)
                    {
                        result = itemVars.TryGetValue(name, out value);
                    }
                }

                // Can't find the value in 'this' or in the sign item, look in parent if there is one
                if (!result && includeContext && Parent is ScheduledContent)
                {
                    result = ((ScheduledContent) Parent).TryGetVariableValue(name, true, out value);
                }
            }

            return result;
        }

        #endregion

        public override void Assign(Object source)
        {
            if (this != source)
            {
                // The item is copied straight into _item, bypassing the Item setter. ItemChanging
                // and ItemChanged are not called, and ItemType, ItemName and ItemUniqueId are
                // taken from the source as they are.
                base.Assign(source);
                var s = (ScheduledSignItem<T>)source;

                // CompanyId is copied before the children are replaced, so its setter reaches only
                // this object's current recurrences and interruptions.
                CompanyId = s.CompanyId;
                _item = s.Item;
                ItemType = s.ItemType;
                ItemName = s.ItemName;
                ItemUniqueId = s.ItemUniqueId;

                // With Cloning, collections and objects are deep-copied; otherwise the source
                // instances are passed to the setters.
                Interruptions = Cloning
                    ? CloneEnumerable(s.Interruptions)
                    : s.Interruptions;

                Recurrences = Cloning
                    ? CloneEnumerable(s.Recurrences)
                    : s.Recurrences;

                Condition = Cloning
                    ? Clone(s.Condition)
                    : s.Condition;

                InTransition = Cloning
                    ? Clone(s.InTransition)
                    : s.InTransition;

                OutTransition = Cloning
                    ? Clone(s.OutTransition)
                    : s.OutTransition;

                Variables = Cloning
                    ? CloneDictionary(s.Variables)
                    : s.Variables;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Order is base items, then the in transition, out transition and condition when
                // present, then all recurrences and interruptions.
                var result = new List<ILevel>(base.DependentPersistentItems);
                if (InTransition != null)
                {
                    result.Add(InTransition);
                }
                if (OutTransition != null)
                {
                    result.Add(OutTransition);
                }
                if (Condition != null)
                {
                    result.Add(Condition);
                }
                result.AddRange(Recurrences);
                result.AddRange(Interruptions);
                return result;
            }
        }

        #region ICompanyItem Members

        [XmlIgnore]
        public virtual Guid? CompanyId
        {
            get { return _companyId; }
            set
            {
                // Propagates the new id to any ICompanyItem node and to every recurrence and
                // interruption.
                _companyId = value;

                foreach (ILevel i in Nodes)
                {
                    var ci = i as ICompanyItem;
                    if (ci != null)
                    {
                        ci.CompanyId = value;
                    }
                }

                foreach (Recurrence r in Recurrences)
                {
                    r.CompanyId = value;
                }

                foreach (Interruption i in Interruptions)
                {
                    i.CompanyId = value;
                }
            }
        }

        [XmlIgnore]
        public virtual bool IsCompanyItem
        {
            // Always true; assignments are ignored.
            get { return true; }
            set { } // nop
        }

        #endregion
    } // ScheduledSignItem class
} // ContentManager.DataModel.Apps namespace
