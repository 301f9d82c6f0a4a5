/*
 * Links a label name to event collections registered with a shared EventCollectionHelper, and
 * turns their change events into callbacks that carry the full prefixed collection name.
 * ListenForCollectionChanges prefixes and records the name, then registers HandleLabelValueChanged
 * with the helper. That handler looks the name back up before it invokes OnLabelValueChanged.
 * Dispose uses the recorded names to unregister every collection.
 */
using Common.DataManagement;
using RENRORIX;
using RENRORIX.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Component.Labeling
{
    public abstract class BaseLabelSet : IDisposable
    {
        /// <summary>
        /// Receives the helper's name for the collection that changed, including the label prefix,
        /// such as "Btn.Duration".
        /// </summary>
        public delegate void OnLabelValueChangedDelegate(string fullLabelName);

        /// <summary>
        /// Placed into the any inherited label class and whose purpose is to retrieve any values from variable container instance.
        /// </summary>
        protected IVariableContainer _VariableContainer;
        protected EventCollectionHelper _ExternalEcHelper;

        /// <summary>
        /// Delegate that is called when any value that is registered thought this class has changed.
        /// </summary>
        public OnLabelValueChangedDelegate OnLabelValueChanged;
        
        /// <summary>
        /// The parent name of this label.
        /// </summary>
        public string LabelName { get;private set; }

        /// <summary>
        /// Names this instance registered with the helper, kept without duplicates so Dispose can
        /// unregister each one.
        /// </summary>
        protected List<string> _CollectionsListenedFor = new List<string>();

        public BaseLabelSet(string labelName, OnLabelValueChangedDelegate callbackOnChanged, EventCollectionHelper externalHelper)
        {
            LabelName = labelName;
            _ExternalEcHelper = externalHelper;
            if (callbackOnChanged != null)
                OnLabelValueChanged += callbackOnChanged;
        }

        public void ListenForCollectionChanges(string nameForCollection, IMCPSystemEventCollection collection)
        {
            // Does nothing unless the collection has at least one event, a helper exists and a
            // name is given.
            if (collection?.Events != null && collection.Events.Any() && _ExternalEcHelper != null && !string.IsNullOrEmpty(nameForCollection))
            {
                // append label name onto the beginning of the variable and if it is already present do not append it
                if (!nameForCollection.StartsWith(this.LabelName))
                    nameForCollection = GetNameWithLabelPrefix(nameForCollection);

                if (!_CollectionsListenedFor.Contains(nameForCollection))
                    _CollectionsListenedFor.Add(nameForCollection);

                // The helper registration runs on every call, even when the name was already
                // recorded.
                _ExternalEcHelper.Add(nameForCollection, collection, HandleLabelValueChanged);
            }
        }

        protected void HandleLabelValueChanged(IMCPSystemEventCollection eventTriggered)
        {
            if (eventTriggered != null && _ExternalEcHelper != null && OnLabelValueChanged != null)
            {
                string nameOfCollection = _ExternalEcHelper.GetNameOfCollection(eventTriggered);

                if (!string.IsNullOrEmpty(nameOfCollection))
                {
                    OnLabelValueChanged(nameOfCollection);
                }
            }
        }

        /// <summary>
        /// Removes the "LabelName." prefix, so with label "Btn" the input "Btn.Duration" gives
        /// "Duration". Null, empty or unprefixed names come back unchanged.
        /// </summary>
        public string GetNameWithouLabelPrefix(string name)
        {
            string nameWithoutPrefix = name;
            if (!string.IsNullOrEmpty(name))
            {
                string prefix = $"{this.LabelName}.";
                if (name.StartsWith(prefix))
                    nameWithoutPrefix = name.Remove(0, prefix.Length);
            }
            return nameWithoutPrefix;
        }


        /// <summary>
        /// Returns null for an empty label. A null appendedName still yields "Btn.", because
        /// interpolation writes null as empty.
        /// </summary>
        public static string GetNameWithLabelPrefix(string label, string appendedName)
        {
            if (string.IsNullOrEmpty(label))
                return null;
            return $"{label}.{appendedName}";
        }

        public string GetNameWithLabelPrefix(string appendedName)
        {
            return GetNameWithLabelPrefix(this.LabelName, appendedName);
        }


        /// <summary>
        /// Unregistering depends on the helper. If the helper is already null, the recorded names
        /// stay and only the callback is dropped, so a second call does nothing more.
        /// </summary>
        public virtual void Dispose()
        {
            if (_ExternalEcHelper != null)
            {
                if (_CollectionsListenedFor != null && _CollectionsListenedFor.Any())
                {
                    foreach (string name in _CollectionsListenedFor)
                    {
                        _ExternalEcHelper.Remove(name);
                    }
                }

                _CollectionsListenedFor?.Clear();

                _ExternalEcHelper = null;
            }
            OnLabelValueChanged = null;
        }
    }
}
