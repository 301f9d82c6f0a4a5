/*
 * Defines the stored model of an event list layout, its sort rules and two Excel source types.
 * EventListLayout keeps its collections in private lists. Their public setters pass the incoming
 * sequence to ReplaceMineWithTheirs, while array and helper properties connect those lists to XML
 * and to a JSON string. The filter is held as a tree of BooleanValue nodes, and FiltersAsRules and
 * MigrateFilterRules convert between that tree and a flat rule list. Assign copies every setting
 * from another layout, cloning nested objects when Cloning is set, and Urls and
 * DependentPersistentItems pass the backgrounds and child objects to the base class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Abstract base for event list layouts; the two XmlInclude attributes let XmlSerializer write
    /// and read the tabular and free-form subclasses through a reference typed as this class.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TabularEventListLayout))]
    [XmlInclude(typeof(FreeFormEventListLayout))]
    public abstract class EventListLayout : BaseLevel
    {
        private int _titleGapHeight;
        private int _leftMargin;
        private int _rightMargin;
        private int _footerHeight;
        protected ShuffleProperties _shuffleProperties;
        protected CursorProperties _cursorProperties;

        /// <summary>
        /// Overridden only to add XmlIgnore, so the name is not written as an element of the
        /// layout; reading and writing still go straight to the base property.
        /// </summary>
        [XmlIgnore]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        #region Layout properties

        /// <summary>
        /// The setter never reassigns _itemData; it hands the existing list and the new sequence to
        /// ReplaceMineWithTheirs, so the field keeps pointing at the same list object.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_itemData")]
        public virtual IEnumerable<FieldData> ItemData
        {
            get { return _itemData; }
            set { ReplaceMineWithTheirs(_itemData, value); }
        }

        private IList<FieldData> _itemData = new List<FieldData>();

        [XmlIgnore]
        [ExternalProperty("property_headerData")]
        public virtual IEnumerable<FreeFormItemData> TitleData
        {
            get { return _titleData; }
            set { ReplaceMineWithTheirs(_titleData, value); }
        }

        private IList<FreeFormItemData> _titleData = new List<FreeFormItemData>();

        /// <summary>
        /// Array bridge for TitleData: the getter copies into a fresh array, so editing the array
        /// does not change the layout, and the setter wraps the array in a new list and sends it
        /// through the TitleData setter. A null array makes the List constructor throw
        /// ArgumentNullException.
        /// </summary>
        [XmlIgnore]
        public virtual FreeFormItemData[] SerializableTitleData
        {
            get { return new List<FreeFormItemData>(TitleData).ToArray(); }
            set { TitleData = new List<FreeFormItemData>(value); }
        }

        /// <summary>
        /// Title items reach XML only through this element: on write the helper is built from the
        /// array copy, and on read the helper's result replaces the title list.
        /// </summary>
        [XmlElement("TitleData")]
        public FreeFormItemDataSerializingHelper TitleHelper
        {
            get { return FreeFormItemDataSerializingHelper.GetFreeFormData(SerializableTitleData); }
            set { TitleData = FreeFormItemDataSerializingHelper.SetFreeFormData(value); }
        }

        [XmlIgnore]
        [ExternalProperty("property_footerData")]
        public virtual IEnumerable<FreeFormItemData> FooterData
        {
            get { return _footerData; }
            set { ReplaceMineWithTheirs(_footerData, value); }
        }

        private IList<FreeFormItemData> _footerData = new List<FreeFormItemData>();

        [XmlIgnore]
        public virtual FreeFormItemData[] SerializableFooterData
        {
            get { return new List<FreeFormItemData>(FooterData).ToArray(); }
            set { FooterData = new List<FreeFormItemData>(value); }
        }

        /// <summary>
        /// Footer counterpart of TitleHelper, stored under the FooterData element and routed
        /// through SerializableFooterData and the FooterData setter.
        /// </summary>
        [XmlElement("FooterData")]
        public FreeFormItemDataSerializingHelper FooterHelper
        {
            get { return FreeFormItemDataSerializingHelper.GetFreeFormData(SerializableFooterData); }
            set { FooterData = FreeFormItemDataSerializingHelper.SetFreeFormData(value); }
        }

        [ExternalProperty("property_headerHeight")]
        public virtual int TitleHeight
        {
            get { return _titleHeight; }
            set { _titleHeight = value; }
        }

        /// <summary>
        /// Title height starts at 24, while the title gap, both margins and the footer height are
        /// plain int fields that start at zero.
        /// </summary>
        private int _titleHeight = 24;

        [ExternalProperty("property_titleGapHeight")]
        public virtual int TitleGapHeight
        {
            get { return _titleGapHeight; }
            set { _titleGapHeight = value; }
        }

        [ExternalProperty("property_leftMargin")]
        public virtual int LeftMargin
        {
            get { return _leftMargin; }
            set { _leftMargin = value; }
        }

        [ExternalProperty("property_rightMargin")]
        public virtual int RightMargin
        {
            get { return _rightMargin; }
            set { _rightMargin = value; }
        }

        [ExternalProperty("property_footerHeight")]
        public virtual int FooterHeight
        {
            get { return _footerHeight; }
            set { _footerHeight = value; }
        }

        [ExternalProperty("property_groupByBands")]
        [XmlIgnore]
        public virtual IEnumerable<EventListBand> GroupByBands
        {
            get { return _groupByBands; }
            set { ReplaceMineWithTheirs(_groupByBands, value); }
        }

        private IList<EventListBand> _groupByBands = new List<EventListBand>();

        /// <summary>
        /// XML form of the group bands under a GroupByBands array element; reading builds a new
        /// list from the array and passes it to the GroupByBands setter.
        /// </summary>
        [XmlArray("GroupByBands")]
        public virtual EventListBand[] SerializableGroupByBands
        {
            get { return new List<EventListBand>(GroupByBands).ToArray(); }
            set { GroupByBands = new List<EventListBand>(value); }
        }

        /// <summary>
        /// The path of the background file to use.
        /// </summary>
        public virtual string BackgroundPath
        {
            // Yields the path only when Background is set and is a file URL; a null or non-file
            // background gives an empty string, never null.
            get
            {
                DynamicUrl url = Background;
                if (url == null || !url.IsFile())
                    return string.Empty;
                return url.Path;
            }
            set
            {
                // The path is applied only while Background still matches the default URL through
                // ObjectEquals, so once another background has been set this setter leaves it
                // alone. A null or empty path sets Background to null instead of creating a URL.
                if (Background.ObjectEquals(DefaultUrl))
                    Background = String.IsNullOrEmpty(value) ? null : new DynamicUrl(value);
            }
        }

        /// <summary>
        /// Creates a new DynamicUrl on every read, so each field initialised from it gets its own
        /// instance, and the path setters compare against it with ObjectEquals rather than by
        /// reference.
        /// </summary>
        private static DynamicUrl DefaultUrl
        {
            get { return new DynamicUrl(DeploymentBehavior.CopySource); }
        }

        private DynamicUrl _background = DefaultUrl;

        [ExternalProperty("property_backgroundLocation")]
        public virtual DynamicUrl Background
        {
            get { return _background; }
            set { ProcessChange(ref _background, value, "Background", BaseLevel.Changed); }
        }

        /// <summary>
        /// The path of the busy screen background file to use.
        /// </summary>
        public virtual string BusyBackgroundPath
        {
            // Same rules as BackgroundPath, applied to the busy screen background: empty string
            // unless the URL is set and is a file.
            get
            {
                DynamicUrl url = BusyBackground;
                if (url == null || !url.IsFile())
                    return string.Empty;
                return url.Path;
            }
            set
            {
                // Like the BackgroundPath setter, this only has an effect while BusyBackground
                // still matches a fresh default URL.
                if (BusyBackground.ObjectEquals(DefaultUrl))
                    BusyBackground = String.IsNullOrEmpty(value) ? null : new DynamicUrl(value);
            }
        }

        private DynamicUrl _busyBackground = DefaultUrl;

        [ExternalProperty("property_busyImageLocation")]
        public virtual DynamicUrl BusyBackground
        {
            get { return _busyBackground; }
            set { ProcessChange(ref _busyBackground, value, "Busy background", BaseLevel.Changed); }
        }

        [XmlIgnore]
        public virtual Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        private Color _backColor = Color.Transparent;

        /// <summary>
        /// BackColor itself is XmlIgnore, so the colour is stored and exposed only in this text
        /// form, converted with Forms.ColorToText and Forms.ColorFromText; the default is
        /// Color.Transparent.
        /// </summary>
        [ExternalProperty("property_backgroundColor")]
        public virtual string BackColorHtml
        {
            get { return Forms.ColorToText(BackColor); }
            set { BackColor = Forms.ColorFromText(value); }
        }

        [ExternalProperty("property_sortRules")]
        [XmlIgnore]
        public virtual IEnumerable<EventListSortRule> SortRules
        {
            get { return _sortRules; }
            set { ReplaceMineWithTheirs(_sortRules, value); }
        }

        /// <summary>
        /// XML form of the sort rules; the getter returns a copy, and the setter passes a new list
        /// built from the array to the SortRules setter.
        /// </summary>
        [XmlArray("SortRules")]
        public virtual EventListSortRule[] SerializableSortRules
        {
            get { return new List<EventListSortRule>(SortRules).ToArray(); }
            set { SortRules = new List<EventListSortRule>(value); }
        }

        protected IList<EventListSortRule> _sortRules = new List<EventListSortRule>();

        [ExternalProperty("property_shuffleProperties")]
        public virtual ShuffleProperties ShuffleProperties
        {
            get { return _shuffleProperties; }
            set { ProcessChange(ref _shuffleProperties, value, "Shuffle properties", BaseLevel.Changed); }
        }

        [ExternalProperty("property_cursorProperties")]
        public virtual CursorProperties CursorProperties
        {
            get { return _cursorProperties; }
            set { ProcessChange(ref _cursorProperties, value, "Cursor properties", BaseLevel.Changed); }
        }

        [XmlIgnore]
        [ExternalProperty("property_distinctFields")]
        public virtual IEnumerable<string> DistinctFields
        {
            get { return _distinctFields; }
            set { ReplaceMineWithTheirs(_distinctFields, value); }
        }

        /// <summary>
        /// Single-string form of the distinct field names: the getter serialises the list to JSON,
        /// and the setter gives the existing _distinctFields list to Deserialize as its target
        /// instead of assigning a new list.
        /// </summary>
        [XmlIgnore]
        public virtual string DbSerializableDistinctFields
        {
            get { return JsonListSerializer.Serialize(_distinctFields); }
            set { JsonListSerializer.Deserialize(value, _distinctFields); }
        }

        [XmlArray("DistinctFields")]
        public virtual string[] SerializableDistinctFields
        {
            get
            {
                // The array is sized from the current count and filled with CopyTo, so it is a
                // snapshot; an empty list gives an empty array.
                string[] array = new string[_distinctFields.Count];
                _distinctFields.CopyTo(array, 0);
                return array;
            }
            set { DistinctFields = new List<string>(value); }
        }

        protected IList<string> _distinctFields = new List<string>();

        [ExternalProperty("property_filter")]
        public virtual BooleanValue Filter
        {
            get { return _filter; }
            set { ProcessChange(ref _filter, value); }
        }

        /// <summary>
        /// List view of the filter tree. Reading flattens Filter, and writing replaces Filter with
        /// an And chain, so any Or operators in the old tree are not kept by a round trip through
        /// this property.
        /// </summary>
        public virtual List<EventListFilterRule> FilterRules
        {
            get { return FiltersAsRules(Filter); }
            set { Filter = MigrateFilterRules(value); }
        }

        /// <summary>
        /// Walks the filter tree depth first, left before right, collecting only the
        /// EventListFilterRule leaves and dropping the operators. For example, And(A, Or(B, C))
        /// gives [A, B, C]. A null value or a node of any other type contributes nothing, so a null
        /// filter gives an empty list.
        /// </summary>
        public static List<EventListFilterRule> FiltersAsRules(BooleanValue value)
        {
            List<EventListFilterRule> rules = new List<EventListFilterRule>();

            if (value is EventListFilterRule)
            {
                rules.Add(value as EventListFilterRule);
            }
            else if (value is BinaryOperation)
            {
                BinaryOperation binary = value as BinaryOperation;
                rules.AddRange(FiltersAsRules(binary.Left));
                rules.AddRange(FiltersAsRules(binary.Right));
            }

            return rules;
        }

        /// <summary>
        /// Builds a right-nested And chain from the rules in order. For example, [A, B, C] becomes
        /// And(A, And(B, C)), a single rule is returned as itself without a wrapping operation, and
        /// a null or empty sequence gives null.
        /// </summary>
        public static BooleanValue MigrateFilterRules(IEnumerable<EventListFilterRule> filterRules)
        {
            BooleanValue result = null;

            // The sequence is enumerated several times (Any, First, Skip and the recursion), so a
            // lazily computed sequence is evaluated again at each step.
            if (filterRules != null && filterRules.Any())
            {
                result = filterRules.First();
                IEnumerable<EventListFilterRule> others = filterRules.Skip(1);
                if (others.Any())
                {
                    result = new BinaryOperation()
                    {
                        Operator = BinaryOperator.And,
                        Left = result,
                        Right = MigrateFilterRules(others)
                    };
                }
            }

            return result;
        }

        private BooleanValue _filter;

        #endregion

        /// <summary>
        /// Asks each field in the title, footer and item data, and in the item data of each group
        /// band, to resolve itself against the player context. Passing the title and footer lists
        /// as FieldData sequences relies on IEnumerable covariance, with FreeFormItemData
        /// converting to FieldData.
        /// </summary>
        internal protected virtual void ResolveFromVariables(IPlayerContext context)
        {
            ResolveFieldCollectionFromVariables(TitleData, context);
            ResolveFieldCollectionFromVariables(FooterData, context);
            ResolveFieldCollectionFromVariables(ItemData, context);
            foreach (EventListBand band in GroupByBands)
            {
                ResolveFieldCollectionFromVariables(band.ItemData, context);
            }
        }

        protected void ResolveFieldCollectionFromVariables(IEnumerable<FieldData> fieldData, IPlayerContext context)
        {
            foreach (FieldData field in fieldData)
            {
                field.ResolveFromVariables(context);
            }
        }

        public override ICollection<DynamicUrl> Urls
        {
            get
            {
                // Background and busy background URLs are appended to the collection returned by
                // base.Urls, and each is skipped when null.
                ICollection<DynamicUrl> result = base.Urls;
                if (Background != null)
                {
                    result.Add(Background);
                }

                if (BusyBackground != null)
                {
                    result.Add(BusyBackground);
                }

                return result;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Copies every layout setting from another EventListLayout and returns early when the
        /// source is this instance. A source of another type makes the cast throw
        /// InvalidCastException. When Cloning is set, nested objects and collection items are
        /// copied with Clone and CloneEnumerable; otherwise the source's instances are passed to
        /// the setters unchanged.
        /// </summary>
        public override void Assign(object source)
        {
            if (this == source)
                return;
            base.Assign(source);

            EventListLayout that = (EventListLayout)source;
            BackColor = that.BackColor;
            FooterData = Cloning ? this.CloneEnumerable(that.FooterData) : that.FooterData;
            ItemData = Cloning ? this.CloneEnumerable(that.ItemData) : that.ItemData;
            TitleData = Cloning ? this.CloneEnumerable(that.TitleData) : that.TitleData;
            TitleHeight = that.TitleHeight;
            LeftMargin = that.LeftMargin;
            RightMargin = that.RightMargin;
            TitleGapHeight = that.TitleGapHeight;
            FooterHeight = that.FooterHeight;
            // Snapshots the source rules, so the rule list is taken from the source's own filter
            // tree.
            IList<EventListFilterRule> rules = new List<EventListFilterRule>(that.FilterRules);
            // Assigning FilterRules rebuilds Filter as an And chain, so the source's Filter is
            // assigned after it and keeps the source's operators.
            FilterRules = new List<EventListFilterRule>(Cloning ? this.CloneEnumerable(rules) : rules);
            Filter = Cloning ? this.Clone(that.Filter) : that.Filter;
            GroupByBands = Cloning ? this.CloneEnumerable(that.GroupByBands) : that.GroupByBands;
            SortRules = Cloning ? this.CloneEnumerable(that.SortRules) : that.SortRules;
            this.ShuffleProperties = Cloning ? this.Clone(that.ShuffleProperties) : that.ShuffleProperties;
            this.CursorProperties = Cloning ? this.Clone(that.CursorProperties) : that.CursorProperties;
            DistinctFields = Cloning ? this.CloneEnumerable(that.DistinctFields) : that.DistinctFields;
            Background = Cloning ? this.Clone(that.Background) : that.Background;
            BusyBackground = Cloning ? this.Clone(that.BusyBackground) : that.BusyBackground;
        }

        #endregion

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Starts from a copy of the base list, then adds the filter root, the two
                // backgrounds, and the shuffle and cursor settings only when they are not null,
                // plus every item of the footer, band, item, title and sort collections. Distinct
                // fields are plain strings and are not listed.
                List<ILevel> list = new List<ILevel>(base.DependentPersistentItems);
                if (Filter != null)
                    list.Add(Filter);
                if (Background != null)
                    list.Add(Background);
                if (BusyBackground != null)
                    list.Add(BusyBackground);
                list.AddRange(FooterData);
                list.AddRange(GroupByBands);
                list.AddRange(ItemData);
                list.AddRange(TitleData);
                list.AddRange(SortRules);
                if (ShuffleProperties != null)
                    list.Add(ShuffleProperties);
                if (CursorProperties != null)
                    list.Add(CursorProperties);
                return list;
            }
        }
    }

    /// <summary>
    /// One sort key made of a field name and a direction; the parameterless constructor gives
    /// ascending order on an empty field name.
    /// </summary>
    [Serializable]
    public class EventListSortRule : BaseLevel
    {
        public EventListSortRule()
            : this(EventListSortOrder.Ascending, String.Empty)
        {
        }

        public EventListSortRule(EventListSortOrder order, string fieldName)
        {
            Order = order;
            FieldName = fieldName;
        }

        #region Properties

        /// <summary>
        /// Fixed at false and itself XmlIgnore; under XmlSerializer's Specified pattern this keeps
        /// Name from being written for sort rules.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified
        {
            get { return false; }
        }

        [ExternalProperty("property_sortOrder")]
        public virtual EventListSortOrder Order
        {
            get { return _order; }
            set { _order = value; }
        }

        /// <summary>
        /// Text form of Order. Enum.Parse is case-sensitive here and throws ArgumentException for a
        /// name that is not an EventListSortOrder member.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableOrder
        {
            get { return Order.ToString(); }
            set { Order = (EventListSortOrder)Enum.Parse(typeof(EventListSortOrder), value); }
        }

        [ExternalProperty("property_fieldName")]
        public virtual string FieldName
        {
            get { return _fieldName; }
            // Null is ignored, so FieldName is never null; a constructor call with a null name
            // keeps the initial empty string.
            set { if (value != null) _fieldName = value; }
        }

        private EventListSortOrder _order;
        private string _fieldName = string.Empty;

        #endregion

        #region ICloneable Members

        public override void Assign(object source)
        {
            if (this == source)
                return;
            base.Assign(source);

            EventListSortRule that = (EventListSortRule)source;
            Order = that.Order;
            FieldName = that.FieldName;
        }

        #endregion

        #region IEquatable Members

        /// <summary>
        /// Two rules are equal when they are both sort rules with the same order and field name; a
        /// non-rule or null gives false before the reference check.
        /// </summary>
        public override bool Equals(object obj)
        {
            EventListSortRule that = obj as EventListSortRule;
            if (that == null)
                return false;
            if (this == obj)
                return true;
            return (Order == that.Order) && FieldName.ObjectEquals(that.FieldName);
        }

        public override int GetHashCode()
        {
            // Combines the same two parts that Equals compares, so equal rules give equal hashes.
            return Order.GetHashCode() ^ FieldName.ObjectGetHashCode();
        }

        /// <summary>
        /// Returns the bare field name, which is an empty string for a rule built with the default
        /// constructor.
        /// </summary>
        public override string ToString()
        {
            return FieldName;
        }

        #endregion
    }

    /// <summary>
    /// Content item for an Excel workbook; it is created with the CopySource deployment behaviour
    /// and always reports itself as URL-based.
    /// </summary>
    public class ExcelContent : Content, IUpdatable
    {
        /// <summary>
        /// Indicate that the windows updater should pass the -embedding flag
        /// when invoking Excel.
        /// </summary>
        public static readonly uint BrowserFlagValue = 0x80000A00;

        /// <summary>
        /// Four fixed attachment type names linked to this content type.
        /// </summary>
        public static readonly string[] AttachmentTypeNames = new string[] { "Excel.Sheet.8", "Excel.Sheet.12", "Excel.SheetMacroEnabled.12", "Excel.SheetBinaryMacroEnabled.12" };

        public ExcelContent()
            : base(DeploymentBehavior.CopySource)
        {
        }

        public override bool IsUrlBased() { return true; }

        /// <summary>
        /// Overridden only to add XmlIgnore and an ExternalProperty caption; reading and writing go
        /// straight to the base interval.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_updateInterval")]
        public override TimeSpan UpdateInterval
        {
            get { return base.UpdateInterval; }
            set { base.UpdateInterval = value; }
        }
    }

    /// <summary>
    /// Data format naming the worksheet to read and whether it has a header row; the worksheet
    /// defaults to an empty string and the header flag to true.
    /// </summary>
    [ExternalProperty("caption_excelContent", 110)]
    public class ExcelDataFormat : DataFormat
    {
        public ExcelDataFormat(string worksheetName)
        {
            _worksheetName = worksheetName;
        }

        public ExcelDataFormat()
            : this(string.Empty)
        {
        }

        [ExternalProperty("property_worksheetName")]
        public virtual string WorksheetName
        {
            get { return _worksheetName; }
            set { _worksheetName = value; }
        }

        [ExternalProperty("property_hasHeaderRow")]
        public virtual bool HasHeaderRow
        {
            get { return _hasHeaderRow; }
            set { _hasHeaderRow = value; }
        }

        private bool _hasHeaderRow = true;
        private string _worksheetName = string.Empty;

        public override string ToString()
        {
            // For example, worksheet "Sheet1" gives "Excel spreadsheet: Sheet1", and a null or
            // empty worksheet gives just "Excel spreadsheet".
            string result = "Excel spreadsheet";
            if (!String.IsNullOrEmpty(WorksheetName))
            {
                result += ": " + WorksheetName;
            }
            return result;
        }

        #region IEquatable Members

        /// <summary>
        /// Compares the worksheet names with the string == operator, which is ordinal and
        /// case-sensitive ("Sheet1" and "sheet1" differ), together with the header flag; a
        /// non-ExcelDataFormat argument gives false.
        /// </summary>
        public override bool Equals(object that)
        {
            bool result = false;

            ExcelDataFormat compare = that as ExcelDataFormat;
            if (compare != null)
            {
                result = WorksheetName == compare.WorksheetName
                         && HasHeaderRow == compare.HasHeaderRow;
            }

            return result;
        }

        public override int GetHashCode()
        {
            return WorksheetName.GetHashCode() ^ HasHeaderRow.GetHashCode();
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The base copy always runs first; the worksheet and header flag are copied only when the
        /// source is an ExcelDataFormat, and any other source leaves them unchanged.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);

            if (source != null && source is ExcelDataFormat)
            {
                ExcelDataFormat that = (source as ExcelDataFormat);
                WorksheetName = that.WorksheetName;
                HasHeaderRow = that.HasHeaderRow;
            }
        }

        #endregion
    }
}
