using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;


namespace ContentManager.DataModel
{
  /// <summary>
	/// Represents the level for a presentation template.
	/// </summary>
  [Serializable]
#if EXTERNAL_PROPERTIES
  [ExternalProperty(DictionaryKeyPropertyName = "property_template", AlwaysRecord=true)]
#endif
  [XmlInclude(typeof(FormatTemplateRegion))]
	public class FormatTemplate : Content,  ICategoryChild
	{
    #region Constructors

    /// <summary>
		/// Initialize a new instance of <c>FormatTemplate</c>.
		/// </summary>
		public FormatTemplate() {}

		/// <summary>
		/// Initialize a new instance of <c>FormatTemplate</c> specifying a back color.
		/// </summary>
		/// <param name="backColor"></param>
		protected FormatTemplate(Color backColor) : base(backColor) {}
    #endregion

    /// <summary>
    /// Inherited. Generates new GUIDs for the item and all of its children, saving
    /// those ID's for post-deployment resolution of cross-component references.
    /// </summary>
    /// <param name="idMapping">Dictionary where each key is an old Guid and each value is its replacement Guid.</param>
    public override void GenerateUniqueIds(IDictionary<Guid, Guid> idMapping, IDataLookupHelper dataHelper)
    {
      base.GenerateUniqueIds(idMapping, dataHelper);

      // Generate new IDs for it's dependent regions.
      foreach (FormatTemplateRegion child in _formatTemplateRegions)
      {
        child.GenerateUniqueIds(idMapping, dataHelper);
      }

      // Ensure this region's Sequence ID is pointing to the corrrect region's new ID if it's going to be exported.
      Guid newSequenceRegionId;
      if (idMapping.TryGetValue(_sequenceRegionId, out newSequenceRegionId))
      {
        _sequenceRegionId = newSequenceRegionId;
      }
    }

    /// <summary>
    /// Initialize a new instance with the default width/height, and a non-null name.
    /// </summary>
    public virtual void Initialize(IDataLookupHelper dataHelper, string nameTemplate)
    {
      // Establish a default name based on the number of templates in the project.
      if (nameTemplate == null)
        nameTemplate = NameTemplate;
      int count = dataHelper.FindTemplateItems().Count + 1;
      Name = string.Format(nameTemplate, count);

      SuggestedRecurrence = new Recurrence();

      // set a reasonable starting size
      Width = 1280;
      Height =  768;
    }

    #region Overrides requiring redefined/disabled behavior
    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    public override string BarCodesText
    {
      get { return base.BarCodesText; }
      set { base.BarCodesText = value; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    public override bool IsBarCodeRegularExpression
    {
      get { return base.IsBarCodeRegularExpression; }
      set { base.IsBarCodeRegularExpression = value; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    public override Guid Advertiser
    {
      get { return base.Advertiser; }
      set { base.Advertiser = value; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    public override bool IsLogged
    {
      get { return base.IsLogged; }

      set { base.IsLogged = value; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [ExternalProperty("property_backgroundColor", false, false, 100, "background", false)]
    public override string BackColorHtml
    {
      get { return base.BackColorHtml; }

      set { base.BackColorHtml = value; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    public override DynamicUrl DynamicUrl
    {
      get { return base.DynamicUrl; }
      set { base.DynamicUrl = value; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    public override IEnumerable<DynamicUrl> AdditionalResources
    {
      get { return base.AdditionalResources; }
      set { base.AdditionalResources = value; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    public override TimeSpan Duration
    {
      get { return TimeSpan.Zero; }
      set { }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [Browsable(false)]
    [XmlIgnore]
    public override long DurationTicks
    {
      get { return Duration.Ticks; }
      set { }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    public override bool UseExactDuration
    {
      get { return base.UseExactDuration; }
      set { }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    public override string DurationVariableName
    {
      get { return base.DurationVariableName; }
      set { base.DurationVariableName = value; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    public override bool ParentIdSpecified
    {
      get { return true; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    public override bool WorkflowStatusSpecified
    {
      get { return false; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    public override bool IsOriginalItemSpecified
    {
      get { return true; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    public override bool RelatedItemIdSpecified
    {
      get { return true; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    public override bool WorkflowInfoSpecified
    {
      get { return true; }
    }

    [ExternalProperty("property_backgroundLocation", false, false, 120, "background", false)]
    public virtual DynamicUrl BackgroundUrl
    {
      get { return _backgroundUrl; }
      set { ProcessChange(ref _backgroundUrl, value, "Background", Changed); }
    }
    #endregion

    /// <summary>Gets or sets the framework regions in this framework.</summary>
    /// <value></value>
    [XmlIgnore]
    public virtual IEnumerable<FormatTemplateRegion> FormatTemplateRegions
    {
      get { return (_formatTemplateRegions); }

      protected internal set { this.ReplaceMineWithTheirs(_formatTemplateRegions, value); }
    }

    /// <summary>
    /// Implemented in order to enable insertion of framework regions in tree view.
    /// </summary>
    [XmlIgnore]
    public override IList<ILevel> Nodes
    {
      get
      {
        List<ILevel> nodes = new List<ILevel>();
        foreach (FormatTemplateRegion region in FormatTemplateRegions)
        {
          nodes.Add(region);
        }
        return (nodes.AsReadOnly());
      }
    }

    /// <summary>
    /// Inherited. Regions contained inside of this template. Template formatting
    /// of the presentation level will create a value of this type, too.
    /// </summary>
    public virtual FormatTemplateRegion[] Regions
    {
      get { return (new List<FormatTemplateRegion>(FormatTemplateRegions).ToArray()); }
      set
      {
        _formatTemplateRegions.Clear();
        if (value != null)
        {
          foreach (FormatTemplateRegion region in value)
          {
            AddRegion(region);
          }
        }
      }
    }

    /// <summary>
    /// Add the specified region to the end of the collection.
    /// </summary>
    /// <param name="region"></param>
    public virtual void AddRegion(FormatTemplateRegion region)
    {
      AddRegion(_formatTemplateRegions.Count, region);
    }

    /// <summary>
    /// Insert the specified region at the given index.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="region"></param>
    public virtual void AddRegion(int index, FormatTemplateRegion region)
    {
      if (region == null)
        return;
      FormatTemplateRegion subscriptionRegion = DisallowScrollingSubtype(region);
      if (Add(index, subscriptionRegion, _formatTemplateRegions, "Regions"))
      {
        subscriptionRegion.Template = this;
      }
    }

    /// <summary>
    /// Inherited. Searches for the specified region, and returns the associated index.
    /// </summary>
    /// <param name="regionId"></param>
    /// <returns></returns>
    public virtual int IndexOfRegion(Guid regionId)
    {
      int index = -1;
      for (int i = 0; i < _formatTemplateRegions.Count; ++i)
      {
        if (_formatTemplateRegions[i].UniqueId == regionId)
        {
          index = i;
          break;
        }
      }
      return (index);
    }
    
    /// <summary>
    /// Finds the region at the specified GUID.
    /// </summary>
    /// <param name="regionId"></param>
    /// <returns></returns>
    public virtual FormatTemplateRegion RegionById(Guid regionId)
    {
      FormatTemplateRegion region = null;
      foreach (FormatTemplateRegion r in FormatTemplateRegions)
	    {
        if (r.UniqueId == regionId)
        {
          region = r;
          break;
        }
	    }
      return region;
    }


    /// <summary>
    /// Finds the region at the specified index.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public virtual FormatTemplateRegion RegionByIndex(int index)
    {
      return _formatTemplateRegions[index];
    }


    /// <summary>
    /// Finds the region with the given name, ignoring case.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public virtual FormatTemplateRegion RegionByName(string name)
    {
      return FormatTemplateRegions.FirstOrDefault(ftr => string.Equals(ftr.Name, name, StringComparison.CurrentCultureIgnoreCase));
    }

	  /// <summary>
    /// If the given framework region is actually a subscription, we need to convert it to
    /// a framework so that the player knows how to play it.  This will NOT happen in the database.
    /// (this because we don't want to update the database with a framework region row.
    /// No longer supports scrolling regions, converts them into FormatTemplateRegion instead.
    /// </summary>
    /// <param name="maybeScrollingSubtype"></param>
    /// <returns></returns>
    public static FormatTemplateRegion DisallowScrollingSubtype(FormatTemplateRegion maybeScrollingSubtype)
    {
      FormatTemplateRegion region = maybeScrollingSubtype;
      ScrollingFormatTemplateRegion scrollingFormatTemplateRegion = region as ScrollingFormatTemplateRegion;
      if (scrollingFormatTemplateRegion != null)
      {
        region = new FormatTemplateRegion(scrollingFormatTemplateRegion);
      }
      return (region);
    }

    /// <summary>
    /// Delete the specified region from the collection.
    /// </summary>
    /// <param name="region"></param>
    public virtual void DeleteRegion(FormatTemplateRegion region)
    {
      IList<FormatTemplateRegion> regions = _formatTemplateRegions;
      if ((region != null) && (regions != null) && regions.Contains(region))
      {
        regions.Remove(region);
        if (SequenceRegionId == region.UniqueId) SequenceRegionId = Guid.Empty;
        MarkChanged("Regions");
      }
    }

    /// <summary>
    /// For use at runtime only. Contains the Id of the region with the "Matching Sequence Region" flag
    /// set, or Guid.Empty if no region has the flag set.
    /// </summary>
    [ExternalProperty("property_sequenceRegion")]
    [XmlIgnore]
    public virtual Guid SequenceRegionId
    {
      get { return _sequenceRegionId; }
      set
      {
        if (value != _sequenceRegionId)
        {
          _sequenceRegionId = value;
          int regionIndex = IndexOfRegion(value);
          string name = value == Guid.Empty ? "(none)" : (regionIndex < 0 ? value.ToString() : _formatTemplateRegions[regionIndex].Name);
          MarkChanged("Sequence region", name);
        }
      }
    }

    /// <summary>
    /// Value used for serialization.
    /// </summary>
    [XmlElement("SequenceRegionId")]
    public virtual string SerializableSequenceRegionId
    {
      get
      {
        return SequenceRegionId == Guid.Empty ? string.Empty : SequenceRegionId.ToString();
      }
      set
      {
        Guid sequenceRegionId;
        Guid.TryParse(value, out sequenceRegionId);
        SequenceRegionId = sequenceRegionId;
      }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    [ExternalProperty("property_size")]
    public override Size Size
    {
      get { return (base.Size); }
      set { base.Size = value; }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="clearDirty"></param>
    public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
    {
      base.UpdateReferences(data, clearDirty);
      foreach (FormatTemplateRegion child in FormatTemplateRegions)
      {
        child.Parent = this;
        child.UpdateReferences(data, clearDirty);
      }
    }

    /// <summary>
    /// Inherited. Only the <c>FormatTemplateRegion</c> type is supported.
    /// </summary>
    /// <param name="child"></param>
    /// <param name="nextSiblingId"></param>
    public override void AddChildLevel(ILevel child, Guid nextSiblingId)
    {
      if ((child != null) && (child is FormatTemplateRegion))
      {
        // NOTE: this template may be empty, or contain no child of the specified ID.
        // In this case, simply append to the end of the region list.
        int index = IndexOfId(nextSiblingId, _formatTemplateRegions);
        AddRegion(index, (FormatTemplateRegion) child);
      }
    }

    /// <summary>
    /// Inherited. Only the <c>FormatTemplateRegion</c> type is supported.
    /// </summary>
    /// <param name="child"></param>
    /// <param name="index"></param>
    public override void AddChildLevel(ILevel child, int index)
    {
      if ((child != null) && (child is FormatTemplateRegion))
      {
        AddRegion(index, (FormatTemplateRegion) child);
      }
    }

    /// <summary>
    /// Inherited. Only the <c>FormatTemplateRegion</c> type is supported.
    /// </summary>
    /// <param name="child"></param>
    public override void DeleteChildLevel(ILevel child)
    {
      if ((child != null) && (child is FormatTemplateRegion))
      {
        FormatTemplateRegion region = (FormatTemplateRegion) child;
        DeleteRegion(region);
      }
    }

    /// <summary>
    /// Inherited. Only the <c>FormatTemplateRegion</c> type is supported.
    /// </summary>
    /// <param name="child"></param>
    public override void ReplaceChildLevel(ILevel child)
    {
      if (child is FormatTemplateRegion)
      {
        FormatTemplateRegion region = (FormatTemplateRegion) child;
        this.Replace(region, _formatTemplateRegions, "Regions");
      }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    /// <param name="source"></param>
    public override void Assign(object source)
    {
      if (this == source) return;
      FormatTemplate theirs = (FormatTemplate) source;

      BackgroundUrl = (Cloning ? this.Clone(theirs.BackgroundUrl) : theirs.BackgroundUrl);

      if (Cloning)
      {
        FormatTemplateRegions = this.CloneEnumerable(theirs.FormatTemplateRegions);
      }
      else
      {
        this.MakeMineLikeTheirs(_formatTemplateRegions, theirs.FormatTemplateRegions, "Regions");
      }

      int sourcePosition = theirs.IndexOfRegion(theirs.SequenceRegionId);
      SequenceRegionId = (sourcePosition < 0) ? Guid.Empty : _formatTemplateRegions[sourcePosition].UniqueId;
      
      base.Assign(source);
    }

    #region Specialized Properties
    /// <summary>
    /// Specialized property, sets the <c>BackgroundImage</c> only if it's currently unset.
    /// </summary>
    public virtual string BackgroundImage
    {
      get { return null; }
      set
      {
        if (!string.IsNullOrEmpty(value) && EqualsHelpers.ObjectEquals(BackgroundUrl, DefaultUrl))
          BackgroundUrl = new DynamicUrl(value);
      }
    }
    #endregion

    /// <summary>
    /// Inherited. Include a check for regions in this comparison.
    /// </summary>
    /// <param name="template"></param>
    /// <returns></returns>
    public virtual bool Matches(FormatTemplate template)
    {
      if ((template == null) || (GetType() != template.GetType())) return (false);

      // always do the most likely short-circuit and the most inexpensive comparison first.

      if ((BackgroundUrl == null) && (template.BackgroundUrl != null) ||
          (BackgroundUrl != null) && (!BackgroundUrl.Equals(template.BackgroundUrl))) return (false);

      if (Description != template.Description) return (false);
      if ((SuggestedRecurrence == null) && (template.SuggestedRecurrence != null) ||
          (SuggestedRecurrence != null) && (!SuggestedRecurrence.Equals(template.SuggestedRecurrence)))
        return (false);

      if ((!BackColor.Equals(template.BackColor)) || (Opacity != template.Opacity)) return (false);
      
      if ((Width != template.Width) || (Height != template.Height)) return (false);

      if (FormatTemplateRegions.Count() != template.FormatTemplateRegions.Count()) return (false);
      for (int i = 0; i < FormatTemplateRegions.Count(); ++i)
      {
        if (!FormatTemplateRegions.ElementAt(i).Matches(template.FormatTemplateRegions.ElementAt(i))) return (false);
      }

      if (IndexOfRegion(SequenceRegionId) !=
          template.IndexOfRegion(template.SequenceRegionId)) return (false);
      return (true);
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    /// <param name="context"></param>
    public override void ResolveFromVariables(IPlayerContext context)
    {
      base.ResolveFromVariables(context);
      foreach (FormatTemplateRegion r in FormatTemplateRegions)
      {
        r.ResolveFromVariables(context);
      }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    public override ICollection<DynamicUrl> Urls
    {
      get
      {
        ICollection<DynamicUrl> urls = base.Urls;
        if (BackgroundUrl != null)
        {
          urls.Add(BackgroundUrl);
        }
        return (urls);
      }
    }

    /// <summary>
    /// Presentational levels that contain framework regions should override this value to return true.
    /// </summary>
    public override bool IsContainerForScheduledItems
    {
      get { return true; }
    }

    #region Implementation Details
    /// <summary>
    /// Overridden in order to include framework regions and background URLs as something
    /// that must be persistent in the content database.
    /// </summary>
    protected override IList<ILevel> DependentPersistentItems
    {
      get
      {
        List<ILevel> dependentPersistentItems = new List<ILevel>(base.DependentPersistentItems);

        if (BackgroundUrl != null)
          dependentPersistentItems.Add(BackgroundUrl);

        dependentPersistentItems.AddRange(FormatTemplateRegions);
        return dependentPersistentItems;
      }
    }

  private static DynamicUrl DefaultUrl
  {
    get { return new DynamicUrl(DeploymentBehavior.CopySource); }
  }

  // The Id of the region with the "Matching Sequence Region" flag set, or Guid.Empty if no region has the flag set.
  private Guid _sequenceRegionId = Guid.Empty;

	private DynamicUrl _backgroundUrl = DefaultUrl;
    private IList<FormatTemplateRegion> _formatTemplateRegions = new List<FormatTemplateRegion>();

    private const string NameTemplate = "Template {0}";
    #endregion
	}

  /// <summary>
	/// Represents a category that groups format templates and child categories.
	/// </summary>
	public class FormatTemplateCategory : CategoryBase
	{
    /// <summary>
    /// Inherited.
    /// </summary>
    public virtual IEnumerable<FormatTemplate> Templates
    {
      get { return (Items.Cast<FormatTemplate>()); }
    }

		/// <summary>
		/// Inherited.
		/// </summary>
		[XmlArray("Templates")]
		public virtual FormatTemplate[] SerializableTemplates
		{
			get { return (Templates.ToArray()); }
			set { SetSerializableItems(value); }
		}

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    public virtual ICollection<FormatTemplate> DbSerializableTemplates
    {
      get { return (new HashSet<FormatTemplate>(Templates)); }
      set { SetSerializableItems(value); }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    public virtual IEnumerable<FormatTemplate> DescendentTemplates
    {
      get { return (ScanItems().Cast<FormatTemplate>()); }
    }

		/// <summary>
		/// Inherited.
		/// </summary>
		/// <param name="template"></param>
		/// <returns></returns>
		public virtual bool AddTemplate(FormatTemplate template)
		{
			return (AddItem(template));
		}

    /// <summary>
    /// Inherited.
    /// </summary>
    /// <param name="template"></param>
    /// <returns></returns>
    public virtual bool AddTemplateForMove(FormatTemplate template)
    {
      return (AddItemForMove(template));
    }

		/// <summary>
		/// Inherited.
		/// </summary>
		/// <param name="template"></param>
		public virtual void DeleteTemplate(FormatTemplate template)
		{
			DeleteItem(template);
		}

		/// <summary>
		/// Inherited.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public virtual FormatTemplate FindTemplate(Guid id)
		{
			return (FindItem(id) as FormatTemplate);
		}

    /// <summary>
    /// Inherited.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public virtual FormatTemplateCategory FindCategory(Guid id)
    {
      return (FindDescendantCategory(id) as FormatTemplateCategory);
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    public virtual IEnumerable<FormatTemplateCategory> Categories
    {
      get { return (ChildCategories.Cast<FormatTemplateCategory>()); }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlArray("Categories")]
    public virtual FormatTemplateCategory[] SerializableCategories
    {
      get { return (Categories.ToArray()); }
      set { SetSerializableCategories(value); }
    }

    /// <summary>
    /// Inherited.
    /// </summary>
    [XmlIgnore]
    public virtual ICollection<FormatTemplateCategory> DbSerializableCategories
    {
      get { return (new HashSet<FormatTemplateCategory>(Categories)); }
      set { SetSerializableCategories(value); }
    }

    protected override string ItemPropertyName
    {
      get { return ("Templates"); }
    }

    /// <summary>
    /// Initialize a new instance of <c>FormatTemplateCategory</c>.
    /// </summary>
    public FormatTemplateCategory()
    {
    }
  }
}
