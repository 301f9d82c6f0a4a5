using System.Linq;

using AlvoNo.LiveData;

using ContentManager.DataModel;
using Microsoft.Xna.Framework;
using EventListContent = ContentManager.DataModel.EventListContent;

namespace AlvoNo.LdTable
{
    /// <summary>
    /// Derives band and group sizes from the layout and table size. A freeform layout supplies its
    /// own band metrics; other layouts use a single band filling the table.
    /// </summary>
    public class TableLayoutHelper
    {
        public LiveDataReceiverComponent LiveDataReceiver;
        public EventListLayout Layout;
        public int AssembliesNeedToHoldAllEvents;

        public bool FillDirection;
        public const bool FillColumnThenNextRow = true;
        public const bool FillRowThenNextColumn = false;

        private int _TableWidth;

        public int TableWidth
        {
            get { return _TableWidth; }
            set
            {
                _TableWidth = value;
                // Band width depends on the table width minus margins, so changing the width
                // recomputes the band data.
                SetBandData();
            }
        }

        public int _TableHeight;
        public int TableHeight
        {
            get { return _TableHeight; }
            set
            {
                _TableHeight = value;
                // A freeform layout keeps its own band height, so only other layouts follow the
                // table height.
                if (!(Layout is FreeFormEventListLayout))
                {
                    BandHeight = _TableHeight;
                }
            }
        }

        public EventListContent.PagingType ContentPagingType;
        public bool Continuous
        {
            get
            {
                return ContentPagingType == EventListContent.PagingType.HorizontalContinuous
                 || ContentPagingType == EventListContent.PagingType.VerticalContinuous;
            }
        }
        public bool IsVertical
        {
            get
            {
                return ContentPagingType == EventListContent.PagingType.VerticalStepped
                 || ContentPagingType == EventListContent.PagingType.VerticalContinuous
                 || ContentPagingType == EventListContent.PagingType.Story;
            }
        }
        public bool IsHorizontal
        {
            get
            {
                return ContentPagingType == EventListContent.PagingType.HorizontalStepped ||
                        ContentPagingType == EventListContent.PagingType.HorizontalContinuous;
            }
        }

        /// <summary>
        /// Content Width or Total Width - the real width of the table including overflow.
        /// 
        /// This is used to move assemblies between screens next to each other, or if there is no paging,
        /// to determine where to stop moving the table.
        /// </summary>
        public int TotalWidth { get; set; }
        /// <summary>
        /// Content Height or Total Height - the real height of the table including overflow.
        /// </summary>
        public int TotalHeight { get; set; }

        /// <summary>
        /// Do we have a group by band set? This is set once off the layout, and used in multiple places to gauge the table layout.
        /// </summary>
        public bool HasGroupByEnabled { get; protected set; }
        /// <summary>
        /// Gets the group by band height if any.
        /// Used to set total height of the content.
        /// </summary>
        public int GroupByHeight { get; protected set; }

        /// <summary>
        /// The width of a band as given by the layout, or the table width minus margins when the layout is not freeform.
        /// </summary>
        public int BandWidth { get; protected set; }
        /// <summary>
        /// The height of a band, set from the freeform layout or from the table height.
        /// </summary>
        public int BandHeight { get; protected set; }
        /// <summary>
        /// The gap between bands.
        /// </summary>
        public int BandGapHeight { get; protected set; }
        /// <summary>
        /// Whether the freeform layout uses multiple columns.
        /// </summary>
        public bool IsMultiColumn { get; protected set; }
        /// <summary>
        /// Usually the width of the band itself, but takes on the width of the table minus margins when restrained.
        /// </summary>
        public int AdjustedBandWidth { get; protected set; }

        /// <summary>
        /// Whether highlighting of events is enabled; set from the freeform layout.
        /// </summary>
        public bool IsHighlightingEnabled { get; protected set; }
        /// <summary>
        /// Whether multiple events can be highlighted; set from the freeform layout.
        /// </summary>
        public bool MultiHighlight { get; protected set; }

        /// <summary>
        /// Vector 2 width x band height, set on layout type change.
        /// </summary>
        public Vector2 OriginalBandSize { get; set; }

        /// <summary>
        /// Is the same as OriginalBandSize but is based off GroupBandSize.
        /// </summary>
        public Vector2 OriginalGroupBandSize { get; set; }

        public TableLayoutHelper(LiveDataReceiverComponent liveDataReceiver, EventListLayout layout)
        {
            LiveDataReceiver = liveDataReceiver;
            Layout = layout;
            SetGroupData();
            // Runs before TableWidth and TableHeight are set, so non-freeform band sizes start
            // from zero widths until the properties are assigned.
            SetBandData();
            SetHighlight();
        }

        /// <summary>
        /// Tries to set Group Data off LayoutBands given. Only the first group by band is used.
        /// </summary>
        private void SetGroupData()
        {
            var groupByBand = Layout.GroupByBands.ToArray();
            var band = groupByBand.Any() ? groupByBand[0] : null;
            if (band != null && band.Bounds.Height > 0)
            {
                HasGroupByEnabled = true;
                GroupByHeight = band.Bounds.Height;
                OriginalGroupBandSize = new Vector2(band.Bounds.Width, band.Bounds.Height);
            }
            else
            {
                HasGroupByEnabled = false;
                GroupByHeight = 0;
                // A 1x1 size, not zero, is kept when there is no group band.
                OriginalGroupBandSize = new Vector2(1, 1);
            }
        }

        /// <summary>
        /// Uses different values based on layout type.
        /// Sets BandWidth, BandHeight and related values for freeform and non-freeform layouts.
        /// </summary>
        private void SetBandData()
        {
            var layout = Layout as FreeFormEventListLayout;
            if (layout != null)
            {
                BandWidth = layout.BandWidth;
                BandHeight = layout.BandHeight;
                BandGapHeight = layout.BandGapHeight;
                IsMultiColumn = layout.MultiColumn;
                if (layout.BandTransverseLayoutBehavior ==
                    LiveDataBandTransverseLayoutBehavior.Restrained)
                {
                    AdjustedBandWidth = TableWidth - Layout.LeftMargin - Layout.RightMargin;
                }
                else
                {
                    AdjustedBandWidth = layout.BandWidth;
                }
                OriginalBandSize = new Vector2(layout.BandWidth, layout.BandHeight);
            }
            else
            {
                BandWidth = TableWidth - Layout.LeftMargin - Layout.RightMargin;
                AdjustedBandWidth = BandWidth;
                BandHeight = TableHeight;
                BandGapHeight = 0;
                IsMultiColumn = false;
                OriginalBandSize = new Vector2(BandWidth, BandHeight);
            }
        }

        private void SetHighlight()
        {
            var layout = Layout as FreeFormEventListLayout;
            if (layout != null)
            {
                MultiHighlight = layout.MultiHighlightEnabled;
                IsHighlightingEnabled = layout.SerializableHighlightedItemData != null && layout.SerializableHighlightedItemData.Any();
            }
            else
            {
                MultiHighlight = false;
                IsHighlightingEnabled = false;
            }
        }

        /// <summary>
        /// vertical continuous scroll = FillColumnThenNextRow;
        /// vertical or horizontal stepped scroll = FillColumnThenNextRow unless multi column, else FillRowThenNextColumn;
        /// horizontal continuous scroll and all others = FillRowThenNextColumn;
        /// </summary>
        public void ConfigureFillDirection()
        {
            switch (ContentPagingType)
            {
                case EventListContent.PagingType.VerticalStepped:
                    // In stepped modes a single column fills column first, and multi-column
                    // layouts fill row first.
                    FillDirection = !IsMultiColumn;
                    break;
                case EventListContent.PagingType.VerticalContinuous:
                    FillDirection = FillColumnThenNextRow;
                    break;
                case EventListContent.PagingType.HorizontalStepped:
                    FillDirection = !IsMultiColumn;
                    break;
                case EventListContent.PagingType.HorizontalContinuous:
                    FillDirection = FillRowThenNextColumn;
                    break;
                default:
                    FillDirection = FillRowThenNextColumn;
                    break;
            }
        }
    }
}
