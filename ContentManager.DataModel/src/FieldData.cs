/*
 * Holds the layout and look of one free form data item: position and stacking order, background,
 * highlight and overlay URLs, a text format, text converters, pagination and a label. Some setters
 * go through ProcessChange, while the coordinates, label and filter string are stored directly.
 * All converters live in one list, which is reached three ways: Converter for the first entry,
 * Converters for the whole set, and SerializableConverters as an array for XML. Pagination also
 * reaches XML through a wrapper helper. Equals, GetHashCode and Assign each list their properties
 * by hand, so a new property has to be added to each one where it should count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
   /// <summary>
   /// Free form item that contains data
   /// </summary>
   [Serializable]
   [XmlInclude(typeof(FreeFormItemData))]
   public abstract class FieldData : BaseLevel
   {
      private readonly IList<InteractiveClickBehavior> _clickBehaviors = new List<InteractiveClickBehavior>();
      private DynamicUrl _backgroundUrl;
      private DynamicUrl _highlightedBackgroundUrl;
      private DynamicUrl _overlayUrl;
      /// <summary>
      /// Protected so derived items can reach the converter list directly. The list starts empty,
      /// so Converter returns null until a converter is set.
      /// </summary>
      protected IList<TextConverter> _converters = new List<TextConverter>();
      private string _highlightedFilter;
      /// <summary>
      /// Starts as a new TextFormat, so Format and TextFormat are non-null on a fresh item unless
      /// they are later set to null.
      /// </summary>
      private TextFormat _format = new TextFormat();
      private float _x;
      private float _y;
      private int _zIndex;
      private FreeFormItemPagination _pagination;
      private string _label;

      /// <summary>
      /// Default constructor
      /// </summary>
      protected FieldData()
      {
      }

      /// <inheritdoc />
      [XmlIgnore]
      public override string Name
      {
         // Overridden only to attach XmlIgnore, so the name is left out of the XML for these
         // items. Reading and writing still go to BaseLevel.
         get { return base.Name; }
         set { base.Name = value; }
      }

      /// <summary>
      /// Gets/sets the clickBehaviors
      /// </summary>
      public virtual CommonShared.MiscUtilityFunctions.SerializingXmlItemHelper ClickBehaviors
      {
        get; set;
      }

      /// <summary>
      /// Gets/sets the TextConverter
      /// </summary>
      [ExternalProperty("property_converter")]
      [XmlIgnore]
      public virtual TextConverter Converter
      {
         get
         {
            // An empty list reads as no converter instead of failing on index 0.
            if (_converters.Count <= 0)
            {
               return null;
            }
            return _converters[0];
         }
         // Setting this replaces the whole list. Null clears it, and any other value leaves a
         // one-item list, e.g. three converters become just [value].
         set { Converters = value == null ? new TextConverter[0] : new[] {value}; }
      }

      /// <summary>
      /// Available as a set of TextConvert objects
      /// </summary>
      [XmlIgnore]
      public virtual IEnumerable<TextConverter> Converters
      {
         get { return _converters; }
         // The field is passed by value, so ReplaceMineWithTheirs cannot swap the list reference;
         // _converters stays the same list object.
         set { this.ReplaceMineWithTheirs(_converters, value); }
      }

      /// <summary>
      /// Gets/sets the converters associated with this FreeFormDataItem
      /// </summary>
      [XmlArray("Converters")]
      public virtual TextConverter[] SerializableConverters
      {
         // Returns a copy, so changing the returned array does not change the item's converters.
         get { return new List<TextConverter>(Converters).ToArray(); }
         // The incoming array is wrapped in a new list before going through Converters. A null
         // array makes the List constructor throw ArgumentNullException.
         set { Converters = new List<TextConverter>(value); }
      }

      /// <summary>
      /// Gets/sets the BackgroundUrl
      /// </summary>
      [ExternalProperty("property_backgroundLocation")]
      public virtual DynamicUrl BackgroundUrl
      {
         get { return _backgroundUrl; }
         set { this.ProcessChange(ref _backgroundUrl, value); }
      }

      /// <summary>
      /// Gets/sets the HighlightedBackgroundUrl
      /// </summary>
      [ExternalProperty("property_highlightedBackgroundLocation")]
      public virtual DynamicUrl HighlightedBackgroundUrl
      {
         get { return _highlightedBackgroundUrl; }
         set { this.ProcessChange(ref _highlightedBackgroundUrl, value); }
      }

      /// <summary>
      /// Gets/sets the OverlayUrl
      /// </summary>
      public virtual DynamicUrl OverlayUrl
      {
         get { return _overlayUrl; }
         set { this.ProcessChange(ref _overlayUrl, value); }
      }

      /// <summary>
      /// Gets/sets the HighlightedFilter string
      /// </summary>
      [ExternalProperty("property_highlightFilterExpression")]
      public virtual string HighlightedFilter
      {
         get { return _highlightedFilter; }
         set { _highlightedFilter = value; }
      }

      /// <summary>
      /// Gets/sets the TextFormat
      /// </summary>
      [XmlIgnore]
      public virtual TextFormat TextFormat
      {
         // Alias of Format. Because it carries XmlIgnore, the format is serialized only once,
         // under Format.
         get { return Format; }
         set { Format = value; }
      }

      /// <summary>
      /// Gets/sets the Pagination
      /// </summary>
      [XmlIgnore]
      [ExternalProperty("property_pagination")]
      public virtual FreeFormItemPagination Pagination
      {
        get { return _pagination; }
        set { this.ProcessChange(ref _pagination, value); }
      }

      /// <summary>
      /// The pagination object, via serialization helper for xml purposes
      /// </summary>
      [XmlElement("Pagination")]
      public ItemPaginationFormatSerializingHelper PaginationHelper
      {
        get
        {
          // A new helper is built on every read. It holds the current pagination, or nothing when
          // that is null.
          var helper = new ItemPaginationFormatSerializingHelper();
          if (_pagination != null)
          {
            helper.InnerContent.Add(_pagination);
          }
          return helper;
        }
        set
        {
          // Only the first wrapped item is kept, and null or empty content clears pagination. The
          // field is written directly, not through the Pagination setter.
          if (value != null && value.InnerContent != null && value.InnerContent.Any())
          {
            _pagination = value.InnerContent.First(); 
          }
          else
          {
            _pagination = null;
          }
        }
      }

      /// <summary>
      /// Gets/sets the Label
      /// </summary>
      [ExternalProperty("property_label")]
      public virtual string Label
      {
        get { return _label; }
        set { _label = value; }
      }

      /// <summary>
      /// Gets/sets the Format
      /// </summary>
      [ExternalProperty("property_textFormat")]
      public virtual TextFormat Format
      {
         get { return _format; }
         set { this.ProcessChange(ref _format, value); }
      }

      /// <summary>
      /// Gets/sets the x-coordinate
      /// </summary>
      [ExternalProperty("property_x")]
      public virtual float X
      {
         get { return _x; }
         set { _x = value; }
      }

      /// <summary>
      /// Gets/sets the y-coordinate
      /// </summary>
      [ExternalProperty("property_y")]
      public virtual float Y
      {
         get { return _y; }
         set { _y = value; }
      }

      /// <summary>
      /// Gets/sets the ZIndex
      /// </summary>
      [ExternalProperty("property_z")]
      public virtual int ZIndex
      {
         get { return _zIndex; }
         set { _zIndex = value; }
      }

      /// <summary>
      /// Convenience method for sorting by Z index
      /// </summary>
      public static int ZIndexComparison(FreeFormItemData a, FreeFormItemData b)
      {
         // Fits the Comparison<T> shape, where a negative result puts a first, so sorting with it
         // orders by ascending ZIndex. E.g. ZIndex 2 and 5 give -3, and the ZIndex 2 item comes
         // first.
         return a.ZIndex - b.ZIndex;
      }

      /// <summary>
      /// Replaces the variable references in the URL with actual values
      /// </summary>
      protected internal virtual void ResolveFromVariables(IPlayerContext context)
      {
         // Only the text format is resolved here, and a null format is skipped.
         if (TextFormat != null)
         {
            TextFormat.ResolveFromVariables(context);
         }
      }

      /// <inheritdoc />
      public override bool Equals(object obj)
      {
      	FieldData that = obj as FieldData;
         if (that == null) {
            return false;
         }
         if (ReferenceEquals(this, obj)) {
            return true;
         }

         // Compares coordinates, URLs, filter, format, label and converters.
         // EqualsHelpers.ObjectEquals compares the reference-typed members, and ListEquals
         // compares the two converter sequences.
         return X.Equals(that.X) &&
                Y.Equals(that.Y) &&
                ZIndex.Equals(that.ZIndex) &&
                EqualsHelpers.ObjectEquals(BackgroundUrl, that.BackgroundUrl) &&
                EqualsHelpers.ObjectEquals(HighlightedBackgroundUrl, that.HighlightedBackgroundUrl) &&
                EqualsHelpers.ObjectEquals(OverlayUrl, that.OverlayUrl) &&
                EqualsHelpers.ObjectEquals(HighlightedFilter, that.HighlightedFilter) &&
                EqualsHelpers.ObjectEquals(Format, that.Format) &&
                EqualsHelpers.ObjectEquals(Label, that.Label) && 
                EqualsHelpers.ListEquals(Converters, that.Converters);
      }

      /// <inheritdoc />
      public override int GetHashCode()
      {
         // XOR of the hashes of the same members Equals compares, so items that are equal get
         // equal hash codes.
         return X.GetHashCode() ^
                Y.GetHashCode() ^
                ZIndex.GetHashCode() ^
                EqualsHelpers.ObjectGetHashCode(BackgroundUrl) ^
                EqualsHelpers.ObjectGetHashCode(HighlightedBackgroundUrl) ^
                EqualsHelpers.ObjectGetHashCode(OverlayUrl) ^
                EqualsHelpers.ObjectGetHashCode(HighlightedFilter) ^
                EqualsHelpers.ObjectGetHashCode(Format) ^
                EqualsHelpers.ObjectGetHashCode(Label) ^
                EqualsHelpers.ListGetHashCode(Converters);
      }

      /// <inheritdoc />
      public override void Assign(object source)
      {
         // Assigning an item to itself returns early, before base.Assign runs.
         if (this == source)
         {
            return;
         }
         base.Assign(source);
         // Throws InvalidCastException when source is not a FieldData.
         var s = (FieldData)source;
         
         // While Cloning is set, the URL, converter, format and pagination objects are copied.
         // Otherwise this item shares the source's instances. Strings and numbers are copied as
         // values either way.
         BackgroundUrl = Cloning ? Clone(s.BackgroundUrl) : s.BackgroundUrl;
         HighlightedBackgroundUrl = Cloning ? Clone(s.HighlightedBackgroundUrl) : s.HighlightedBackgroundUrl;
         OverlayUrl = Cloning ? Clone(s.OverlayUrl) : s.OverlayUrl;
         HighlightedFilter = s.HighlightedFilter;
         Converters = Cloning ? CloneEnumerable(s.Converters) : s.Converters;
         Format = Cloning ? Clone(s.Format) : s.Format;
         Pagination = Cloning ? Clone(s.Pagination) : s.Pagination;
         Label = s.Label;
         X = s.X;
         Y = s.Y;
         ZIndex = s.ZIndex;
      }

      /// <inheritdoc />
      protected override IList<ILevel> DependentPersistentItems
      {
         get
         {
            // Starts from the base class list and adds each non-null URL and the format.
            // Converters and pagination are not added here.
            var result = new List<ILevel>(base.DependentPersistentItems);
            if (BackgroundUrl != null)
            {
               result.Add(BackgroundUrl);
            }
            if (HighlightedBackgroundUrl != null)
            {
               result.Add(HighlightedBackgroundUrl);
            }
            if (OverlayUrl != null)
            {
               result.Add(OverlayUrl);
            }
            if (Format != null)
            {
               result.Add(Format);
            }
            return result;
         }
      }
   }
}
