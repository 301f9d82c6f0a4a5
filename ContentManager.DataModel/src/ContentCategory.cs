using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// A category of content. Contents (inherited map from id string to Guid) is the persisted list
    /// of child ids. ChildContents holds the resolved child objects and is kept in step by the add,
    /// remove and UpdateReferences methods.
    /// </summary>
    public class ContentCategory : Content
    {
        public ContentCategory()
        {
            this.ChildContents = new List<Content>();
        }

        // Used to clone the DataModel ContentCategory
        public override void GenerateUniqueIds(IDictionary<Guid, Guid> idMapping, IDataLookupHelper dataHelper)
        {
            // Reset unique id of this node and update the mapping in the idMapping that was passed runtime
            base.GenerateUniqueIds(idMapping, dataHelper);

            // Create a temporary dictionary to house the child contents
            IDictionary<string, Guid> tempDict = new ConcurrentDictionary<string, Guid>();

            // Loop over all child contents ...
            foreach (var pair in this.Contents)
            {
                // and find each one's data model object
                var node = dataHelper.FindContent(pair.Value);

                    // Children the lookup cannot find are left out of the rebuilt map, so cloning
                    // drops them from the category.
                    if (node != null)
                    {
                        // Perform the recursive unique ID generation by calling the child category or 
                        // content's GenerateUniqueIds() where the mapping gets handled as well.
                        node.GenerateUniqueIds(idMapping, dataHelper);

                        // Update the tempDict with the GUID key and the node's Unique. IDs
                        tempDict[node.UniqueId.ToString()] = node.UniqueId;
                    }
            }

            // Clear the Contents and assign the tempDict back to the category
            this.Contents = tempDict;
        }


        public virtual string WorkflowConfiguration
        {
            get
            {
                return this._workflowConfiguration;
            }
            set
            {
                this.ProcessChange<string>(ref this._workflowConfiguration, value, "Workflow configuration");
            }
        }
        string _workflowConfiguration;

        [XmlIgnore]
        public override DynamicUrl DynamicUrl
        {
            get
            {
                return base.DynamicUrl;
            }
            set
            {
                base.DynamicUrl = value;
            }
        }

        public virtual bool AddContent(Content content)
        {
            bool result = false;
            // Null content, or content whose id is already in Contents, is rejected and returns
            // false. The map key is always the id's string form.
            if (content != null && !this.Contents.Values.Contains(content.UniqueId))
            {
                content.Parent = this;
                SetContent(content.UniqueId.ToString(), content.UniqueId, "Contents", BaseLevel.Changed);
                if (!ChildContents.Contains(content))
                    ChildContents.Add(content);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Only wires up the object for an id already present in Contents. It does not mark the
        /// category changed, because the persisted map is untouched.
        /// </summary>
        public virtual bool AddReferencedContent(Content content)
        {
            bool result = false;
            if (content != null && this.Contents.Values.Contains(content.UniqueId))
            {
                content.Parent = this;
                if (!ChildContents.Contains(content))
                    ChildContents.Add(content);
                result = true;
            }
            return result;
        }

        public virtual bool RemoveContent(Content content)
        {
            bool result = false;
            if (content != null)
            {
                // Removal succeeds only if the key equals UniqueId.ToString(). Only then are
                // ChildContents, Parent and the change flag touched.
                if (this.Contents.Remove(content.UniqueId.ToString()))
                {
                    if (ChildContents.Contains(content))
                        ChildContents.Remove(content);
                    content.Parent = null;
                    MarkChanged("Contents");
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the overload taking a Content, this does not reset Parent on the removed child
        /// objects.
        /// </summary>
        public virtual bool RemoveContent(Guid contentId)
        {
            bool result = false;
            if (this.Contents.Remove(contentId.ToString()))
            {
                for (var i = 0; i < ChildContents.Count; ++i)
                {
                    if (ChildContents[i].UniqueId == contentId)
                    {
                        ChildContents.RemoveAt(i);
                    }
                }
                MarkChanged("Contents");
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Always returns 0 for a category.
        /// </summary>
        public virtual int GetVisibleChildCount()
        {
            return 0;
        }

        [XmlIgnore]
        public override TimeSpan Duration
        {
            get
            {
                return base.Duration;
            }
            set
            {
                base.Duration = value;
            }
        }

        [XmlIgnore]
        public override bool UseExactDuration
        {
            get
            {
                return base.UseExactDuration;
            }
            set
            {
                base.UseExactDuration = value;
            }
        }

        [XmlIgnore]
        public override string DurationVariableName
        {
            get
            {
                return base.DurationVariableName;
            }
            set
            {
                base.DurationVariableName = value;
            }
        }

        /// <summary>
        /// Returns a read-only snapshot. Changing the category later does not change a list already
        /// returned.
        /// </summary>
        public override IList<ILevel> Nodes
        {
            get
            {
                var items = new List<ILevel>();
                foreach (var content in this.ChildContents)
                    items.Add(content);
                return items.AsReadOnly();
            }
        }

        /// <summary>
        /// Rebuilds ChildContents from the ids in Contents after the base references are resolved.
        /// Ids with no matching content are skipped without error.
        /// </summary>
        public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
        {
            base.UpdateReferences(data, clearDirty);

            this.ChildContents.Clear();
            foreach (var guid in Contents.Values)
            {
                var child = data.FindContent(guid);
                if (child != null)
                    this.ChildContents.Add(child);
            }
        }

        /// <summary>
        /// Compares this ContentCategory's Contents map with the other instance's Contents map to determine whether a
        /// change has occurred within those collections.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool MatchesChildren(ExternallyReferencedLevel other)
        {
            bool matches = false;
            if (other is ContentCategory)
            {
                var otherCategory = (ContentCategory)other;
                matches = EqualsHelpers.DictionaryEquals<string, Guid>(this.Contents, otherCategory.Contents);
            }
            return matches;
        }

        /// <summary>
        /// Map over our Contents and return all of the child content Guids
        /// </summary>
        /// <returns>
        /// return ouput of Select is an IEnumerable(T) where T which is the Guid data type
        /// </returns>
        public virtual IEnumerable<Guid> ChildContentIds
        {
            get
            {
                // Yields only entries whose key equals the Guid's string form, compared
                // case-insensitively. Entries stored under any other key are excluded.
                return Contents.Where(pair => pair.Key.Equals(pair.Value.ToString(), StringComparison.OrdinalIgnoreCase)).Select(pair => pair.Value);
            }
        }

        /// <summary>
        /// Gathers this ContentCategory's dependent items, which are the base dependent items and its child contents.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Children count as dependents, so they are persisted along with the category.
                var list = new List<ILevel>(base.DependentPersistentItems);
                list.AddRange(ChildContents);
                return list;
            }
        }

        /// <summary>
        /// Performs the adoption of a child level into this ContentCategory's ChildContents.
        /// </summary>
        /// <param name="child">Child ILevel to adopt</param>
        /// <param name="nextSiblingId">
        /// Unique ID of the level that would follow the child in previous contexts.  In here however, we 
        /// just use it to invoke the AddContent() method.  This version of AddChildLevel to kept up-to-date for
        /// API calls.
        /// </param>
        public override void AddChildLevel(ILevel child, Guid nextSiblingId)
        {
            // nextSiblingId is not used, and children that are not Content are ignored. The child
            // is always appended.
            if (child != null)
                if (child is Content)
                    AddContent((Content)child);
        }

        /// <summary>
        /// Performs the adoption of a child content into this ContentCategory's Contents
        /// </summary>
        /// <param name="child">Child level upon which to check for Content instance</param>
        /// <param name="index">int - denoting the position in the List to add the child - always appends for now</param>
        public override void AddChildLevel(ILevel child, int index)
        {
            if (child != null)
                if (child is Content)
                    AddContent((Content)child);
        }

        /// <summary>
        /// Performs the removal of a child level from this ContentCategory's ChildContents.
        /// </summary>
        /// <param name="child">Child ILevel to remove</param>
        public override void DeleteChildLevel(ILevel child)
        {
            if (child != null)
                if (child is Content)
                    RemoveContent((Content)child);
        }

        /// <summary>
        /// Replace the child level here in this ContentCategory Node
        /// </summary>
        /// <param name="child">ILevel - the child to replace</param>
        public override void ReplaceChildLevel(ILevel child)
        {
            if (child is Content)
            {
                Content toReplace = (Content)child;
                // The empty string is passed as the change name for this replacement.
                this.Replace(toReplace, this.ChildContents, "");
            }
        }

        public override bool IsContainerForScheduledItems
        {
            get { return true; }
        }

        public override bool IsNew
        {
            set
            {
                // Uses base.DependentPersistentItems rather than this class's override, so child
                // contents do not get the new IsNew value.
                SetNewNonRecursive(value);

                foreach (var dependentPersistable in base.DependentPersistentItems)
                    dependentPersistable.IsNew = value;
            }
        }

        public override bool IsOriginalItem
        {
            get
            {
                // Always reports true; the setter still forwards to the base.
                return true;
            }
            set
            {
                base.IsOriginalItem = value;
            }
        }

        public override bool IsApproved
        {
            get
            {
                // True only when every child content is approved. Any unapproved child makes it false.
                var approved = true;
                foreach (var content in this.ChildContents)
                {
                    if (!content.IsApproved)
                    {
                        approved = false;
                        break;
                    }
                }
                return approved;
            }
        }

        /// <summary>
        ///   <para>Requests that <b>this</b> object assumes, or "takes on", the state of the specified  <paramref name="source"/> object.</para>
        /// </summary>
        /// <param name="source">
        ///   <para>The <see cref="System.Object" /> to read and assign to <b>this</b> object.</para>
        /// </param>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                var s = (ContentCategory)source;

                // Only WorkflowConfiguration is added here; the children and the Contents map are
                // left to base.Assign.
                this.WorkflowConfiguration = s.WorkflowConfiguration;
            }
        }

        private IList<Content> ChildContents { get; set; }
    }
}
