/*
 * Holds a list of events taken from the text resolver's container and, in ProcessAllItemsCore,
 * runs it through filtering, removal of duplicates, sorting with grouping, and a hash of the
 * result, in that order, writing each result back into the same container. The filter, distinct
 * and sort rules each come from a dynamic set that overrides a static one, so a rule set at
 * runtime takes precedence over the configured one. Static helpers turn URL-style argument text
 * into those rules and turn an event list into XML. Disposal only sets a flag, after which
 * ProcessAllItemsCore does nothing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using ContentManager.DataModel;
using ZalvaTro.Download;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using ContentManager.Util;


namespace AlvoNo
{
    public abstract class LiveDataReader : ILiveDataReader, IDisposable
    {
        internal readonly Event SourceEvent;

        /// <summary>
        /// Null whenever the resolver or its container is missing, so code that uses Context must
        /// allow for null.
        /// </summary>
        public IPlayerContext Context { get { return _DataResolver == null || _DataResolver.Container == null ? null : _DataResolver.Container.Context; } }

        protected IEnumerable<EventListBand> _groupByBands;
        protected ShuffleProperties _shuffleProperties;
        protected RENRORIXGameEngine _RENRORIXGameEngine;
		protected IMCPSystemEventCollection _FilterEvents;
        /// <summary>
        /// Stays null until ProcessAllItemsCore handles a non-empty list; DataHashCode reports 0
        /// until then.
        /// </summary>
        protected int? _dataHashCode;

        public const string RowsNodeName = "Rows";
        public const string RowNodeName = "row";

        /// <summary>
        /// Each rule property reads the dynamic value first and falls back to this one only when
        /// the dynamic value is null.
        /// </summary>
        protected Rules _staticRules = new Rules();
        protected Rules _dynamicRules = new Rules();

        private bool _isFilteringEnabled = true;
        private readonly List<GroupByFieldWithConverter> _groupByFieldsWithConverter = new List<GroupByFieldWithConverter>();

		public IMCPSystemEventCollection FilterEvents 
		{ 
			get { return _FilterEvents; } 
			protected set 
			{ 
				// Records whether the outgoing collection held any events, so the change flag can
				// be computed after the swap.
				bool oldEvents = _FilterEvents != null && _FilterEvents.Events.Any();
				bool newEvents = value != null && value.Events.Any();
				_FilterEvents = value;
                // True when either the old or the new collection has events, so replacing null or
                // an empty collection with another null or empty one reads as no change; each
                // assignment overwrites the previous flag.
                FilteredEventsChanged = oldEvents || newEvents;
			}
		} 
        public bool FilteredEventsChanged { get; set; }

        public bool IsFilteringEnabled { get { return _isFilteringEnabled; } set { _isFilteringEnabled = value; } }

        /// <summary>
        /// The setter writes only the dynamic rules, so assigning null brings back the static
        /// filter rather than turning filtering off.
        /// </summary>
        public BooleanValue Filter { private get { return _dynamicRules.Filter ?? _staticRules.Filter; } set { _dynamicRules.Filter = value; } }

        public IEnumerable<string> DistinctFields { private get { return _dynamicRules.DistinctFields ?? _staticRules.DistinctFields; } set { _dynamicRules.DistinctFields = value; } }

        public IEnumerable<EventListSortRule> SortRules { private get { return _dynamicRules.SortRules ?? _staticRules.SortRules; } set { _dynamicRules.SortRules = value; } }

        /// <summary>
        /// resolver of dynamic data texts
        /// </summary>
        protected ZalvaTro.Download.ITextResolver _DataResolver { get; set; }
        public abstract List<Event> EventList { get; }

        public LiveDataReader(ZalvaTro.Download.ITextResolver iresolver)
        {
            _DataResolver = iresolver;
        }

        public abstract bool ProcessRecords(LiveDataJoin[] joinCollection, bool compareEventChange);

        /// <summary>
        /// Returns null after logging when the file cannot be opened, so callers must check for
        /// null; the caller owns the returned reader and must dispose it.
        /// </summary>
        public StreamReader OpenFile(string filename)
        {
            StreamReader file = null;
            try { file = new StreamReader(filename); }
            catch (Exception e)
            {
                Logging.Logger.Error(string.Format("could not open or read file. filename: {0}", filename), e);
            }
            return file;
        }

        public int DataHashCode { get { return _dataHashCode ?? 0; } }

        internal LiveDataContainer CreateEventDataContainer()
        {
            return new LiveDataContainer() { Context = Context, ParentEvent = SourceEvent };
        }

        /// <summary>
        /// Rebuilds the group-by list from the items of the first band only, so any further bands
        /// have no effect here.
        /// </summary>
        private void UpdateGroupByFields()
        {
            _groupByFieldsWithConverter.Clear();
            if (_groupByBands != null && _groupByBands.Any())
            {
                foreach (FreeFormItemData item in _groupByBands.First().ItemData)
                {
                    GroupByFieldWithConverter groupByField = new GroupByFieldWithConverter();
                    // A field item with an empty name still adds an entry, but with FieldName left
                    // unset.
                    if (item is FreeFormFieldData)
                    {
                        FreeFormFieldData ff = (FreeFormFieldData)item;
                        if (!string.IsNullOrEmpty(ff.FieldName))
                        {
                            // add outer brackets if they are missing
                            groupByField.FieldName = ff.FieldName.StartsWith("{") ? ff.FieldName : "{" + ff.FieldName + "}";
                        }
                    }
                    else if (item is FreeFormMarkupData)
                    {
                        FreeFormMarkupData ff = (FreeFormMarkupData)item;
                        // Markup text is used as the key verbatim, with no brackets added.
                        groupByField.FieldName = ff.Text;
                    }
                    if (item.Converters.OfType<DateTextConverter>().Any())
                    {
                        // only support sorting on a single DateTimeConverter
                        DateTextConverter converter = item.Converter as DateTextConverter;
                        groupByField.Converter = converter;
                    }
                    _groupByFieldsWithConverter.Add(groupByField);
                }
            }
        }

        protected void ProcessAllItemsCore()
        {
            // After Dispose the pipeline does nothing and the container's list is left as it is.
            if (_isDisposed)
            {
                return;
            }
            var textResolver = _DataResolver;
            LiveDataContainer container = _DataResolver.Container;
            // An empty or null list skips every step, so FilterEvents and the hash keep their
            // earlier values.
            if (container.EventList != null && container.EventList.Any())
            {
                if (IsFilteringEnabled && Filter != null)
                {
                    // The container context is wrapped for the length of the filter run so the
                    // wrapper can record events the filter touches; the inner context is put back
                    // before the later steps use it.
                    VarNameContext newContext = new VarNameContext(textResolver.Container.Context);
                    textResolver.Container.Context = newContext;
                    container.EventList = FilteredData(textResolver, Filter);
                    textResolver.Container.Context = newContext.InternalContext;
					// The events the wrapper recorded become FilterEvents, which also updates
					// FilteredEventsChanged.
					FilterEvents = newContext._EventCollection;
                }
                else
                {
                    // With no active filter the recorded events are cleared, which counts as a
                    // change only if there were some before.
                    FilterEvents = null;
                }

                if (DistinctFields != null && DistinctFields.Any())
                {
                    DistinctEventCalculator distinctCalculator = new DistinctEventCalculator(DistinctFields);
                    container.EventList = distinctCalculator.Calculated(container.EventList);
                }

                // Runs when group-by bands exist, or when sort rules exist and no shuffle is
                // configured.
                if ((_groupByBands != null && _groupByBands.Any()) ||
                    (_shuffleProperties == null && SortRules != null && SortRules.Any()))
                {
                    SortGroupBy(container);
                }

                // Hashed after every step so the value reflects the final filtered, distinct and
                // sorted list.
                int newDataHashcode = container.EventList.ListGetHashCode<Event>();
                _dataHashCode = newDataHashcode;
            }
        }

        /// <summary>
        /// Sorts the container's events and, when group-by fields exist, assigns each run of equal
        /// group values a shared GroupId, then writes the new order back into the same list
        /// instance.
        /// </summary>
        private void SortGroupBy(LiveDataContainer container)
        {
            if (!container.EventList.Any())
            {
                return;
            }
            UpdateGroupByFields();

            // Events can be removed by filtering or repeated by a join
            // It is important to set all the new events with a unique group id before setting group ids based on group by values
            int groupByIndex = 0;
            foreach (Event evt in container.EventList)
            {
                // Each event first gets a unique id (0, 1, 2 ...), so events left over from
                // filtering or repeated by a join never keep a stale shared GroupId.
                evt.GroupId = groupByIndex++;
            }

            List<RenrorixEvent> renrorixEvents = new List<RenrorixEvent>(container.EventList.Count);
            foreach (Event evt in container.EventList)
            {
                renrorixEvents.Add(new RenrorixEvent(evt));
            }

            // sort events
            RenrorixEventComparisonSession eventComparisonSession = new RenrorixEventComparisonSession(Context, SortRules ?? Enumerable.Empty<EventListSortRule>(), _groupByFieldsWithConverter);
            // List.Sort is not stable, so events that compare equal may not keep their earlier
            // order.
            renrorixEvents.Sort(eventComparisonSession.EventComparison);

            // only group if there is a group by field
            if (renrorixEvents.Any() && _groupByFieldsWithConverter.Any())
            {
                // If any group-by field matches a sort field, ignoring case, the sort has already
                // put equal values next to each other, so the bracket step is skipped and every
                // event keeps its unique id.
                bool groupByFieldIsSortField = false;
                for (int byField = 0; byField < _groupByFieldsWithConverter.Count && !groupByFieldIsSortField; byField++)
                {
                    foreach (EventListSortRule sortRule in SortRules ?? Enumerable.Empty<EventListSortRule>())
                    {
                        groupByFieldIsSortField = string.Equals(sortRule.FieldName, _groupByFieldsWithConverter[byField] ?.FieldName, StringComparison.InvariantCultureIgnoreCase);
                        if (groupByFieldIsSortField)
                        {
                            // no need to group by the field we have already sorted by
                            break;
                        }
                    }
                }
                if (!groupByFieldIsSortField)
                {
                    List<Tuple<int, int>> groupByBrackets = new List<Tuple<int, int>>();
                    int itemIndex = 0;
                    int compareIndex = 1;
                    // Scans the sorted list and closes a bracket whenever an event differs in
                    // group value from the first event of the current bracket; sorted values
                    // A,A,B,B,B,C give brackets (0,1), (2,4) and (5,5).
                    for (; compareIndex < renrorixEvents.Count; compareIndex++)
                    {
                        RenrorixEvent eventToCompare = renrorixEvents[compareIndex];
                        bool groupByChange = true;
                        for (int byField = 0; groupByChange && byField < _groupByFieldsWithConverter.Count; byField++)
                        {
                            // Each comparison is made against the first event of the current
                            // bracket, not the event just before it.
                            int result = eventComparisonSession.GroupByComparison(renrorixEvents[itemIndex], eventToCompare);
                            groupByChange = result != 0;
                        }
                        if (groupByChange)
                        {
                            groupByBrackets.Add(new Tuple<int, int>(itemIndex, compareIndex - 1));
                            itemIndex = compareIndex;
                        }
                    }
                    // Closes the last bracket after the loop ends, when compareIndex equals Count;
                    // a single event yields just (0,0).
                    groupByBrackets.Add(new Tuple<int, int>(itemIndex, compareIndex - 1));

                    // sort group by brackets based on order direction to adjust 
                    groupByBrackets.Sort((bracket1, bracket2) =>
                        {
                            RenrorixEvent event1 = renrorixEvents[bracket1.Item1];
                            RenrorixEvent event2 = renrorixEvents[bracket2.Item1];
                            int comparisonResult = 0;
                            foreach (EventListSortRule sortRule in SortRules ?? Enumerable.Empty<EventListSortRule>())
                            {
                                string value1 = event1.GetSortValue(sortRule.FieldName, eventComparisonSession._Resolver, null);
                                string value2 = event2.GetSortValue(sortRule.FieldName, eventComparisonSession._Resolver, null);
                                comparisonResult = eventComparisonSession.TextComparison(value1, value2);
                                if (comparisonResult != 0)
                                {
                                    if (sortRule.Order == EventListSortOrder.Descending)
                                    {
                                        comparisonResult = -comparisonResult;
                                    }
                                    break;
                                }
                            }
                            return comparisonResult;
                        });
                    List<RenrorixEvent> newRenrorixEvents = new List<RenrorixEvent>(renrorixEvents.Count);
                    int groupByValue = 0;
                    int newRenrorixEventIndex = 0;
                    foreach (Tuple<int, int> bracket in groupByBrackets)
                    {
                        // Copies the bracket's events from Item1 to Item2 inclusive, so (2,4)
                        // copies three events.
                        newRenrorixEvents.AddRange(renrorixEvents.GetRange(bracket.Item1, bracket.Item2 - bracket.Item1 + 1));
                        while (newRenrorixEventIndex < newRenrorixEvents.Count)
                        {
                            // Every event in a bracket gets the bracket's position as its GroupId,
                            // so brackets (0,1),(2,4) give the first two events id 0 and the next
                            // three id 1.
                            newRenrorixEvents[newRenrorixEventIndex++]._Event.GroupId = groupByValue;
                        }
                        groupByValue++;
                    }

                    renrorixEvents = newRenrorixEvents;
                }
            }
            // Clears and refills the existing list rather than assigning a new one, so anything
            // holding a reference to it sees the new order.
            container.EventList.Clear();
            foreach (RenrorixEvent renrorixEvent in renrorixEvents)
            {
                container.EventList.Add(renrorixEvent._Event);
            }
        }
        
        public static void Shuffle(IList<Event> list, ShuffleProperties shuffleProperties)
        {
            // Delegates to CollectionsUtil.Shuffle on the given list.
            CollectionsUtil.Shuffle(list);
        }

        #region FilterRules

        /// <summary>
        /// Returns null when filter is null, letting callers tell no filter from an empty result.
        /// </summary>
        public static List<Event> FilteredData(ITextResolver textResolver, BooleanValue filter)
        {
            return FilteredData(textResolver, filter, null);
        }

        public static List<Event> FilteredData(ITextResolver textResolver, IEnumerable<EventListFilterRule> filterRules)
        {
            return FilteredData(textResolver, null, filterRules);
        }

        /// <summary>
        /// When both arguments are given the rule list wins; the public overloads pass only one of
        /// them.
        /// </summary>
        private static List<Event> FilteredData(ITextResolver textResolver, BooleanValue filter, IEnumerable<EventListFilterRule> filterRules)
        {
            List<Event> outputList;
            if (filter != null || filterRules != null)
            {
                outputList = new List<Event>();
                LiveDataContainer container = textResolver.Container;
                foreach (Event evt in container.EventList)
                {
                    // The current event is set on the shared container so the resolver evaluates
                    // field references against it; after the loop the container is left pointing
                    // at the last event.
                    container.Event = evt;
                    bool passesFilter;
                    if (filterRules != null)
                    {
                        passesFilter = PassesFilterUsingAnd(textResolver, filterRules);
                    }
                    else
                    {
                        passesFilter = LiveDataEvaluator.BooleanResult(filter, textResolver);
                    }
                    if (passesFilter)
                    {
                        outputList.Add(evt);
                    }
                }
            }
            else
            {
                outputList = null;
            }
            return outputList;
        }

        /// <summary>
        /// Treats the rules as an AND: it stops at the first failing rule, and an empty rule list
        /// passes every event.
        /// </summary>
        private static bool PassesFilterUsingAnd(ITextResolver textResolver, IEnumerable<EventListFilterRule> filterRules)
        {
            bool passesFilter = true;
            foreach (EventListFilterRule filterRule in filterRules)
            {
                if (!LiveDataEvaluator.BooleanResult(filterRule, textResolver))
                {
                    passesFilter = false;
                    break;
                }
            }
            return passesFilter;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Builds a Rows root with one row element per event; each field becomes an attribute or a
        /// child element holding its value. Field names must be valid XML names, otherwise
        /// XmlDocument throws an XmlException. An empty input yields just an empty Rows element.
        /// </summary>
        public static XmlDocument LiveDataAsXml(IEnumerable<Event> data, bool useAttributes)
        {
            XmlDocument xml = new XmlDocument();

            XmlElement listElement = xml.CreateElement(RowsNodeName);
            xml.AppendChild(listElement);
            foreach (Event evt in data)
            {
                XmlElement recordAsXml = xml.CreateElement(RowNodeName);
                foreach (string fieldName in evt.FieldNames)
                {
                    if (useAttributes)
                    {
                        recordAsXml.SetAttribute(fieldName, evt.Value(fieldName));
                    }
                    else
                    {
                        XmlElement fieldAsXml = xml.CreateElement(fieldName);
                        fieldAsXml.InnerText = evt.Value(fieldName);
                        recordAsXml.AppendChild(fieldAsXml);
                    }
                }
                listElement.AppendChild(recordAsXml);
            }
            return xml;
        }
        #endregion Serialization

        #region Filter, Sort, Distinct construction
        public static BooleanValue FilterFromArgument(string filterText)
        {
            // Null, empty or whitespace-only text yields no filter.
            if (!string.IsNullOrWhiteSpace(filterText))
            {
                // A case-insensitive "{&exp:" prefix marks a markup expression; any other text is
                // read as name-value pairs.
                if (filterText.StartsWith("{&exp:", StringComparison.CurrentCultureIgnoreCase))
                {
                    return FilterFromMarkupExpression(filterText);
                }
                else
                {
                    return FilterFromNameValuePairs(filterText);
                }
            }
            return null;
        }

        private static BooleanValue FilterFromMarkupExpression(string filterArg)
        {
            // Passes an event when its evaluated markup equals true.ToString(), which is "True".
            EventListFilterRule emptyFilterRule = new EventListFilterRule()
            {
                MarkupData = new FreeFormMarkupData() { Text = filterArg },
                Operator = EventListFilterOperator.Equal,
                Value = new FilterRuleLiteralValue(true.ToString())
            };
            return emptyFilterRule;
        }

        private static BooleanValue FilterFromNameValuePairs(string filterText)
        {
            List<EventListFilterRule> filters = new List<EventListFilterRule>();
            // The whole text is unescaped once to find the pairs, and each name and value is
            // unescaped again below, so doubly escaped separators inside a value survive the
            // split.
            string unescaped = Uri.UnescapeDataString(filterText);
            string[] nameValues = unescaped.Split(DynamicUrl.QueryPairSeparator);
            foreach (string nameValue in nameValues)
            {
                string[] pair = nameValue.Split(DynamicUrl.NameValueSeparator);
                // Pieces that do not split into exactly one name and one value are skipped without
                // error.
                if (pair.Length == 2)
                {
                    EventListFilterRule filterRule = new EventListFilterRule()
                    {
                        FieldName = Uri.UnescapeDataString(pair[0])
                    };

                    string filterValue = Uri.UnescapeDataString(pair[1]);
                    // A leading and trailing asterisk gives Contains ("*abc*" to "abc"), a leading
                    // one gives EndsWith ("*abc" to "abc"), a trailing one gives StartsWith
                    // ("abc*" to "abc"), and no asterisk gives Equal.
                    if (filterValue.StartsWith("*"))
                    {
                        if (filterValue.EndsWith("*"))
                        {
                            // A lone "*" both starts and ends with an asterisk but has length 1,
                            // so it becomes Contains with an empty value.
                            filterValue = filterValue.Length > 1 ? filterValue.Substring(1, (filterValue.Length - 2)) : string.Empty;
                            filterRule.Operator = EventListFilterOperator.Contains;
                        }
                        else
                        {
                            filterValue = filterValue.Substring(1);
                            filterRule.Operator = EventListFilterOperator.EndsWith;
                        }
                    }
                    else if (filterValue.EndsWith("*"))
                    {
                        filterRule.Operator = EventListFilterOperator.StartsWith;
                        filterValue = filterValue.Substring(0, filterValue.Length - 1);
                    }
                    else
                    {
                        filterRule.Operator = EventListFilterOperator.Equal;
                    }
                    filterRule.Value = new FilterRuleLiteralValue(filterValue);
                    filters.Add(filterRule);
                }
            }
            // The AND list of simple rules is turned into a single BooleanValue by
            // EventListLayout.MigrateFilterRules.
            return EventListLayout.MigrateFilterRules(filters);
        }

        /// <summary>
        /// Entries are separated by the query pair separator; a trailing "-" means descending, a
        /// trailing "+" or no suffix means ascending, so "date-" sorts date descending and "title"
        /// sorts title ascending. Returns null for blank input, and entries that are blank after
        /// trimming are skipped.
        /// </summary>
        public static IEnumerable<EventListSortRule> SortRulesFromArgument(string sortArg)
        {
            if (string.IsNullOrWhiteSpace(sortArg))
            {
                return null;
            }
            string unescaped = Uri.UnescapeDataString(sortArg);
            string[] nameValues = unescaped.Split(DynamicUrl.QueryPairSeparator);
            List<EventListSortRule> parsedSortRules = new List<EventListSortRule>(nameValues.Length);
            foreach (string nameValue in nameValues)
            {
                string fieldName = nameValue.Trim();
                if (fieldName.Length > 0)
                {
                    EventListSortOrder order = EventListSortOrder.Ascending;
                    char orderLastChar = fieldName.Last();
                    if (orderLastChar == '-' || orderLastChar == '+')
                    {
                        // An entry of just "-" or "+" is kept as a rule with an empty field name.
                        fieldName = fieldName.Substring(0, fieldName.Length - 1);
                        if (orderLastChar == '-')
                        {
                            order = EventListSortOrder.Descending;
                        }
                    }
                    parsedSortRules.Add(new EventListSortRule(order, fieldName));
                }
            }
            return parsedSortRules;
        }

        public static IEnumerable<string> DistinctFromArgument(string distinctArg)
        {
            if (!string.IsNullOrWhiteSpace(distinctArg))
            {
                string decoded = Uri.UnescapeDataString(distinctArg);
                // Split keeps empty entries, so consecutive separators give empty field names.
                return decoded.Split(DynamicUrl.QueryPairSeparator);
            }
            return null;
        }
        #endregion
        
        /// <summary>
        /// The finalizer passes false, and Dispose suppresses finalization once it has already run.
        /// </summary>
        ~LiveDataReader() { Dispose(false); }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool _isDisposed;
        /// <summary>
        /// Sets only the disposed flag that stops ProcessAllItemsCore; derived classes can override
        /// this to release their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _isDisposed = true;
        }
    }
}
