/*
 * Turns date text into a DateTime and reformats it with a configurable Format string. TryParse
 * tries the context's culture first, then the W3C date form, and then, if allowed, casual English
 * words and month or weekday names resolved against the context clock. The last parse is cached in
 * static fields shared by every instance and caller. Converted and TryConvert parse the text and
 * then format the result through DateTimeToString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ContentManager.Util;
using static global::Logging;

namespace ContentManager.DataModel
{
    [ExternalProperty(100)]
    public class DateTextConverter : TextConverter
    {
        /// <summary>
        /// Filled once by the static constructor; SuggestedFormats hands out this same list, so
        /// changes callers make to it are seen everywhere.
        /// </summary>
        protected static readonly List<string> _suggestedFormats = new List<string>();
        public static readonly string[] AdditionalPatterns = new[] { "dd", "ddd", "dddd", "MMM", "MMMM", "yy", "yyyy", "t" };

        /// <summary>
        /// These five fields form the one-entry parse cache that TryParse reads and writes.
        /// </summary>
        private static string lastDateParsed = null;
        private static DateTime lastDateResult = DateTime.MinValue;
        private static bool lastDateParsedValid = false;
        private static bool lastDateParsedFixed = false;
        private static IPlayerContext lastDateContext = null;

        /// <summary>
        /// Builds the suggestion list from the current culture's patterns followed by
        /// AdditionalPatterns, skipping repeats and turning a quoted GMT literal into the zzz
        /// offset specifier.
        /// </summary>
        static DateTextConverter()
        {
            var unfilteredSuggestedFormats = new List<string>(DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns());
            unfilteredSuggestedFormats.AddRange(AdditionalPatterns);

            foreach (var unfilteredSuggestedFormat in unfilteredSuggestedFormats)
            {
                if (!_suggestedFormats.Contains(unfilteredSuggestedFormat))
                {
                    var suggestedFormat = unfilteredSuggestedFormat.Replace("'GMT'", "zzz");
                    _suggestedFormats.Add(suggestedFormat);
                }
            }
        }

        /// <summary>
        /// Passed straight to DateTime.ToString; when it is null, DateTime uses its general G
        /// pattern.
        /// </summary>
        [ExternalProperty("property_dateFormat")]
        public virtual string Format
        {
            get;
            set;
        }

        public static List<string> SuggestedFormats
        {
            get
            {
                return _suggestedFormats;
            }
        }

        /// <summary>
        /// Throws FormatException where TryParse would return false; casual text is accepted only
        /// when allowCasual is set.
        /// </summary>
        public static DateTime Parse(string text, bool allowCasual, IPlayerContext context)
        {
            DateTime result;
            if (!TryParse(text, allowCasual, context, out result))
            {
                throw new FormatException("Unrecognized DateTime format");
            }

            return result;
        }

        /// <summary>
        /// Genitive month names are tried before nominative ones. The result is zero-based, so
        /// March gives 2.
        /// </summary>
        private static int MonthIndex(string text)
        {
            var index = Array.FindIndex(DateTimeFormatInfo.CurrentInfo.MonthGenitiveNames, test => (String.Compare(text, test, StringComparison.CurrentCultureIgnoreCase) == 0));
            if (index < 0)
            {
                index = Array.FindIndex(DateTimeFormatInfo.CurrentInfo.MonthNames, test => (String.Compare(text, test, StringComparison.CurrentCultureIgnoreCase) == 0));
            }
            // The culture month arrays have thirteen slots, and a match on the thirteenth is
            // rejected so that callers only see 0 to 11.
            if (index >= 12)
            {
                index = -1;
            }

            return index;
        }

        /// <summary>
        /// DayNames starts at Sunday, so the index lines up with DayOfWeek values.
        /// </summary>
        private static int DayIndex(string text)
        {
            return Array.FindIndex(DateTimeFormatInfo.CurrentInfo.DayNames, test => (String.Compare(text, test, StringComparison.CurrentCultureIgnoreCase) == 0));
        }

        private static bool TryParseCasual(String text, IPlayerContext context, DateTime? nowParameter, out DateTime result)
        {
            // Casual forms need the context clock, so without a context they always fail.
            if (context == null)
            {
                result = DateTime.MinValue;
                return false;
            }

            text = text.Trim();

            // An explicit now replaces the context clock, which lets callers fix the reference
            // time.
            var now = nowParameter.HasValue ? nowParameter.Value : context.TimeSource.Now;

            bool returnValue;
            var monthIndex = MonthIndex(text);
            if (0 <= monthIndex && monthIndex < 12)
            {
                // A month name gives the first day of that month in the current year, even when
                // that month is already past; for example, March read in month 6 gives day 1 of
                // month 3.
                result = new DateTime(now.Year, monthIndex + 1, 1);
                returnValue = true;
            }
            else
            {
                var dayIndex = DayIndex(text);
                if (dayIndex >= 0)
                {
                    var nowIndex = (int)now.DayOfWeek;
                    // Moves forward to the next such weekday, and the same weekday gives today.
                    // For example, Monday (1) read on a Wednesday (3) gives -2, then 5 days ahead.
                    var offsetDays = dayIndex - nowIndex;
                    if (offsetDays < 0)
                    {
                        offsetDays += 7;
                    }

                    result = now.AddDays(offsetDays).Date;
                    returnValue = true;
                }
                else
                {
                    returnValue = TryParseReallyCasual(text, context, now, out result);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// The keywords are English and matched without case against the current culture. Every
        /// word except now drops the time of day. Month and year words give the first day of the
        /// month or of the year.
        /// </summary>
        protected static bool TryParseReallyCasual(string text, IPlayerContext context, DateTime now, out DateTime result)
        {
            text = text.Trim();

            bool returnValue;
            if (String.Compare("now", text, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                result = now;
                returnValue = true;
            }
            else if (String.Compare("yesterday", text, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                result = now.AddDays(-1).Date;
                returnValue = true;
            }
            else if (String.Compare("today", text, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                result = now.Date;
                returnValue = true;
            }
            else if ((String.Compare("tomorrow", text, StringComparison.CurrentCultureIgnoreCase) == 0) ||
                (String.Compare("tommorrow", text, StringComparison.CurrentCultureIgnoreCase) == 0) ||
                (String.Compare("tommorow", text, StringComparison.CurrentCultureIgnoreCase) == 0) ||
                (String.Compare("tomorow", text, StringComparison.CurrentCultureIgnoreCase) == 0))
            {
                result = now.AddDays(1).Date;
                returnValue = true;
            }
            else if ((String.Compare("previous month", text, StringComparison.CurrentCultureIgnoreCase) == 0) ||
                (String.Compare("last month", text, StringComparison.CurrentCultureIgnoreCase) == 0))
            {
                var previousMonth = new DateTime(now.Year, now.Month, 1);
                // Starting from day 1 before AddMonths keeps the day valid; in January this gives
                // 1 December of the previous year.
                result = previousMonth.AddMonths(-1).Date;
                returnValue = true;
            }
            else if ((String.Compare("this month", text, StringComparison.CurrentCultureIgnoreCase) == 0) ||
                (String.Compare("current month", text, StringComparison.CurrentCultureIgnoreCase) == 0))
            {
                result = new DateTime(now.Year, now.Month, 1);
                returnValue = true;
            }
            else if (String.Compare("next month", text, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                var nextMonth = new DateTime(now.Year, now.Month, 1);
                result = nextMonth.AddMonths(1).Date;
                returnValue = true;
            }
            else if ((String.Compare("previous year", text, StringComparison.CurrentCultureIgnoreCase) == 0) ||
                (String.Compare("last year", text, StringComparison.CurrentCultureIgnoreCase) == 0))
            {
                result = new DateTime(now.Year - 1, 1, 1);
                returnValue = true;
            }
            else if ((String.Compare("this year", text, StringComparison.CurrentCultureIgnoreCase) == 0) ||
                (String.Compare("current year", text, StringComparison.CurrentCultureIgnoreCase) == 0))
            {
                result = new DateTime(now.Year, 1, 1);
                returnValue = true;
            }
            else if (String.Compare("next year", text, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                result = new DateTime(now.Year + 1, 1, 1);
                returnValue = true;
            }
            else
            {
                result = DateTime.MinValue;
                returnValue = false;
            }

            return returnValue;
        }

        public static bool TryParse(string text, bool allowCasual, IPlayerContext context, out DateTime result)
        {
            return TryParse(text, allowCasual, null, context, out result);
        }
        /// <summary>
        /// The order is culture parse, then W3C format, then casual phrases when allowed. The last
        /// input and its result are cached in static fields, and a cache hit is only used for the
        /// same context when the result did not depend on the clock or on allowCasual.
        /// </summary>
        public static bool TryParse(string text, bool allowCasual, DateTime? now, IPlayerContext context, out DateTime result)
        {
            bool returnValue;
            bool fixedResult = false;
            if (string.IsNullOrEmpty(text))
            {
                returnValue = false;
                result = DateTime.MinValue;
            }
            else
            {
                // A repeat of the last text with the same context returns the cached outcome when
                // that outcome did not depend on the clock or on allowCasual.
                if (lastDateParsedFixed && ReferenceEquals(context, lastDateContext) && string.Equals(text, lastDateParsed))
                {
                    result = lastDateResult;
                    return lastDateParsedValid;
                }

                // With no context or no provider the current culture is used; a provider that
                // returns no DateTimeFormatInfo for that type makes the cast fail.
                var provider = context == null ? null : context.FormatProvider;
                DateTimeFormatInfo formattingInfo = provider == null ? DateTimeFormatInfo.CurrentInfo : (DateTimeFormatInfo)provider.GetFormat(typeof(DateTimeFormatInfo));
                // NoCurrentDateDefault leaves the date at year 1, month 1, day 1 when the text has
                // no date part, and the branches below test for that.
                returnValue = DateTime.TryParse(text, formattingInfo, DateTimeStyles.NoCurrentDateDefault, out result);
                if (returnValue)
                {
                    // Text containing these CJK year or month characters is rejected here even
                    // though it parsed, and it then gets no W3C or casual attempt.
                    returnValue = !(text.Contains("年") || text.Contains("月") || text.Contains("년") || text.Contains("월"));
                    // Only results with a real year are cacheable; any year-1 result is later
                    // moved onto a current or clock date.
                    fixedResult = returnValue && (result.Year != 1);
                    if (returnValue && (result.Year == 1))
                    {
                        if ((result.Month != 1) || (result.Day != 1))
                        {
                            // A year-1 result with a month or day other than 1 is moved to the
                            // current UTC year; for example, month 3, day 15 becomes the 15th of
                            // March this year.
                            result = result.AddYears(DateTime.UtcNow.Year - result.Year);
                        }
                        else
                        {
                            DateTime trial;
                            // A second parse with default styles tells a text that names 1 January
                            // apart from a time-only text: if its month and day still match, the
                            // text carried that date.
                            if (DateTime.TryParse(text, formattingInfo, DateTimeStyles.None, out trial) &&
                                (trial.Month == result.Month) && (trial.Day == result.Day))
                            {
                                result = result.AddYears(DateTime.UtcNow.Year - result.Year);
                            }
                            else if (context != null)
                            {
                                // A time-only text takes its date from the context clock and keeps
                                // the parsed time of day.
                                result = context.TimeSource.Now.Date + result.TimeOfDay;
                            }
                            else
                            {
                                // Without a context, the default-style parse result is used, with
                                // the date DateTime.TryParse supplies.
                                result = trial;
                            }
                        }
                    }
                }
                else
                {
                    W3CDateTime w3cDateTime;
                    returnValue = W3CDateTime.TryParse(text, out w3cDateTime);
                    if (returnValue)
                    {
                        // A W3C value is converted to local time, and it is cacheable because it
                        // does not depend on the clock.
                        result = w3cDateTime.Local;
                        fixedResult = true;
                    }
                    else
                    {
                        // Casual results depend on the clock, so fixedResult stays false and the
                        // cache never returns them.
                        returnValue = allowCasual && TryParseCasual(text, context, now, out result);
                    }
                }
            }

            // The cache is written on every path apart from a cache hit, including failures, but
            // only outcomes that do not depend on the clock or on allowCasual are reused.
            lastDateParsed = text != null ? String.Copy(text) : null;
            lastDateParsedValid = returnValue;
            lastDateResult = result;
            lastDateParsedFixed = fixedResult;
            lastDateContext = context;

            return returnValue;
        }

        /// <summary>
        /// Empty input gives an empty string. Casual forms are always allowed here. Text that does
        /// not parse comes back unchanged and is only logged at debug level.
        /// </summary>
        public override string Converted(string text, IPlayerContext context)
        {
            if (String.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            DateTime date;
            var returnValue = text;
            if (TryParse(text, true, context, out date))
            {
                returnValue = DateTimeToString(date, context.FormatProvider);
            }
            else
            {
                Logger.Debug("Unable to format date as the text \"" + text + "\" was not recognized as a valid date.");
            }

            return returnValue;
        }

        /// <summary>
        /// A formatting failure, such as a Format string DateTime rejects, is logged and reported
        /// as false with null output instead of being thrown.
        /// </summary>
        public virtual bool TryConvert(string text, bool allowCasual, IPlayerContext context, out string convertedText)
        {
            bool returnValue;
            DateTime date;
            if (TryParse(text, allowCasual, context, out date))
            {
                try
                {
                    convertedText = DateTimeToString(date, context.FormatProvider);
                    returnValue = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected exception.", ex);
                    convertedText = null;
                    returnValue = false;
                }
            }
            else
            {
                convertedText = null;
                returnValue = false;
            }

            return returnValue;
        }

        private string DateTimeToString(DateTime dt, IFormatProvider provider)
        {
            return provider == null ? dt.ToString(Format) : dt.ToString(Format, provider);
        }

        /// <summary>
        /// Only Format is compared, and EqualsHelpers.ObjectEquals handles a null Format on either
        /// side.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as DateTextConverter;
            if (other == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            return EqualsHelpers.ObjectEquals(Format, other.Format);
        }

        /// <summary>
        /// Uses the same field as Equals, so equal converters hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 4242 ^ EqualsHelpers.ObjectGetHashCode(Format);
        }

        /// <summary>
        /// Copies Format from the source after the base copy; source must be a DateTextConverter or
        /// the cast throws.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                var target = (DateTextConverter)source;
                Format = target.Format;
            }
        }
    }
}
