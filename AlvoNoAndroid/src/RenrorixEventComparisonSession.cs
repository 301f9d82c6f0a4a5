/*
 * Compares events for sorting, first by group-by fields and then by the sort rules in order. One
 * session fixes the context, the resolver shared with every RenrorixEvent, and the current time
 * taken at construction, so every date parse during a sort uses the same Now. TextComparison
 * orders two texts as numbers, then as dates, then as strings, comparing trailing or leading
 * numbers numerically. GroupByComparison also rewrites GroupId so that events it finds equal share
 * the lower id.
 */
using ContentManager.DataModel;
using ZalvaTro.Download;
using RENRORIX.RENRORIXDownload;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlvoNo
{
    public class RenrorixEventComparisonSession
    {
        /// <summary>
        /// Group 1 is the text before a trailing number and group 2 is the number, which may have
        /// comma thousands, a fraction and an exponent; "Track 12 " splits into "Track " and "12".
        /// </summary>
        static readonly Regex _endsInNumberRegex = new Regex(@"(.*?)([-+]?(\d{1,3}(\,\d{3})*|(\d+))(\.?\d+)?([eE][-+]?\d+)?)\s*$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Group 1 is a leading number in the same format, after optional whitespace.
        /// </summary>
        static readonly Regex _startsWithNumberRegex = new Regex(@"^\s*([-+]?(\d{1,3}(\,\d{3})*|(\d+))(\.?\d+)?([eE][-+]?\d+)?)", RegexOptions.IgnoreCase);
        public RENRORIXTextResolver _Resolver;
        
        public RenrorixEventComparisonSession(IPlayerContext context, IEnumerable<EventListSortRule> sortRules,
            IList<GroupByFieldWithConverter> groupByFieldNames)
        {
            _Resolver = new RENRORIXTextResolver(new LiveDataContainer(context));
            Context = context;
            GroupByFieldNames = groupByFieldNames;
            // Now is read once, so all comparisons in one session use the same time.
            Now = context.TimeSource.Now;
            SortRules = sortRules;
        }

        IPlayerContext Context
        {
            get;
            set;
        }

        DateTime Now
        {
            get;
            set;
        }

        IEnumerable<EventListSortRule> SortRules
        {
            get;
            set;
        }

        IList<GroupByFieldWithConverter> GroupByFieldNames
        {
            get;
            set;
        }

        /// <summary>
        /// Default comparison method for sorting an event on another event.
        /// </summary>
        /// <param name="ev1">First event to compare.</param>
        /// <param name="ev2">Second event to compare.</param>
        /// <returns>Less than 0 if left event goes before right event, greater than 0 if left goes after right, and exactly 0 if equal.</returns>
        public int EventComparison(RenrorixEvent ev1, RenrorixEvent ev2)
        {
            // If grouping ties, the sort rules are tried in order and the first difference
            // decides, negated for Descending. Sort values are fetched here without a converter,
            // so two events that fall in the same "MMMM" group are still ordered by their full
            // field value.
            int num = GroupByComparison(ev1, ev2);
            if (num == 0)
            {
                foreach (var sortRule in SortRules)
                {
                    string t1Value = ev1.GetSortValue(sortRule.FieldName, _Resolver);
                    string t2Value = ev2.GetSortValue(sortRule.FieldName, _Resolver);
                    num = TextComparison(t1Value, t2Value);
                    if (num != 0)
                    {
                        if (sortRule.Order == EventListSortOrder.Descending)
                            num = -num;
                        break;
                    }                    
                }
            }

            return num;
        }

        /// <summary>
        /// Performs the grouping comparison.
        /// </summary>
        /// <param name="ev1">First event to compare.</param>
        /// <param name="ev2">Second event to compare.</param>
        /// <returns>Less than 0 if left event goes before right event, greater than 0 if left goes after right, and exactly 0 if equal. Used for grouping.</returns>
        public int GroupByComparison(RenrorixEvent ev1, RenrorixEvent ev2)
        {
            // First, sort rules whose field is also a group-by field compare the
            // converter-formatted values, so with a format of "MMMM" two events in the same month
            // tie. Rule order and direction apply as in EventComparison.
            int num = 0;
            foreach (var sortRule in SortRules)
            {
                if (GroupByFieldNames.Any(a => a.FieldName == sortRule.FieldName))
                {
                    var groupByFieldWithConverter = GroupByFieldNames.FirstOrDefault(a => a.FieldName == sortRule.FieldName);
                    if (groupByFieldWithConverter != null)
                    {
                        var left = ev1.GetSortValue(sortRule.FieldName, _Resolver, groupByFieldWithConverter.Converter);
                        var right = ev2.GetSortValue(sortRule.FieldName, _Resolver, groupByFieldWithConverter.Converter);
                        num = TextComparison(left, right);
                        if (num != 0)
                        {
                            if (sortRule.Order == EventListSortOrder.Descending)
                                num = -num;
                            break;
                        }
                    }
                }
            }

            // On a tie, each group-by field is compared in list order through GetGroupByValue,
            // always ascending whatever the sort rules say.
            if (num == 0)
            {
                var left = string.Empty;
                var right = string.Empty;
                foreach (var field in GroupByFieldNames)
                {
                    left = ev1.GetGroupByValue(field.FieldName, _Resolver, field.Converter);
                    right = ev2.GetGroupByValue(field.FieldName, _Resolver, field.Converter);                    
                    num = TextComparison(left, right);
                    if (num != 0)
                        break;
                }
            }

            // Events that compare equal join one group because both get the lower GroupId; for
            // example, ids 7 and 3 both become 3. This happens as a side effect of each comparison
            // made during a sort.
            if (num == 0)
            {
                if (ev1._Event.GroupId > ev2._Event.GroupId)
                    ev1._Event.GroupId = ev2._Event.GroupId;
                else
                    ev2._Event.GroupId = ev1._Event.GroupId;
            }
            
            return num;
        }

        /// <summary>
        /// Compares text using controls for numeric values, then dates, then strings.
        /// </summary>
        /// <returns>Less than 0 if left event goes before right event, greater than 0 if left goes after right, and exactly 0 if equal.</returns>
        public int TextComparison(string value1, string value2)
        {
            var context = Context;
            if (value1 == null)
                value1 = string.Empty;
            if (value2 == null)
                value2 = string.Empty;
            int num;
            decimal num2, num3;
            // Both texts must parse as decimals to be compared numerically, which puts "9" before
            // "10". If either fails, both go on to the date check.
            if (decimal.TryParse(value1, out num2) && decimal.TryParse(value2, out num3))
            {
                num = decimal.Compare(num2, num3);
            }
            else
            {
                DateTime value = default(DateTime), value4 = default(DateTime);
                // Both texts must parse as dates through DateTextConverter with the session's Now
                // and context; otherwise they are compared as strings.
                if (DateTextConverter.TryParse(value1, true, Now, context, out value) &&
                    DateTextConverter.TryParse(value2, true, Now, context, out value4))
                {
                    num = DateTime.Compare(value, value4);
                }
                else
                {
                    // string.Compare is culture-sensitive and puts "Item 10" before "Item 9", an
                    // order the trailing-number check below reverses.
                    num = string.Compare(value1, value2);
                    if (num != 0)
                    {
                        //trailing number?
                        var m1 = _endsInNumberRegex.Match(value1);
                        if (m1.Success && _endsInNumberRegex.Match(value2).Success)
                        {
                            try
                            {
                                var m2 = _endsInNumberRegex.Match(value2);
                                if (m2.Success)
                                {
                                    // Numbers are compared only when the text before them matches
                                    // exactly. "Item 9" and "Item 10" share "Item " and order 9
                                    // before 10, while differing prefixes keep the string order.
                                    if (m1.Groups[1].Value == m2.Groups[1].Value)
                                    {
                                        double number1 = double.Parse(m1.Groups[2].Value), number2 = double.Parse(m2.Groups[2].Value);
                                        if (number1 < number2)
                                            return -1;
                                        // Equal numbers, as in "Item 5 " and "Item 5", keep the
                                        // string comparison result.
                                        if (number1 == number2)
                                            return num;
                                        return 1;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // If parsing throws, the warning is logged and the string order is
                                // returned.
                                Logging.Logger.Warn(string.Format("Error comparing elements \"{0}\" and \"{1}\".", value1, value2), ex);
                            }
                        }
                        else
                        {
                            // The leading number is tried only when either value has no trailing number;
                            // "9 a" comes before "10 b".
                            m1 = _startsWithNumberRegex.Match(value1);
                            if (m1.Success)
                            {
                                try
                                {
                                    var m2 = _startsWithNumberRegex.Match(value2);
                                    if (m2.Success)
                                    {
                                        // Only the leading numbers are compared, so "9 a" and "9
                                        // b" keep the string order.
                                        double number1 = double.Parse(m1.Groups[1].Value), number2 = double.Parse(m2.Groups[1].Value);
                                        if (number1 < number2)
                                            return -1;
                                        if (number1 == number2)
                                            return num;
                                        return 1;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.Logger.Warn(string.Format("Error comparing elements \"{0}\" and \"{1}\".", value1, value2), ex);
                                }
                            }
                        }
                    }                    
                }
            }
            // Reached for number, date and plain string results, for strings whose numbers could
            // not be used, and after a caught parse error.
            return num;
        }
    }
}
