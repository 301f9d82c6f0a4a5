using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using ContentManager.DataModel.Apps;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Content that has been placed onto a playlist.
    /// </summary>
	[Serializable]
	[XmlInclude(typeof(ScheduledCategory)), XmlInclude(typeof(ScheduledFormatTemplate)), XmlInclude(typeof(ScheduledFormatTemplateRegion))]
	[XmlInclude(typeof(ScheduledSignApp))]
    public class ScheduledContent : ExternallyReferencedLevel, ICompanyItem
    {
        #region Member Variables
        private string _contentName = string.Empty;
        protected IList<Recurrence> _recurrences = new List<Recurrence>();
        private Nullable<Guid> _companyId = null;
        private IList<ScheduledContent> _scheduledContents = new List<ScheduledContent>();
        private IList<Interruption> _interruptions = new List<Interruption>();
        private readonly object _lock = new object();
        private BooleanValue _condition = null;
        private IDictionary<string, string> _variables = new Dictionary<string, string>(Event.Comparer);

        #endregion

        #region Constructors

        public ScheduledContent()
        {
        }

        #endregion

        #region Properties

        #region Logical Scheduled Content

        protected Content _content;
        protected Guid _contentUniqueId;

        /// <summary>
        /// The id of the logical content.
        /// </summary>
        /// <remarks>
        /// We omit serialization for fields that duplicate
        /// this info, or this field. But we need to write it since we have to serialize it,
        /// so that the serializer knows to serialize the derived classes.
        /// </remarks>
        public virtual Guid ContentUniqueId
        {
            get { return this._contentUniqueId; }
            set { this._contentUniqueId = value; }
        }

        /// <summary>
        /// The type of scheduled content.
        /// </summary>
        [XmlIgnore]
        public virtual Type ContentType { get; set; }

        [XmlElement("ContentType")]
        public virtual string SerializableContentType
        {
            // The assembly-qualified name is stored so Type.GetType can rebuild the type on read.
            // A null type writes no element.
            get { return this.ContentType != null? this.ContentType.AssemblyQualifiedName : null; }
            set
            {
                // Reconstruct the type info
                //
                if ( value != null ) 
                {
                    // Type.GetType returns null when the type cannot be resolved, which leaves
                    // ContentType null instead of throwing.
                    this.ContentType = Type.GetType(value);
                }
            }
        }        
       
        /// <summary>
        /// The assigned logical content name - placeholder for serialization only.
        /// DO NOT USE, USE ContentUniqueId.
        /// </summary>
        public virtual string ContentName
        {
            get
            {
                return this._contentName;
            }
            set { this._contentName = value; }
        }


        /// <summary>
        /// The base call runs first so this level's own ids are remapped before the logical content
        /// id and the children are. The content id is only rewritten when the mapping holds it, so
        /// content outside the copied set keeps its original id.
        /// </summary>
        public override void GenerateUniqueIds(System.Collections.Generic.IDictionary<Guid, Guid> idMapping, IDataLookupHelper dataHelper)
        {
            base.GenerateUniqueIds(idMapping, dataHelper);
            Guid val;
            if (idMapping.TryGetValue(_contentUniqueId, out val))
            {
                _contentUniqueId = val;
            }
            foreach (ScheduledContent sc in ScheduledContents)
            {
                sc.GenerateUniqueIds(idMapping, dataHelper);
            }
        }

        /// <summary>
        /// Numbers duplicates of the same logical content by position: the first occurrence keeps
        /// the bare name, later ones get " (n)", where n counts same-content entries before it plus
        /// one. Example: three entries for one content, asking for the third, gives "Name (3)".
        /// Lists over 200 entries skip this and return the plain name.
        /// </summary>
        public static string GetDisplayName(IEnumerable<ScheduledContent> schContents, ScheduledContent schContent)
        {
            // If there are too many pieces of content in this list, we'll bail out early and just return the name.  Otherwise this gets to be a CPU hog.
            //
            if (schContents.Count() > 200)
            {
                return schContent.Name;
            }
            else
            {
                Guid id = schContent.ContentUniqueId;
                int dupCount = 1;
                bool found = false;
                foreach (ScheduledContent sc in schContents)
                {
                    // Reference equality picks out the exact entry asked about; other entries are
                    // matched only by logical content id.
                    if (sc == schContent)
                    {
                        if (dupCount > 1)
                        {
                            return string.Format("{0} ({1})", sc.Name, dupCount);
                        }
                        else
                        {
                            found = true;
                        }
                    }
                    else if (sc.ContentUniqueId == id)
                    {
                        // Once the target is found, the next same-content entry ends the scan with
                        // the current count, so only one extra match is ever examined after the
                        // target.
                        if (found)
                        {
                            return string.Format("{0} ({1})", sc.Name, dupCount);
                        }
                        else
                        {
                            dupCount++;
                        }
                    }
                }
            }

            // Reached when the entry is unique, is the first of its duplicates with none after it,
            // or is not in the list at all.
            return schContent.Name;
        }

        [XmlIgnore]
        public override Type AuditType
        {
            get
            {
                // Prefers the bound content's runtime type, then the stored ContentType, and falls
                // back to the base audit type only when neither is known.
                Type t = base.AuditType;
                if (this.Content != null)
                {
                    t = this.Content.GetType();
                }
                else if (this.ContentType != null)
                {
                    t = this.ContentType;
                }
                return t;
            }
        }

        [XmlIgnore]
        public override string AuditName
        {
            get
            {
                string obName = base.AuditName;
                ILevel parent = this;
                // Walks up until the first Machine ancestor. When one exists its name is appended,
                // e.g. "Clip - (Lobby)".
                while (parent != null && !(parent is Machine))
                   parent = parent.Parent;
                if (parent != null && parent is Machine)
                    obName = string.Format("{0} - ({1})", obName, parent.Name);
                return obName;
            }
        }


        /// <summary>
        /// The bound logical content.
        /// </summary>
        [XmlIgnore]
        public virtual Content Content
        {
            get { return this._content; }
            // The old id is read before anything is assigned, so the change test compares against
            // the previous binding. Name and type are refreshed on every set, but the children are
            // rebuilt only when the id really changes.
            set
            {
                Guid newId = value == null ? Guid.Empty : value.UniqueId;
                Guid oldId = ContentUniqueId;

                this._content = value;
                ContentName = value == null ? string.Empty : value.Name;
                ContentType = value == null ? null : value.GetType();
                if (oldId != newId)
                {
                    // Setting null stores Guid.Empty as the content id.
                    ContentUniqueId = newId;
                    // If the content changed, then we may
                    // have to clear out and rebuild the children to match the regions
                    // that are on the template that is now being pointed at
                    //
                    if (value is FormatTemplate)
                    {
                        // Swapping to a different template discards every existing child and
                        // recreates one region entry per template region. Anything scheduled
                        // inside the old regions is lost.
                        AddRegionsForNewlyAssignedTemplate((FormatTemplate)value);
                    }
                }
            }
        }

        /// <summary>
        /// Binds the content without touching the id, name or type and without rebuilding regions.
        /// This is unlike the Content setter.
        /// </summary>
        public void SetContent(Content c)
        {
            this._content = c;
        }

        private void AddRegionsForNewlyAssignedTemplate(FormatTemplate template)
        {
            // The list is cleared directly, so no Delete bookkeeping or change notification runs
            // for the removed children.
            this._scheduledContents.Clear();
            foreach (FormatTemplateRegion ftr in template.FormatTemplateRegions)
            {
                ScheduledFormatTemplateRegion sftr = new ScheduledFormatTemplateRegion();
                // Each region is marked new and bound through the Content setter, so it gets its
                // own id, name and type.
                sftr.IsNew = true;
                sftr.Content = ftr;
                this.AddContent(sftr);
            }
        }
        #endregion


        #region Children scheduled content

        /// <summary>
        /// The child scheduled content at this level of the hierarchy.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<ScheduledContent> ScheduledContents
        {
            get { return _scheduledContents; }
            set
            {
                // The list instance is kept and only its contents are replaced.
                ReplaceMineWithTheirs(_scheduledContents, value);
            }
        }

        /// <summary>
        /// Find the scheduled content at this level with the specified content id or identifier.
        /// </summary>
        /// <param name="id">The content id to match. This may be either the id or the scheduled content or the content id.</param>
        /// <returns>The scheduled content or null.</returns>
        public virtual ScheduledContent FindScheduledContent(Guid id)
        {
            // Matches either the scheduled id or the logical content id and returns the first hit
            // in list order. When content is scheduled twice, only the first entry is found by
            // content id.
            return ScheduledContents.FirstOrDefault(sc => id == sc.UniqueId || id == sc.ContentUniqueId);
        }

        /// <summary>
        /// Find the scheduled content at this level with the specified name
        /// </summary>
        /// <param name="name">The name to match.</param>
        /// <returns>The scheduled content or null.</returns>
        public virtual ScheduledContent FindScheduledContent(string name)
        {
            // The name match ignores case, and only the first match is returned.
            return ScheduledContents.FirstOrDefault(sc => string.Equals(sc.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Allow for an array serialization form of the child scheduled contents.
        /// </summary>
        [XmlIgnore]
        public virtual ScheduledContent[] SerializableScheduledContents
        {
            // Returns a snapshot array, so changing it does not change the children.
            get { return ScheduledContents.ToArray(); }
            set
            {
                // Clear out any of the existing contents
                //
                _scheduledContents.Clear();
                // Add in the new members
                //
                if ((value != null) && (value.Length > 0))
                {
                    foreach (ScheduledContent sc in value)
                    {
                        // Have to use the AddContent method here, since it contains the logic to handle
                        // the special case of the regions automatically being added when we're serializing
                        // in the top level scheduled template.
                        //
                        this.AddContent(sc);
                    }
                }
            }
        }

		/// <summary>
		/// This is used for serializing ScheduledContents without receing the 
		/// serialization error "There was an error generating the XML Document"
		/// which happens when one serialize a list without root element name.
		/// </summary>
		[XmlElement("ScheduledContents")]
		public ScheduledContentSerializingHelper ScheduledContentHelper
		{
			get
			{
				// A fresh wrapper is built on each read, so changes to the wrapper's list are not
				// written back.
				ScheduledContentSerializingHelper helper = new ScheduledContentSerializingHelper();
				foreach (var scContent in this.SerializableScheduledContents)
				{
					helper.InnerContent.Add(scContent);
				}
				return helper;
			}
			set
			{
				// Clear out any of the existing contents
				//
				if (value != null && value.InnerContent.Any())
				{
					this.SerializableScheduledContents = value.InnerContent.ToArray();
				}
				else
				{
					this.SerializableScheduledContents = null;
				}
			}
		}

		[XmlIgnore]
		public override System.Collections.Generic.IList<ILevel> Nodes
		{
			get
			{
				// Returns a read-only snapshot of the children only; recurrences and interruptions
				// are not nodes.
				List<ILevel> lnodes = new List<ILevel>();
				foreach (ScheduledContent sc in this.ScheduledContents)
				{
					lnodes.Add(sc);
				}
				return lnodes.AsReadOnly();
			}
		}

        /// <summary>
        /// Find the scheduled container that the content belongs to.
        /// </summary>
        /// <returns>The scheduled content.</returns>
        public virtual ScheduledContent FindNearestContainer()
        {
            // Categories and regions count as containers for themselves. Any other item reports
            // its parent only when that parent is scheduled content, and null otherwise.
            return (this is ScheduledCategory || this is ScheduledFormatTemplateRegion) ? this : Parent as ScheduledContent;
        }

        /// <summary>
        /// Recursively find the first ancestor that is a scheduled format template region.
        /// </summary>
        /// <returns>The region or null.</returns>
        public virtual ScheduledFormatTemplateRegion FindParentRegion()
        {
            return this.FindFirstAncestor<ScheduledFormatTemplateRegion>();
        }

        /// <summary>
        /// Recursively find the first ancestor that is a playlist.
        /// </summary>
        /// <returns>The playlist or null.</returns>
        public virtual Playlist FindParentPlaylist()
        {
            return FindFirstAncestor<Playlist>();
        }

        /// <summary>
        /// Recursively find the first ancestor that is a scheduled format template.
        /// </summary>
        /// <returns>The scheduled template or null.</returns>
        public virtual ScheduledFormatTemplate FindParentTemplate()
        {
            return FindFirstAncestor<ScheduledFormatTemplate>();
        }

        /// <summary>
        /// Recursively find the first ancestor that is a channel for this content.
        /// </summary>
        /// <returns>The channel or null.</returns>
        public virtual Channel FindParentChannel()
        {
            return FindFirstAncestor<Channel>();
        }

        #endregion

        #region Bound logical content support

        /// <summary>
        /// Update the internal references, including the chained update references.  Allow clearing the dirty flag to be set as a chained call
        /// down the tree.
        /// </summary>
        /// <param name="data">The data helper to lookup referenced items.</param>
        /// <param name="clearDirty">Clear the dirty flag on all descendents? Not clearing the flag is a much less efficient way to calculate eventual dirty after lookup.</param>
        public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
        {
            // Grab the original id field
            //
            Guid constId = ContentUniqueId;

            // The content is always looked up again from the stored id. If the lookup returns
            // null, the binding is cleared and the id becomes Guid.Empty through the Content
            // setter. If the lookup returns a different template, the regions are rebuilt.
            this.AssignContentFromId(data, constId);

            // And call update references on the children
            //
            foreach (ScheduledContent sc in this.ScheduledContents)
            {
                // Children are updated after the parent, so they are resolved even if the parent's
                // rebind has just replaced them.
                sc.UpdateReferences(data, clearDirty);
            }
        }

        /// <summary>
        /// Lookup and assign the content from the id and name if it's not already valid
        /// </summary>
        /// <param name="data">A data provider</param>
        /// <param name="contentId">The content id</param>
        protected virtual void AssignContentFromId(IEntityLookupHelper data, Guid contentId)
        {
            this.Content = data.FindContent(contentId);
        }

        #endregion

        #region Effective Conditions

        public virtual BooleanValue Condition
        {
            get
            {
                return this._condition;
            }
            set
            {
                this.ProcessChange(ref this._condition, value, "Condition");
            }
        }

        /// <summary>
        /// Return the conditions from this and all parents.
        /// </summary>
        public virtual BooleanValue EffectiveCondition
        {
            get
            {
                // A condition set on this scheduled item overrides the content's own condition.
                // Parents are not consulted here, despite what the summary says.
                BooleanValue c = this._condition;
                if (c == null)
                {
                    if (Content == null)
                    {
                        return null;
                    }
                    else
                    {
                        c = Content.Condition;
                    }
                }
                return c;
            }
        }

        #endregion

        #region Recurrence information

       /// <summary>
        /// The event occurrences on this object.
        /// </summary>
        /// <remarks>
        /// This is an array for the sole purpose of being serialized.
        /// </remarks>
        [XmlArray("Recurrences")]
        public virtual Recurrence[] SerializableRecurrences
        {
            get
            {
                // use the copy to array method so we can protect our member variables
                //
                return Recurrences.ToArray();
            }
            set
            {
                // A null value makes the List constructor throw ArgumentNullException. The list is
                // replaced outright, without any change marking.
                _recurrences = new List<Recurrence>(value);
            }
        }

        /// <summary>
        /// The recurrences.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<Recurrence> Recurrences
        {
            get { return this._recurrences; }
            set
            {
                // The list instance is kept and its contents are swapped.
                this.ReplaceMineWithTheirs(this._recurrences, value);
            }
        }

        /// <summary>
        /// Clear the contents of recurrences.
        /// </summary>
        protected void ClearRecurrences()
        {
            this._recurrences.Clear();
        }

        /// <summary>
        /// Replace the contents of recurrences.
        /// </summary>
        /// <param name="value">The new recurrences.</param>
        protected void ReplaceRecurrences(IList<Recurrence> value)
        {
            this.ClearRecurrences();
            if (value != null)
            {
                foreach (Recurrence recurrence in value)
                {
                    _recurrences.Add(recurrence);
                }
            }
        }

        /// <summary>
        /// Add a recurrence to the collection.
        /// </summary>
        /// <param name="recurrence">The recurrence.</param>
        public virtual void AddRecurrence(Recurrence recurrence)
        {
            this.AddChild(recurrence, this._recurrences, "Recurrences");
        }

        /// <summary>
        /// Remove a recurrence from the collection.
        /// </summary>
        /// <param name="recurrence">The recurrence to remove.</param>
        public virtual void RemoveRecurrence(Recurrence recurrence)
        {
            this._recurrences.Remove(recurrence);
			MarkChanged("Recurrences");
        }

        /// <summary>
        /// Replace one of the recurrences in the collection.
        /// </summary>
        /// <param name="oldRecurrence">The old recurrence.</param>
        /// <param name="newRecurrence">The new recurrence.</param>
        public virtual void ReplaceRecurrence(Recurrence oldRecurrence, Recurrence newRecurrence)
        {
            if (oldRecurrence == null) throw new ArgumentNullException("oldRecurrence");
            if (newRecurrence == null) throw new ArgumentNullException("newRecurrence");
            this.ReplaceChild(oldRecurrence, newRecurrence, this._recurrences, "Recurrences");
        }

        /// <summary>
        /// Replace one of the recurrences at the specified index in the collection with the new recurrence.
        /// </summary>
        /// <param name="index">The zero-based index into the collection for the recurrence to replace.</param>
        /// <param name="newRecurrence">The new recurrence object to set at the specified index in the collection..</param>
        public virtual void ReplaceRecurrenceAt(int index, Recurrence newRecurrence)
        {
            if ((index < 0) || (index >= this._recurrences.Count))
            {
                throw new ArgumentException("Index is out of range of existing recurrences list.");
            }
            if (newRecurrence == null) throw new ArgumentNullException("newRecurrence");
            this.ReplaceChildAt(index, newRecurrence, this._recurrences, "Recurrences");
        }


        /// <summary>
        /// Find the last date of all recurrences and interruptions, or null if any of them has no last date.
        /// </summary>
        public virtual DateTime? LastRecurrenceOrInterruptionDate()
        {
            // Null means the item never ends: a single open-ended recurrence or interruption makes
            // the whole result null, and the loops stop early once that happens. With no
            // recurrences at all the result is also null, so the interruption loop is skipped.
            DateTime? result = null;
            foreach (Recurrence recurrence in this.Recurrences)
            {
                DateTime? recurrenceLastDate = recurrence.LastDate();
                result = ScheduledContent.LatestLastDate(result, recurrenceLastDate);
                if (result == null)
                {
                    break;
                }
            }
            if (result != null)
            {
                // Interruptions can only push the end date later. Example: a recurrence ending on
                // day 10 and an interruption ending on day 12 give day 12.
                foreach (Interruption inter in this.Interruptions)
                {
                    DateTime? recurrenceLastDate = inter.LastDate();
                    result = ScheduledContent.LatestLastDate(result, recurrenceLastDate);
                    if (result == null)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Find the later of two DateTime?'s.
        /// </summary>
        /// <param name="result">One of the dates.</param>
        /// <returns>The later of the dates.</returns>
        private static DateTime? LatestLastDate(DateTime? result, DateTime? recurrenceLastDate)
        {
            // A null argument stands for an open end and wins over any date.
            if (recurrenceLastDate == null)
            {
                result = null;
            }
            else
            {
                // A null running result counts as DateTime.MinValue, so the first real date always
                // replaces it.
                if (recurrenceLastDate.Value > (result ?? DateTime.MinValue))
                {
                    result = recurrenceLastDate.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Collect the scheduled items that have no more recurrences after the specified date.
        /// </summary>
        /// <param name="expireDate">The expire date to compare recurrences against.</param>
        /// <param name="expiredContent">The list to add expired content to.</param>
        public virtual void AddExpiredScheduledContent(DateTime expireDate, IList<ScheduledContent> expiredContent)
        {
            // The parent is checked before its children, so the list comes out in pre-order.
            // Children are checked independently of the parent's result.
            this.CheckAndAddExpiredScheduledContent(expireDate, expiredContent);
            // Keep going to children
            foreach (ScheduledContent sc in this.ScheduledContents)
            {
                sc.AddExpiredScheduledContent(expireDate, expiredContent);
            }
        }

        /// <summary>
        /// Check and possibly add myself to the expired content list.
        /// </summary>
        /// <param name="expireDate">The expire date.</param>
        /// <param name="expiredContent">The list being computed.</param>
        protected virtual void CheckAndAddExpiredScheduledContent(DateTime expireDate, IList<ScheduledContent> expiredContent)
        {
            // An open-ended or recurrence-less item maps to MaxValue and is never reported as
            // expired. The comparison is strict, so an item ending exactly on the expire date is
            // not expired.
            DateTime expireTime = this.LastRecurrenceOrInterruptionDate() ?? DateTime.MaxValue;
            if (expireDate > expireTime)
            {
                expiredContent.Add(this);
            }
        }

        #endregion

        #region Interruption Information

		/// <summary>
		/// Adds an interruption to the collection
		/// </summary>
		/// <param name="interruption">Interruption</param>
		public virtual void AddInterruption(Interruption interruption)
		{
			this.AddChild(interruption, this._interruptions, "Interruptions");
		}

		/// <summary>
		/// Removes an interruption from the collection
		/// </summary>
		/// <param name="interruption">Interruption to remove</param>
		public virtual void RemoveInterruption(Interruption interruption)
		{
			this._interruptions.Remove(interruption);
			MarkChanged("Interruptions");
		}

		/// <summary>
		/// Replaces an interruption in the collection
		/// </summary>
		/// <param name="oldInterruption">Old interruption</param>
		/// <param name="newInterruption">New interruption</param>
		public virtual void ReplaceInterruption(Interruption oldInterruption, Interruption newInterruption)
		{
			if (oldInterruption == null) throw new ArgumentNullException("oldInterruption");
			if (newInterruption == null) throw new ArgumentNullException("newInterruption");
			this.ReplaceChild(oldInterruption, newInterruption, this._interruptions, "Interruptions");
		}

		/// <summary>
		/// Replaces an interruption at a certain index in the list
		/// </summary>
		/// <param name="index">Index to replace at</param>
		/// <param name="newInterruption">New interruption to add at index</param>
		public virtual void ReplaceInterruptionAt(int index, Interruption newInterruption)
		{
			if ((index < 0) || (index >= this._interruptions.Count))
			{
				throw new ArgumentException("Index is out of range of existing interruptions list.");
			}
			if (newInterruption == null) throw new ArgumentNullException("newInterruption");
			this.ReplaceChildAt(index, newInterruption, this._interruptions, "Interruptions");
		}

        [XmlIgnore]
        public virtual IEnumerable<Interruption> Interruptions
        {
            get { return this._interruptions; }
            // The list instance is kept and its contents are swapped.
            protected internal set { ReplaceMineWithTheirs(this._interruptions, value); }
        }

        /// <summary>
        /// An array form of the data for serialization purposes.
        /// </summary>
        [XmlArray("Interruptions")]
        public virtual Interruption[] SerializableInterruptions
        {
            get { return Interruptions.ToArray(); }
            // A null value makes the List constructor throw ArgumentNullException. The list is
            // replaced outright, without any change marking.
            set { this._interruptions = new List<Interruption>(value); }
        }

        /// <summary>
        /// Check to see if any of the recurrences on this scheduled content occur on a specific date.
        /// </summary>
        /// <param name="dt">The date to check.</param>
        /// <returns>True or false.</returns>
        public virtual bool OccursOn(DateTime dt)
        {
            // Only recurrences are checked; interruptions do not affect the result.
            bool res = false;
            foreach (Recurrence rec in this.Recurrences)
            {
                if (rec.OccursOn(dt))
                {
                    res = true;
                    break;
                }
            }
            return res;
        }


        #endregion

        #region Overridable Behavior Launching

		/// <summary>
		/// Any and all appropriate click-related behaviors. Is Serialized.
		/// </summary>
		public virtual CommonShared.MiscUtilityFunctions.SerializingXmlItemHelper ClickBehaviors { get; set; }

		/// <summary>
		/// Any and all appropriate play-related behaviors. Is Serialized.
		/// </summary>
		public virtual CommonShared.MiscUtilityFunctions.SerializingXmlItemHelper PlayBehaviors { get; set; }

		/// <summary>
		/// Gets or sets the collection of triggered behaviors.
		/// </summary>
		/// <value>Collection of triggered behaviors</value>
		public virtual CommonShared.MiscUtilityFunctions.SerializingXmlItemHelper TriggeredBehaviors { get; set; }

		/// <summary>
		/// Gets or sets the collection of rules.
		/// </summary>
		/// <value>Collection of rules</value>
		public virtual CommonShared.MiscUtilityFunctions.SerializingXmlItemHelper Rules { get; set; }

		/// <summary>
		/// Get or sets the InTransition to Use. Is serialized.
		/// </summary>
		public virtual CommonShared.MiscUtilityFunctions.SerializingXmlItemHelper InTransition { get; set; }

		/// <summary>
		/// Get or sets the OutTransition to Use. Is serialized.
		/// </summary>
		public virtual CommonShared.MiscUtilityFunctions.SerializingXmlItemHelper OutTransition { get; set; }

		#endregion

        #region Variables
        [XmlIgnore]
        [ExternalProperty("property_variables")]
        public virtual IDictionary<string, string> Variables
        {
            get { return this._variables; }
            // The dictionary instance keeps its comparer because only its contents are changed.
            set { ProcessDictionaryChange(this._variables, value, "Variables"); }
        }

        [XmlIgnore]
        public virtual string DbSerializableVariables
        {
            get
            {
                return Util.JsonDictionarySerializer.Serialize(this._variables);
            }
            set
            {
                // Fills the existing dictionary, so the comparer stays the same.
                Util.JsonDictionarySerializer.Deserialize(value, this._variables);
            }
        }

        public virtual Util.SerializableDictionary<string, string> SerializableVariables
        {
            get { return new Util.SerializableDictionary<string, string>(Variables); }
            set
            {
                // Entries are added one at a time, so a key repeated under the shared comparer
                // throws on Add.
                _variables.Clear();
                if (value != null)
                {
                    foreach (KeyValuePair<string, string> item in value)
                        _variables.Add(item);
                }
            }
        }

        /// <summary>
        /// Only double, int, bool and TimeSpan are supported; other types log an error and return
        /// false. Parsing uses the current culture's TryParse overloads. On failure, value stays
        /// default(T).
        /// </summary>
        public virtual bool TryGetTypedVariable<T>(string varName, bool includeContext, out T value)
        {
            value = default(T);
            string varValue;
            if (!TryGetVariableValue(varName, includeContext, out varValue))
                return false;

            bool result;

            if (typeof(T) == typeof(double))
            {
                double tmp;
                result = double.TryParse(varValue, out tmp);
                if (result)
                {
                    // Boxing to object is needed because a concrete type cannot be cast straight
                    // to T.
                    object o = tmp;
                    value = (T)o;
                }
            }
            else if (typeof(T) == typeof(int))
            {
                int tmp;
                result = int.TryParse(varValue, out tmp);
                if (result)
                {
                    object o = tmp;
                    value = (T)o;
                }
            }
            else if (typeof(T) == typeof(bool))
            {
                bool tmp;
                result = bool.TryParse(varValue, out tmp);
                if (result)
                {
                    object o = tmp;
                    value = (T)o;
                }
            }
            else if (typeof(T) == typeof(TimeSpan))
            {
                TimeSpan tmp;
                result = TimeSpan.TryParse(varValue, out tmp);
                if (result)
                {
                    object o = tmp;
                    value = (T)o;
                }
            }
            else
            {
                Logging.Logger.Error("Unexpected type passed to TryGetTypedVariable: " + typeof(T) + ". Ignoring.");
                return false;
            }

            if (!result)
            {
                Logging.Logger.Warn("ScheduledContent: did not understand " + varName + " +  variable value \"" + varValue + "\". Ignoring.");
                return false;
            }

            return result;
        }

        public virtual void CollectAllVariables(IDictionary<string, Tuple<ILevel, string>> dict, DatabaseSettings settings)
        {
            // Ancestors and the bound content are collected first, and this item's own variables
            // last. Because of that order, the nearest definition overwrites inherited ones in the
            // dictionary.
            lock (_lock)
            {
                // Below a playlist, inheritance continues from the playlist's parent channel or
                // location. The playlist itself contributes nothing.
                if (Parent is Playlist)
                {
                    if (Parent.Parent is Channel)
                        ((Channel)Parent.Parent).CollectAllVariables(dict, settings);
                    else if (Parent.Parent is Location)
                        ((Location)Parent.Parent).CollectAllVariables(dict, settings);
                }
                else if (Parent is ScheduledContent)
                    ((ScheduledContent)Parent).CollectAllVariables(dict, settings);

                if (Content != null)
                    Content.CollectAllVariables(dict, settings);

                foreach (KeyValuePair<string, string> item in _variables)
                    dict[item.Key] = new Tuple<ILevel, string>(this, item.Value);
            }
        }

        /// <summary>
        /// Lookup order is this item's own variables, then the bound content's variables, then,
        /// only with includeContext, the scheduled parent chain. Playlists and channels are not
        /// searched here, unlike in CollectAllVariables.
        /// </summary>
        public virtual bool TryGetVariableValue(string name, bool includeContext, out string value)
        {
            bool result = false;
            lock (_lock)
            {
                result = _variables.TryGetValue(name, out value);

                if (!result && Content != null)
                    result = Content.Variables.TryGetValue(name, out value);

                if (!result && includeContext && this.Parent is ScheduledContent)
                    result = ((ScheduledContent)Parent).TryGetVariableValue(name, true, out value);
            }
            return result;
        }

        #endregion

        #endregion

        #region Methods

        #region ILevel/ExternallyReferencedLevel

        /// <summary>
        /// Children that are not scheduled content are ignored without error.
        /// </summary>
        public override void AddChildLevel(ILevel child, Guid nextSiblingId)
        {
            // the scheduled content does have its own helper methods for
            // adding children, loop over to the scheduled Contents and then add
            //
            if ((child != null) && (child is ScheduledContent))
            {
                // The insert position comes from the id of the sibling that should follow the new
                // child.
                int idx = this.IndexOfId<ScheduledContent>(nextSiblingId, this._scheduledContents);
                this.AddContent(idx, (ScheduledContent)child);
            }
        }
        public override void AddChildLevel(ILevel child, int index)
        {
            // the scheduled content does have its own helper methods for
            // adding children, loop over to the scheduled Contents and then add
            //
            if ((child != null) && (child is ScheduledContent))
            {
                this.AddContent(index, (ScheduledContent)child);
            }
        }

        public override void DeleteChildLevel(ILevel child)
        {
            if ((child != null) && (child is ScheduledContent))
            {
                this.DeleteContent((ScheduledContent)child);
            }
        }

        public override void ReplaceChildLevel(ILevel child)
        {
            if ((child != null) && (child is ScheduledContent))
            {
                this.Replace((ScheduledContent)child, this._scheduledContents, "Scheduled content");
            }
        }


        #endregion

        #region Add, Delete, Move Child Schedule items

        /// <summary>
        /// Add the scheduled item to the end of the collection.
        /// </summary>
        /// <param name="content">The content.</param>
        public virtual void AddContent(ScheduledContent content)
        {
            this.AddContent(_scheduledContents.Count, content);
        }
        /// <summary>
        /// Add the scheduled item to the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="content">The content.</param>
        public virtual void AddContent(int index, ScheduledContent content)
        {
            this.Add(index, content, _scheduledContents, "Scheduled content");
        }

        public virtual int IndexOfScheduledContent(ScheduledContent sc)
        {
            return this._scheduledContents.IndexOf(sc);
        }

        /// <summary>
        /// Schedule the specified content.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="content">The content.</param>
        public virtual ScheduledContent Schedule(IEntityLookupHelper dataHelper, int index, Content content)
        {
            ScheduledContent sc = null;
            if (content is ContentCategory)
            {
                sc = new ScheduledCategory();
            }
            else if (content is FormatTemplateRegion)
            {
                sc = new ScheduledFormatTemplateRegion();
            }
            else if (content is ContentManager.DataModel.Apps.SignApp)
            {
                sc = new ScheduledSignApp();
            }
            else
            {
                sc = new ScheduledContent();
            }
            // The new item is marked new and bound before it is attached. For a template this
            // builds its regions.
            sc.IsNew = true;
            sc.Content = content;
            // Any recurrences added during binding are dropped; only a copy of the content's
            // suggested recurrence is kept.
            sc._recurrences.Clear();
            Recurrence rec = null;
            if (content.SuggestedRecurrence != null)
            {
                rec = BaseLevel.CopyLevel(content.SuggestedRecurrence);
                rec.IsCompanyItem = true;
                sc.AddRecurrence(rec);
            }
            
            // The item is added to this parent before its own children are scheduled.
            this.AddContent(index, sc);

            if (content is ContentCategory)
            {
                ContentCategory cat = (ContentCategory)content;
                int j = 0;
                // Category members are scheduled recursively in dictionary order. Members the
                // lookup cannot find are skipped without leaving a gap in the indices.
                foreach (Guid guid in cat.Contents.Values)
                {
                    Content childContent = dataHelper.FindContent(guid);
                    if (childContent != null)
                    {
                        sc.Schedule(dataHelper, j++, childContent).Parent = sc;
                    }
                }
            }

            return sc;
        }

        /// <summary>
        /// Delete the item from the collection.
        /// </summary>
        /// <param name="schContent">The item to delete.</param>
        public virtual void DeleteContent(ScheduledContent schContent)
        {
            // The item is removed here and then searched for in every descendant. This removes it
            // wherever it appears in the subtree, at the cost of a full recursive pass.
            this.Delete(schContent, _scheduledContents, "Scheduled content");

            foreach (ScheduledContent sc in this.ScheduledContents)
            {
                sc.DeleteContent(schContent);
            }
        }

        /// <summary>
        /// Move the item to the specified index.
        /// </summary>
        /// <param name="index">The index to move to.</param>
        /// <param name="schContent">The item to move.</param>
        public virtual bool MoveContent(int index, ScheduledContent schContent)
        {
            return this.Move(index, schContent, _scheduledContents, "Scheduled content");
        }
        #endregion

        #region Iteration Support

        public virtual void IterateScheduledContents(LevelIterator<ScheduledContent> iterator)
        {
            if (iterator != null)
            {
                bool keepGoing;
                IterateScheduledContents(this, iterator, out keepGoing);
            }
        }

        /// <summary>
        /// Visits in pre-order. A false keepGoing stops the whole walk, because it propagates back
        /// up through the out parameter.
        /// </summary>
        private static void IterateScheduledContents(ScheduledContent sc, LevelIterator<ScheduledContent> iterator, out bool keepGoing)
        {
            iterator.Invoke(sc, out keepGoing);

            if (keepGoing)
            {
                // The children are copied first, so the iterator may add or remove children
                // without breaking the loop.
                List<ScheduledContent> lsc = sc.ScheduledContents.ToList();
                foreach (ScheduledContent scChild in lsc)
                {
                    IterateScheduledContents(scChild, iterator, out keepGoing);
                    if (!keepGoing)
                    {
                        break;
                    }
                }
            }
        }

        #endregion

        #region ID Translation Methods

        /// <summary>
        /// Find the scheduled content unique id that corresponds to the global id, in the provided
        /// collection, given the index out of repetitive members
        /// </summary>
        /// <param name="scheduledContents">The collection of scheduled contents</param>
        /// <param name="globalId">The id of the logical content that was scheduled</param>
        /// <param name="index">The index out of duplicates - 0 based</param>
        /// <returns>The matching Guid, or Guid.Empty</returns>
        public static Guid FromGlobalIdToScheduledId<T>(IEnumerable<T> scheduledContents, Guid globalId, int index)
            where T : ScheduledContent
        {
            // Example: with the content order A, B, A, A and index 1, the second A is returned. An
            // index past the duplicates gives Guid.Empty.
            Guid result = Guid.Empty;
            int count = 0;
            foreach (T t in scheduledContents)
            {
                ScheduledContent sc = t;
                if (sc.ContentUniqueId == globalId)
                {
                    if (count == index)
                    {
                        result = sc.UniqueId;
                        break;
                    }
                    count++;
                }
            }
            return result;
        }

        /// <summary>
        /// Find the matching content id for the provided scheduled id and the collection of scheduled contents.
        /// </summary>
        /// <param name="scheduledContents">The collection of scheduled contents</param>
        /// <param name="schContentId">The scheduled content id.</param>
        /// <param name="globalId">The global content id.</param>
        /// <param name="index">The index out of duplicates for the content id - 0 based</param>
        public static void FromScheduledIdToGlobalId<T>(IEnumerable<T> scheduledContents, Guid schContentId, out Guid globalId, out int index)
            where T : ScheduledContent
        {
            // This is the inverse of FromGlobalIdToScheduledId. index counts how many earlier
            // entries share the same content id, e.g. the third A in A, B, A, A gives index 2. An
            // unknown id leaves Guid.Empty and 0.
            globalId = Guid.Empty;
            index = 0;

            // Make this a dictionary for consistent behavior if duplicates
            //
            IDictionary<Guid, int> counter = new System.Collections.Concurrent.ConcurrentDictionary<Guid, int>();
            foreach (T t in scheduledContents)
            {
                ScheduledContent sc = t;
                if (sc.UniqueId == schContentId)
                {
                    globalId = sc.ContentUniqueId;
                    counter.TryGetValue(sc.ContentUniqueId, out index);
                    break;
                }
                else
                {
                    // A first sighting stores 1, and later ones add one. The count therefore
                    // equals the number of earlier entries, which is what the 0-based index needs.
                    int val = 1;
                    if (counter.TryGetValue(sc.ContentUniqueId, out val))
                    {
                        val++;
                    }
                    else
                    {
                        val = 1;
                    }
                    counter[sc.ContentUniqueId] = val;
                }
            }
        }

        #endregion

        #region Resolution

        /// <summary>
        /// Resolve any Variable References contained by this Scheduled Content.
        /// </summary>
        protected internal virtual void ResolveFromVariables(IPlayerContext context)
        {
            // The base version only passes resolution on to the children. Overrides resolve their
            // own references.
            foreach (ScheduledContent child in ScheduledContents)
                child.ResolveFromVariables(context);
        }

        #endregion

        protected internal override void PostCopy(IDataLookupHelper dataHelper, ExternallyReferencedLevel source)
        {
            ScheduledContent s = source as ScheduledContent;
            if (s != null)
            {
                Playlist sourcePlaylist = s.FindParentPlaylist();
                Playlist targetPlaylist = this.FindParentPlaylist();
                this.PostCopy(dataHelper, sourcePlaylist, targetPlaylist, s);
            }
        }

        private void AddChild<T>(T child, IList<T> items, string propName)
            where T : BaseLevel, ICompanyItem
        {
            items.Add(child);
            child.IsCompanyItem = true;
            MarkChanged(propName);
        }

        private void ReplaceChild<T>(T oldChild, T newChild, IList<T> items, string propName)
            where T : BaseLevel, ICompanyItem
        {
            // An equal replacement is a no-op with no change mark. An oldChild not in the list
            // gives an index of -1, and the indexer then throws.
            if (!oldChild.Equals(newChild))
            {
                int index = items.IndexOf(oldChild);
                items[index] = newChild;
                newChild.IsCompanyItem = true;
                MarkChanged(propName);
            }
        }

        private void ReplaceChildAt<T>(int index, T newChild, IList<T> items, string propName)
            where T : BaseLevel, ICompanyItem
        {
            if (!items[index].Equals(newChild))
            {
                items[index] = newChild;
                newChild.IsCompanyItem = true;
                MarkChanged(propName);
            }
        }

        /// <summary>
        /// Children are paired with the source by position, which assumes both trees have the same
        /// shape after the copy. A source with fewer nodes throws.
        /// </summary>
        private void PostCopy(IDataLookupHelper dataHelper, Playlist sourcePlaylist, Playlist targetPlaylist, ScheduledContent source)
        {
            if (this.Content != null)
            {
                this.AddIdReference(this.Content, "ScheduledContent", this.UniqueId.ToString());
            }
            // A missing playlist is only logged; the copy continues with null playlists.
            if ((sourcePlaylist == null) || (targetPlaylist == null))
            {
                Logging.Logger.Warn(string.Format("Scheduled items do not belong to a playlist source={0} target={1}", source, this));
            }
            for (int i = 0; i < this.Nodes.Count; i++)
            {
                ILevel childMe = this.Nodes[i];
                if (childMe is ScheduledContent)
                {
                    ILevel childSource = source.Nodes[i];
                    ((ScheduledContent)childMe).PostCopy(dataHelper, sourcePlaylist, targetPlaylist, (ScheduledContent)childSource);
                }
            }
        }

        #endregion

        #region Implement ILevel
        public override void Assign(object source)
        {
            // When Cloning is false, the target takes the source's recurrences, children and
            // variables, not copies. The content is assigned through the field, so no region
            // rebuild happens.
            if (this != source)
            {
                base.Assign(source);
                ScheduledContent sc = (ScheduledContent)source;
                this.CompanyId = sc.CompanyId;
                this._content = sc.Content;
                this.ContentType = sc.ContentType;
                this.ContentName = sc.ContentName;
                this.ContentUniqueId = sc.ContentUniqueId;
                this.Recurrences = Cloning ? CloneEnumerable(sc.Recurrences) : sc.Recurrences;
                this.ScheduledContents = Cloning ? CloneEnumerable(sc.ScheduledContents) : sc.ScheduledContents;
                this.Variables = Cloning ? CloneDictionary(sc.Variables) : sc.Variables;
            }
        }

        #endregion

        #region Implement PersistentItem

        protected override IList<ILevel> DependentPersistentItems
		{
			get { return new List<ILevel>(base.DependentPersistentItems); }
		}

        #endregion

        #region ICompanyItem Members

        [XmlIgnore]
        public virtual Guid? CompanyId
        {
            get
            {
                return this._companyId;
            }
            // The value is always pushed down to the children, even when it is unchanged, so the
            // whole subtree keeps the same company.
            set
            {
                this._companyId = value;
                // Don't need to check for equality first because we have to pass the company ID down the tree
                foreach (ILevel child in this.Nodes)
                {
                    ICompanyItem ci = child as ICompanyItem;
                    if (ci != null)
                    {
                        ci.CompanyId = value;
                    }
                }
            }
        }

        [XmlIgnore]
        public virtual bool IsCompanyItem
        {
            // Always reports true, and the setter ignores any value passed in.
            get { return true; }
            set
            {
                // We don't want anyone to set us to be externally linked.
                //
            }
        }

        #endregion
    }
}
