using System;
using System.Collections.Generic;

using ContentManager.DataModel;

using ZalvaTro.Download.Parsers;

namespace ZalvaTro.Download {
    /// <summary>
    /// The live data a text resolver reads from: the event list, the current and master rows, the
    /// paging position and a bag of named values such as the page counts and highlighted rows.
    /// </summary>
    public class LiveDataContainer : ICloneable {
        private List<Event> _EventList = new List<Event>();
        private Dictionary<string, object> _Data = new Dictionary<string, object>();

        public LiveDataContainer()
            : this(null) {
        }

        public LiveDataContainer(IPlayerContext context) {
            Context = context;
        }

        public IPlayerContext Context { get; set; }

        /// <summary>
        /// The row being resolved.
        /// </summary>
        public Event Event { get; set; }

        /// <summary>
        /// The master row of a master/detail lookup.
        /// </summary>
        public Event ParentEvent { get; set; }

        /// <summary>
        /// All rows; setting null gives an empty list.
        /// </summary>
        public List<Event> EventList {
            get { return _EventList; }
            set { _EventList = value ?? new List<Event>(); }
        }

        public IDictionary<string, object> Data {
            get { return _Data; }
        }

        /// <summary>
        /// Index of the first shown row; -1 when no row is current.
        /// </summary>
        public int CurrentIndex { get; set; }

        public int PageIndex { get; set; }

        public int VisibleRowCount { get; set; }

        public bool IsPrinting { get; set; }

        /// <summary>
        /// Copies the rows of another container into this one; the list is copied, the rows are
        /// shared. A null source changes nothing.
        /// </summary>
        public void TransferEventData(LiveDataContainer source) {
            if (source == null)
                return;
            EventList = new List<Event>(source.EventList);
            ParentEvent = source.ParentEvent;
        }

        /// <summary>
        /// Copies what is shown from another container: rows, position and highlighted rows. The
        /// other named values stay this container's own. A null source changes nothing.
        /// </summary>
        public void CopyDisplayData(LiveDataContainer source) {
            if (source == null)
                return;
            Context = source.Context;
            EventList = source.EventList;
            Event = source.Event;
            ParentEvent = source.ParentEvent;
            CurrentIndex = source.CurrentIndex;
            PageIndex = source.PageIndex;
            VisibleRowCount = source.VisibleRowCount;
            IsPrinting = source.IsPrinting;
            object highlighted;
            if (source.Data.TryGetValue(MarkupParser.HighlightedIndicesKey, out highlighted))
                _Data[MarkupParser.HighlightedIndicesKey] = highlighted;
            else
                _Data.Remove(MarkupParser.HighlightedIndicesKey);
        }

        /// <summary>
        /// Records the indices of the highlighted rows for the highlighted() markup function; null
        /// clears them.
        /// </summary>
        public void SetHighlighted(IList<int> indices) {
            if (indices == null)
                _Data.Remove(MarkupParser.HighlightedIndicesKey);
            else
                _Data[MarkupParser.HighlightedIndicesKey] = new List<int>(indices);
        }

        /// <summary>
        /// A copy with its own named values; the rows are shared.
        /// </summary>
        public virtual object Clone() {
            var clone = (LiveDataContainer)MemberwiseClone();
            clone._Data = new Dictionary<string, object>(_Data);
            return clone;
        }
    }
}
