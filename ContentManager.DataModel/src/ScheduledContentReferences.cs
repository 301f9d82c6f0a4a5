/*
 * Maps each content id to the set of scheduled-item ids that reference it, in a concurrent
 * dictionary. Add and Load replace an id's whole set and never merge into it. Lookups return an
 * empty set for an unknown id. XML serialization goes through SerializableReferences, which turns
 * each set into an array on read and, on write, clears the map and rebuilds hash sets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    //this class keeps references to SchedContentItems
    public class ScheduledContentReferences
    {
        /// <summary>
        /// The key is a content id, and the value holds the ids of the scheduled items that refer
        /// to it.
        /// </summary>
        IDictionary<Guid, ISet<Guid>> _scheduledContentReferences = new ConcurrentDictionary<Guid, ISet<Guid>>();

        public void AddScheduledContentReference(Guid contentId, ISet<Guid> schedContentIds)
        {
            // This copies the caller's set, so later edits to that set do not show here. Any
            // earlier set for the id is replaced, not merged.
            _scheduledContentReferences[contentId] = new HashSet<Guid>(schedContentIds);
        }

        public void Clear()
        {
            _scheduledContentReferences.Clear();
        }

        public ISet<Guid> GetReferencesForContentId(Guid uniqueId)
        {
            ISet<Guid> result;
            // When the id is absent, callers get an empty set.
            if (!_scheduledContentReferences.TryGetValue(uniqueId, out result))
            {
                // The new empty set is not stored, so adding to it leaves the map unchanged.
                result = new HashSet<Guid>();
            }

            return result;
        }

        public bool HasScheduledContentReferences(Guid uniqueId)
        {
            bool foundReferences = false;

            ISet<Guid> result;
            if (_scheduledContentReferences.TryGetValue(uniqueId, out result))
            {
                // An id that is present but has an empty set counts as having no references.
                foundReferences = result.Count > 0;
            }

            return foundReferences;
        }

        public void LoadScheduledContentReferences (IDictionary<Guid, ISet<Guid>> references)
        {
            _scheduledContentReferences.Clear();
            foreach (var pair in references)
            {
                // Unlike AddScheduledContentReference, this stores the caller's set objects
                // themselves rather than copies.
                _scheduledContentReferences[pair.Key] = pair.Value;
            }
        }

        [XmlElement("References")]
        public SerializableDictionary<Guid, Guid[]> SerializableReferences
        {
            get
            {
                SerializableDictionary<Guid, Guid[]> refs = new SerializableDictionary<Guid, Guid[]>();
                foreach (var pair in _scheduledContentReferences)
                {
                    // For example, key A with set {B, C} becomes A -> [B, C]. Element order
                    // follows the set's enumeration.
                    refs[pair.Key] = pair.Value.ToArray<Guid>();
                }

                return refs;
            }
            set
            {
                // Clearing first makes deserialization replace the map, not extend it. A null
                // value leaves the map empty.
                _scheduledContentReferences.Clear();
                if (value != null)
                {
                    foreach (var pair in value)
                    {
                        _scheduledContentReferences[pair.Key] = new HashSet<Guid>(pair.Value);
                    }
                }
            }
        }
    }
}
