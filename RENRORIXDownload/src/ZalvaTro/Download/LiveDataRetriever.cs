using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
using Newtonsoft.Json;

namespace ZalvaTro.Download
{
	/// <summary>
	/// The class for retrieving and caching live data.
	/// Note: Not thread safe.
	/// </summary>
	public class LiveDataRetriever : IDisposable
	{
		/// <summary>
		/// Shuffles a list in place.
		/// </summary>
		/// <param name="list">The list to shuffle.</param>
		/// <param name="shuffleProperties">The shuffle properties.</param>
		public static void Shuffle(IList<Event> list, ShuffleProperties shuffleProperties)
		{
			CollectionsUtil.Shuffle(list);
		}

		/// <summary>
		/// Returns a list of events that pass the filter. Null if no filter. Empty if no matches.
		/// </summary>
		/// <returns></returns>
		public static List<Event> FilteredData(ITextResolver textResolver, BooleanValue filter)
		{
			return FilteredData(textResolver, filter, null);
		}

		/// <summary>
		/// Returns a list of events that pass the filter. Null if no filter. Empty if no matches.
		/// </summary>
		/// <returns></returns>
		public static List<Event> FilteredData(ITextResolver textResolver, IEnumerable<EventListFilterRule> filterRules)
		{
			return FilteredData(textResolver, null, filterRules);
		}

		/// <summary>
		/// Returns a list of events that pass the filter. Null if no filter. Empty if no matches.
		/// </summary>
		private static List<Event> FilteredData(ITextResolver textResolver, BooleanValue filter, IEnumerable<EventListFilterRule> filterRules)
		{
			// Null means no filter at all, which callers can tell apart from an empty list meaning
			// nothing matched.
			if (filter == null && filterRules == null)
				return null;

			List<Event> includedEvents = new List<Event>();

			LiveDataContainer container = textResolver.Container;

			foreach (Event ev in container.EventList)
			{
				// The resolver evaluates against the container's current event, so that event is
				// set before each test. It is left as the last event afterwards.
				container.Event = ev;

				bool passes;
				// Rules take precedence over the single filter. An empty rule set passes every
				// event.
				if (filterRules != null)
					passes = PassesFilterUsingAnd(textResolver, filterRules);
				else
					passes = filter != null ? LiveDataEvaluator.BooleanResult(filter, textResolver) : true;

				if (passes)
					includedEvents.Add(ev);
			}

			return includedEvents;
		}

		private static bool PassesFilterUsingAnd(ITextResolver textResolver, IEnumerable<EventListFilterRule> filterRules)
		{
			bool passesFilter = true;

			foreach (EventListFilterRule rule in filterRules)
			{
				if (!LiveDataEvaluator.BooleanResult(rule, textResolver))
				{
					passesFilter = false;
					break;
				}
			}

			return passesFilter;
		}

		/// <summary>
		/// Compares two events by the sort rules that involve group-by fields, then by the group-by fields themselves.
		/// </summary>
		public static int GroupByComparison(Event ev1, Event ev2, IEnumerable<string> groupByFieldNames, IEnumerable<EventListSortRule> sortRules, IPlayerContext context)
		{
			// Sort rules on group-by fields come first and keep their direction. Rules on other
			// fields are ignored. A result of 0 means both events fall in the same group.
			int result = 0;

			foreach (EventListSortRule sortRule in sortRules)
			{
				if (groupByFieldNames.Contains(sortRule.FieldName))
				{
					string value1 = ev1.ValueI18n(sortRule.FieldName, context);
					string value2 = ev2.ValueI18n(sortRule.FieldName, context);

					result = TextComparison(value1, value2, context);
					if (result != 0)
					{
						if (sortRule.Order == EventListSortOrder.Descending) result = -result;
						break;
					}
				}
			}

			// Only evaluate these when all of the sort rules equated as equal
			if (result == 0)
			{
				// This runs only when every matching sort rule ties. Group-by fields are then
				// compared ascending, in the order given.
				foreach (string groupByFieldName in groupByFieldNames)
				{
					string value1 = ev1.ValueI18n(groupByFieldName, context);
					string value2 = ev2.ValueI18n(groupByFieldName, context);

					result = TextComparison(value1, value2, context);
					if (result != 0) break;
				}
			}

			return result;
		}

		private static int TextComparison(string value1, string value2, IPlayerContext playerContext)
		{
			if (value1 == null) value1 = string.Empty;
			if (value2 == null) value2 = string.Empty;

			int comparison;

			decimal value1Number;
			decimal value2Number;

			// Numbers are tried first, then dates, then text, so "10" and "9" order as 10 > 9
			// rather than by character. Null is treated as an empty string, which parses as
			// neither, so it falls through to text order.
			if (decimal.TryParse(value1, out value1Number) && decimal.TryParse(value2, out value2Number))
			{
				// Neither the decimal nor the double CompareTo comparisons work here

				// This does the trick
				comparison = decimal.Compare(value1Number, value2Number);
			}
			else if (DateTextConverter.TryParse(value1, true, playerContext, out var value1Date) && DateTextConverter.TryParse(value2, true, playerContext, out var value2Date))
			{
				comparison = DateTime.Compare(value1Date, value2Date);
			}
			else
			{
				// When plain text order differs, a trailing number can override it, but only when
				// the text before it is identical. For example, "Item 9" vs "Item 10" share the
				// prefix "Item ", so 9 < 10 gives -1, although string order would put "Item 10"
				// first.
				comparison = string.Compare(value1, value2);

				if (comparison != 0)
				{
					// If both elements end in a number, do a numeric comparison if the stuff before the number is the same

					Match match1 = _endsInNumberRegex.Match(value1);

					if (match1.Success && _endsInNumberRegex.Match(value2).Success)
					{
						try
						{
							Match match2 = _endsInNumberRegex.Match(value2);
							if (match2.Success && match1.Groups[1].Value == match2.Groups[1].Value)
							{
								double value1Double = Double.Parse(match1.Groups[2].Value);
								double value2Double = Double.Parse(match2.Groups[2].Value);

								if (value1Double < value2Double)
									return -1;

								if (value1Double > value2Double)
									return 1;

								// The numbers are equal but the strings are not (e.g. "Item 1.0"
								// vs "Item 1"), so the text order decides.
								return comparison;
							}
						}
						catch (Exception ex)
						{
							// Swallow all errors
							Logger.Warn(string.Format("Error comparing elements \"{0}\" and \"{1}\".", value1, value2), ex);
						}
					}
					else
					{
						// The leading-number check runs only when either value does not end in a number.
						// It compares just the leading numbers and ignores the rest of the text.
						match1 = _startsWithNumberRegex.Match(value1);

						if (match1.Success)
						{
							try
							{
								Match match2 = _startsWithNumberRegex.Match(value2);
								if (match2.Success)
								{
									double value1Double = Double.Parse(match1.Groups[1].Value);
									double value2Double = Double.Parse(match2.Groups[1].Value);

									if (value1Double < value2Double)
										return -1;

									if (value1Double > value2Double)
										return 1;

									return comparison;
								}
							}
							catch (Exception ex)
							{
								// Swallow all errors
								Logger.Warn(string.Format("Error comparing elements \"{0}\" and \"{1}\".", value1, value2), ex);
							}
						}
					}
				}
			}

			return comparison;
		}

		private static readonly Regex _endsInNumberRegex = new Regex(@"(.*?)([-+]?(\d{1,3}(\,\d{3})*|(\d+))(\.?\d+)?([eE][-+]?\d+)?)\s*$", RegexOptions.IgnoreCase);
		private static readonly Regex _startsWithNumberRegex = new Regex(
			@"^\s*([-+]?(\d{1,3}(\,\d{3})*|(\d+))(\.?\d+)?([eE][-+]?\d+)?)",
			RegexOptions.IgnoreCase);

		/// <summary>
		/// Occurs when there is live data.
		/// </summary>
		public event EventHandler<LiveDataEventArgs> DataUpdated;
		protected virtual void OnDataUpdated(LiveDataEventArgs e)
		{
			if (DataUpdated != null)
				DataUpdated(this, e);
		}

		/// <summary>
		/// Occurs when there is no live data.
		/// </summary>
		public event EventHandler NoData;
		protected virtual void OnNoData(EventArgs e)
		{
			if (NoData != null)
				NoData(this, e);
		}

		public const string RowsNodeName = "Rows";
		public const string RowNodeName = "row";

		public static XmlDocument LiveDataAsXml(IEnumerable<Event> data, bool useAttributes)
		{
			XmlDocument document = new XmlDocument();
			XmlElement rowsNode = document.CreateElement(RowsNodeName);
			document.AppendChild(rowsNode);

			foreach (Event ev in data)
			{
				XmlElement rowNode = document.CreateElement(RowNodeName);

				// Field names become element or attribute names, so each must be a valid XML name
				// or XmlDocument throws.
				foreach (string fieldName in ev.FieldNames)
				{
					if (useAttributes)
					{
						rowNode.SetAttribute(fieldName, ev.Value(fieldName));
					}
					else
					{
						XmlElement fieldNode = document.CreateElement(fieldName);
						fieldNode.InnerText = ev.Value(fieldName);
						rowNode.AppendChild(fieldNode);
					}
				}

				rowsNode.AppendChild(rowNode);
			}

			return document;
		}

		//Note: LiveDataCollector uses this method for its filter argument
		public static BooleanValue FilterFromArgument(string filterText)
		{
			if (string.IsNullOrWhiteSpace(filterText)) return null;
			
			// 2 filter formats supported: "Name=Value" pairs and markup expression
			return filterText.StartsWith("{&exp:", StringComparison.CurrentCultureIgnoreCase) ? FilterFromMarkupExpression(filterText) : FilterFromNameValuePairs(filterText);
		}

		private static BooleanValue FilterFromMarkupExpression(string filterArg)
		{
			// We basically need to treat a BooleanValue as an EventListFilterRule so it can be evaluated by LiveDataEvaluator.BooleanResult
			return new EventListFilterRule
			{
				MarkupData = new FreeFormMarkupData { Text = filterArg },
				Operator = EventListFilterOperator.Equal,
				Value = new FilterRuleLiteralValue(bool.TrueString)
			};
		}

		private static BooleanValue FilterFromNameValuePairs(string filterText)
		{
			List<EventListFilterRule> filterRules = new List<EventListFilterRule>();
			// The whole text is unescaped before splitting and each part again after, so encoded
			// separators still split.
			foreach (string pair in Uri.UnescapeDataString(filterText).Split(DynamicUrl.QueryPairSeparator))
			{
				string[] nv = pair.Split(DynamicUrl.NameValueSeparator);

				// Pairs that do not split into exactly one name and one value are dropped.
				if (nv.Length == 2)
				{
					EventListFilterRule rule = new EventListFilterRule
					{
						FieldName = Uri.UnescapeDataString(nv[0]),
					};

					// Use * to indicate contains before and/or after equality match.
					string fieldValue = Uri.UnescapeDataString(nv[1]);
					// "*abc*" becomes Contains "abc", "*abc" becomes EndsWith "abc", and "abc*"
					// becomes StartsWith "abc". A lone "*" becomes Contains with an empty value.
					if (fieldValue.StartsWith("*"))
					{
						if (fieldValue.EndsWith("*"))
						{
							fieldValue = fieldValue.Length > 1 ? fieldValue.Substring(1, fieldValue.Length - 2) : string.Empty;
							rule.Operator = EventListFilterOperator.Contains;
						}
						else
						{
							fieldValue = fieldValue.Substring(1);
							rule.Operator = EventListFilterOperator.EndsWith;
						}
					}
					else if (fieldValue.EndsWith("*"))
					{
						rule.Operator = EventListFilterOperator.StartsWith;
						fieldValue = fieldValue.Substring(0, fieldValue.Length - 1);
					}
					else
					{
						rule.Operator = EventListFilterOperator.Equal;
					}
					
					rule.Value = new FilterRuleLiteralValue(fieldValue);
					filterRules.Add(rule);
				}
			}

			// If only 1 rule, migrate to a single-rule filter
			return EventListLayout.MigrateFilterRules(filterRules);
		}

		//Note: LiveDataCollector uses this method for its sort argument
		public static IEnumerable<EventListSortRule> SortRulesFromArgument(string sortArg)
		{
			if (string.IsNullOrWhiteSpace(sortArg)) return null;

			var fields = Uri.UnescapeDataString(sortArg).Split(DynamicUrl.QueryPairSeparator);
			var result = new List<EventListSortRule>(fields.Length);

			foreach (string field in fields)
			{
				string fieldName = field.Trim();

				// Empty entries, e.g. from "a;;b" or trailing separators, are skipped.
				if (fieldName.Length <= 0) continue;

				EventListSortOrder sortOrder = EventListSortOrder.Ascending;

				// A trailing '-' makes the order descending and a trailing '+' is just stripped.
				// For example, "date-" becomes a descending sort on "date". The name is not
				// trimmed again after stripping.
				switch (fieldName.Last())
				{
					case '-':
						fieldName = fieldName.Substring(0, fieldName.Length - 1); // Remove the trailing dash
						sortOrder = EventListSortOrder.Descending;
						break;

					case '+':
						fieldName = fieldName.Substring(0, fieldName.Length - 1);
						break;
				}

				result.Add(new EventListSortRule(sortOrder, fieldName));
			}

			return result;
		}

		//Note: LiveDataCollector uses this method for its distinct argument
		public static IEnumerable<string> DistinctFromArgument(string distinctArg)
		{
			if (string.IsNullOrWhiteSpace(distinctArg)) return null;

			// Entries are neither trimmed nor filtered, so empty names remain in the result.
			return Uri.UnescapeDataString(distinctArg).Split(DynamicUrl.QueryPairSeparator);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		~LiveDataRetriever()
		{
		}

		private class Rules
		{
			public BooleanValue Filter { get; set; }
			public IEnumerable<EventListSortRule> SortRules { get; set; }
			public IEnumerable<string> DistinctFields { get; set; }
		}
	}
}
