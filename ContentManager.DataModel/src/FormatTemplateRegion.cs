using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentManager.DataModel {
	/// <summary>
	/// A rectangular region to display information.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(ScrollingFormatTemplateRegion))]
	public class FormatTemplateRegion : FormatTemplate
  {
    ///<summary>
    /// Only content whose ContentTypeAssembly is prepended to the type name is allowed.  No other assemblies
    /// are allowed.
    ///</summary>
    private static readonly string ContentTypeAssembly = "ContentManager.DataModel.";

    /// <summary>
    /// Content types to allow in this region.  They must be in the same assembly as ContentManager.DataModel.
    /// </summary>
    private IList<Type> _allowedContentTypes = new List<Type>();

    /// <summary>
    /// Only allow content according to AllowedContentTypes if this is true.
    /// </summary>
    private bool _allowAllContent = true;

    // non-generated members
    private FormatTemplate _template;
    private TextFormat _textFormat;
    private EffectData _effectData;
    private int _x;
    private int _y;
    private int _zIndex;
    private bool _scrollsText;
    private TextScrollBehavior _scrollBehavior;
    private bool _playAsSeparateProcess;
    private bool _playAsSeparateWindow;
    private int _externalZIndex = 1;
    private string _spanRegionName;
    private FormatTemplateRegionBorder _border;
    private DynamicUrl _rssTransformUrl;

    /// <summary>
    /// Default name pattern; "{0}" is filled with a 1-based counter by Initialize.
    /// </summary>
    private const string NameTemplate = "Region {0}";

    public FormatTemplateRegion()
      : base(Color.Transparent)
    {
    }

    /// <summary>
    /// Builds a plain region from a scrolling one, keeping its ids, and forces ScrollsText on so
    /// the scrolling behaviour survives the conversion.
    /// </summary>
    public FormatTemplateRegion(ScrollingFormatTemplateRegion region)
    {
      this.Assign(region);
      this.AssignIds(region);
      this.ScrollsText = true;
    }

    /// <summary>
    /// Sets the parent, puts the region in front of every sibling, applies the 8,8 640x480 defaults
    /// and picks a name that no sibling already uses.
    /// </summary>
    public virtual void Initialize(FormatTemplate owner, string nameTemplate = NameTemplate)
    {
      // we start off with Region 1, but if that is taken
      // go through them all looking for the last one taken
      // and go from there
      if (nameTemplate == null) {
        nameTemplate = NameTemplate;
      }

      this.Parent = owner;

      int backmost = 0;
      int count = 0;

      // figure out the z index
      foreach (FormatTemplateRegion r in owner.FormatTemplateRegions) {
        // ZIndex ends one above the highest sibling, e.g. siblings at 0, 3 and 1 give 4; with no
        // siblings it stays 0.
        if (r.ZIndex >= backmost) { // and set it one more than the last
          backmost = r.ZIndex + 1;
        }
        count++;
      }

      this.ZIndex = backmost;

      // set some defaults
      this.X = 8;
      this.Y = 8;
      this.Width = 640;
      this.Height = 480;
      // Name has been specified to use counter
      if (nameTemplate.Contains("{0}")) {
        // First try uses sibling count + 1, e.g. three siblings give "Region 4".
        this.Name = string.Format(nameTemplate, count + 1);

        bool goodName = false;
        int counter = 1;
        // On a clash the search restarts from 1 and walks upward until a name is free, so gaps
        // left by deleted regions get reused.
        while (!goodName) {
          goodName = true;

          foreach (FormatTemplateRegion r in owner.FormatTemplateRegions) {
            if (r.Name == this.Name) {
              this.Name = string.Format(nameTemplate, counter++);
              goodName = false;
              break;
            }
          }
        }
        // Name was specified without counter
      } else {
        // A template without "{0}" is used as the name unchanged, even if a sibling already has
        // it.
        Name = nameTemplate;
      }
    }

    /// <summary>
    /// Used internally by the ContentManager's Data Serializer.  Not for general public use.
    /// </summary>
    [XmlIgnore]
    public override Guid SequenceRegionId {
      get => base.SequenceRegionId;
      set => base.SequenceRegionId = value;
    }

    [ExternalProperty("property_rssTransformLocation", true)]
    public virtual DynamicUrl RssTransformUrl {
      get => _rssTransformUrl;
      set => ProcessChange(ref _rssTransformUrl, value, "RSS transform", relation: BaseLevel.Changed);
    }

    public virtual string RssTransformName {
      get => DynamicUrl.ToString(RssTransformUrl);
      set {
        // Only fills in a URL when none is set yet; an empty value or an existing URL leaves
        // RssTransformUrl as it is.
        if (!string.IsNullOrEmpty(value) && RssTransformUrl == null) {
          RssTransformUrl = new DynamicUrl(value);
        }
      }
    }

    #region Generated Code

    [ExternalProperty("property_x")]
    public virtual int X {
      get => _x;
      set => ProcessChange(ref _x, value, "X");
    }


    [ExternalProperty("property_y")]
    public virtual int Y {
      get => _y;
      set => ProcessChange(ref _y, value, "Y");
    }


    [ExternalProperty("property_z")]
    public virtual int ZIndex {
      get => _zIndex;
      set => ProcessChange(ref _zIndex, value, "Z order");
    }


    [ExternalProperty("property_opacity", panel: "background", isNullable: false, defaultValue: 110, showNoneWhenNull: false)]
    public override int Opacity {
      get => base.Opacity;
      set => base.Opacity = value;
    }


    [ExternalProperty("property_scrollsText")]
    public virtual bool ScrollsText {
      get => _scrollsText;
      set => ProcessChange(ref _scrollsText, value, "Scroll text");
    }


    public virtual TextScrollBehavior ScrollBehavior {
      get => _scrollBehavior;
      set => ProcessChange(ref _scrollBehavior, value, "Scroll behavior");
    }


    public virtual bool AllowAllContent {
      get => _allowAllContent;
      set => ProcessChange(ref _allowAllContent, value, "Allow all content");
    }

    [ExternalProperty("property_border")]
    public virtual FormatTemplateRegionBorder Border {
      get => _border;
      set => ProcessChange(ref _border, value, "Border");
    }

    [XmlIgnore]
    public virtual System.Drawing.Point Location {
      get { return new System.Drawing.Point(X, Y); }
      set { X = value.X; Y = value.Y; }
    }

    [XmlIgnore]
    public virtual Rectangle Bounds {
      get { return new Rectangle(X, Y, Width, Height); }
      // Size is set before position; each part goes through its own setter, so each raises its own
      // change.
      set { Width = value.Width; Height = value.Height; X = value.X; Y = value.Y; }
    }

    [XmlIgnore]
    public virtual FormatTemplate Template {
      get => _template;
      set => _template = value;
    }

    /// <summary>
    /// These are the types of content allowed in this region.
    /// </summary>
    [XmlIgnore]
    public virtual IList<Type> AllowedContentTypes {
      get => _allowedContentTypes;
      set => ProcessListChange(_allowedContentTypes, value, "Allowed content");
    }

    /// <summary>
    /// Workaround since you can't serialize a List.
    /// </summary>
    /// <value>The serializable allowed content type names.</value>
    [XmlArray("AllowedContentTypes")]
    public virtual string[] SerializableAllowedContentTypeNames {
      // Names are stored without the ContentManager.DataModel. prefix, e.g.
      // ContentManager.DataModel.Foo is written as "Foo".
      get => new List<string>(AllowedContentTypeNames).ToArray();
      set => AllowedContentTypeNames = new List<string>(value);
    }

    /// <summary>
    /// Used internally by the ContentManager's data serializer.  Not for general public use.
    /// </summary>
    [XmlIgnore]
    public virtual IList<string> AllowedContentTypeNames {
      get {
        var names = new List<string>();
        foreach (Type t in AllowedContentTypes) {
          names.Add(t.FullName.Replace(ContentTypeAssembly, string.Empty));
        }

        return names;
      }
      set {
        var ass = ContentTypeAssembly;
        IList<Type> newList = new List<Type>();
        foreach (string typeName in value) {
          var fn = typeName;
          // Accepts names with or without the prefix, so either stored form reads back to the same
          // type.
          if (!fn.StartsWith(ass)) {
            fn = ass + fn;
          }

          // Type.GetType returns null for a name it cannot resolve, and that null is still added
          // to the list.
          newList.Add(Type.GetType(fn));
        }

        AllowedContentTypes = newList;
      }
    }

    ///<summary>
    /// Determines if this content type can be added to this region.
    /// Null content is allowed (as it will be converted into content on a ContentCategory which is a kind of "null".)
    ///</summary>
    /// <param name="dataHelper">Used to look up dereferenced content.</param>
    public virtual bool IsContentValid(IDataLookupHelper dataHelper, Content c)
    {
      bool valid = true;
      // SystemContent is always accepted, whatever the allowed-type settings are.
      if (AllowAllContent == false && c != null && c is not SystemContent) {
        // If it is content that can be resolved at runtime, look into the content itself
        if (c is ContentCategory category) {
          // If any of the contents aren't valid, the whole thing is invalid
          foreach (Guid contentGuid in category.Contents.Values) {
            // A category passes only if every content it references passes; the check recurses
            // into nested categories.
            valid = IsContentValid(dataHelper, dataHelper.FindContent(contentGuid));
            if (valid == false) {
              break;
            }
          }
        } else {
          // Otherwise, just take its type and check it against allowable types
          valid = AllowedContentTypes.Contains(c.GetType());
        }
      }

      return valid;
    }

    /// <summary>
    /// Checks the content, and if it doesn't pass, throws an exception.
    /// </summary>
    /// <param name="dataHelper">Used to look up dereferenced content.</param>
    public virtual void CheckContent(IDataLookupHelper dataHelper, Content c)
    {
      if (IsContentValid(dataHelper, c) == false) {
        throw new ArgumentException("Invalid content type: " + c.GetType());
      }
    }

    [XmlIgnore]
    public override ILevel Parent {
      get => Template;
      set => Template = (FormatTemplate)value;
    }


    [ExternalProperty("property_textFormat")]
    public virtual TextFormat TextFormat {
      get => _textFormat;
      set => ProcessChange(ref _textFormat, value, "Text format", relation: BaseLevel.Changed);
    }


    public virtual EffectData EffectData {
      get => _effectData;
      set => ProcessChange(ref _effectData, value, "Effect", relation: BaseLevel.Changed);
    }


    [ExternalProperty("property_playAsSeparateProcess", true)]
    public virtual bool PlayAsSeparateProcess {
      get => _playAsSeparateProcess;
      set => ProcessChange(ref _playAsSeparateProcess, value, "Play as separate process");
    }


    public virtual bool PlayAsSeparateWindow {
      get => _playAsSeparateWindow;
      set => ProcessChange(ref _playAsSeparateWindow, value, "Play as separate window");
    }


    public virtual int ExternalZIndex {
      get => _externalZIndex;
      set {
        // 0 is turned into 1, so the external z order is never 0; negative values pass through
        // unchanged.
        if (value == 0) {
          value = 1;
        }

        ProcessChange(ref _externalZIndex, value, "External Z order");
      }
    }


    public virtual string SpanRegionName {
      get => _spanRegionName;
      set => ProcessChange(ref _spanRegionName, value, "Span region");
    }

    public override void ResolveFromVariables(IPlayerContext context)
    {
      base.ResolveFromVariables(context);

      if (this.TextFormat != null) {
        this.TextFormat.ResolveFromVariables(context);
      }
    }

    // overrides read-only in base, can't hide because interface forces to use this type
    public override bool ParentIdSpecified => false;

    #endregion

    #region Assign & Clone & Copy Stuff

    // make sure to change regions
    public override void Assign(object source)
    {
      if (this == source) {
        return;
      }

      base.Assign(source);

      // this
      FormatTemplateRegion temp = (FormatTemplateRegion)source;
      this.AllowAllContent = temp.AllowAllContent;
      // When cloning, the list and the border, text format, effect and RSS objects are copied;
      // otherwise the new region shares the source's instances.
      this.AllowedContentTypes = this.Cloning ? new List<Type>(temp.AllowedContentTypes) : temp.AllowedContentTypes;
      this.BackgroundImage = temp.BackgroundImage;
      this.Border = this.Cloning ? this.Clone(temp.Border) : temp.Border;
      this.Bounds = temp.Bounds;
      this.ExternalZIndex = temp.ExternalZIndex;
      this.PlayAsSeparateProcess = temp.PlayAsSeparateProcess;
      this.PlayAsSeparateWindow = temp.PlayAsSeparateWindow;
      this.ScrollBehavior = temp.ScrollBehavior;
      this.ScrollsText = temp.ScrollsText;
      this.TextFormat = this.Cloning ? this.Clone(temp.TextFormat) : temp.TextFormat;
      this.EffectData = this.Cloning ? this.Clone(temp.EffectData) : temp.EffectData;
      this.TransparencyKey = temp.TransparencyKey;
      this.ZIndex = temp.ZIndex;
      this.SpanRegionName = temp.SpanRegionName;
      this.RssTransformUrl = this.Cloning ? this.Clone(temp.RssTransformUrl) : temp.RssTransformUrl;
    }

    public override bool Matches(FormatTemplate template)
    {
      if (base.Matches(template) == false) {
        return false;
      }

      FormatTemplateRegion region = (FormatTemplateRegion)template;

      if (this.AllowAllContent != region.AllowAllContent) {
        return false;
      }

      // Comparing the count and then checking containment treats the lists as sets, so their order
      // does not matter.
      if (this.AllowedContentTypes.Count != region.AllowedContentTypes.Count) {
        return false;
      }

      foreach (Type t in this.AllowedContentTypes) {
        if (region.AllowedContentTypes.Contains(t) == false) {
          return false;
        }
      }

      if (this.Bounds != region.Bounds) {
        return false;
      }

      if (this.ExternalZIndex != region.ExternalZIndex || this.ZIndex != region.ZIndex) {
        return false;
      }

      if (this.PlayAsSeparateWindow != region.PlayAsSeparateWindow || this.PlayAsSeparateProcess != region.PlayAsSeparateProcess) {
        return false;
      }

      // Null and non-null count as different; two nulls match.
      if ((this.Border == null && region.Border != null) || (this.Border != null && !this.Border.Equals(region.Border))) {
        return false;
      }

      if (this.ScrollBehavior != region.ScrollBehavior || this.ScrollsText != region.ScrollsText) {
        return false;
      }

      if ((this.TextFormat == null && region.TextFormat != null) || (this.TextFormat != null && !this.TextFormat.Equals(region.TextFormat))) {
        return false;
      }


      if ((this.EffectData == null && region.EffectData != null) || (this.EffectData != null && !this.EffectData.Equals(region.EffectData))) {
        return false;
      }

      if (this.TransparencyKey != region.TransparencyKey) {
        return false;
      }

      if (this.SpanRegionName != region.SpanRegionName) {
        return false;
      }

      return true;
    }

    #endregion

    #region Misc helper methods

    public override System.Collections.Generic.ICollection<DynamicUrl> Urls {
      get {
        // The RSS transform URL is added to the collection the base returns.
        var rval = base.Urls;
        if (this.RssTransformUrl != null) {
          rval.Add(RssTransformUrl);
        }

        return rval;
      }
    }

    /// <summary>
    /// Text format, effect and RSS URL are persisted together with the region.
    /// </summary>
    protected override IList<ILevel> DependentPersistentItems {
      get {
        List<ILevel> rval = new List<ILevel>(base.DependentPersistentItems);

        if (this.TextFormat != null) {
          rval.Add(this.TextFormat);
        }

        if (this.EffectData != null) {
          rval.Add(this.EffectData);
        }

        if (this.RssTransformUrl != null) {
          rval.Add(this.RssTransformUrl);
        }

        return rval;
      }
    }

    public virtual void SetUniformBorderCornerRadius(double value)
    {
      // Creates a border if there is none, so setting a radius always leaves a border in place.
      if (this.Border == null) {
        this.Border = new FormatTemplateRegionBorder();
      }
      this.Border.SetUniformCornerRadius(value);
    }

    public override bool IsContainerForScheduledItems => false;

    #endregion
  }
}
