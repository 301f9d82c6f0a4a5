/*
 * Wraps one Event and caches its resolved sort and group-by texts. Each text is computed on first
 * request through a shared text resolver and can be reformatted as a date.
 */
using ContentManager.DataModel;
using ZalvaTro.Download;
using System;
using System.Collections.Generic;

namespace AlvoNo
{
    public class RenrorixEvent
    {
        public Event _Event;
        private Dictionary<string, string> _SortValues;
        private Dictionary<string, string> _GroupByValues;
        
        public RenrorixEvent(Event ev)
        {
            _Event = ev;
        }

        public string GetSortValue(string name, ITextResolver resolver, DateTextConverter converter = null)
        {
            // The converter format is appended to the key after a NUL, so field "Start" sorted
            // plain and sorted with format "MMMM" are cached separately.
            string key = converter != null ? name + "\0" + converter.Format : name;
            if (_SortValues != null && _SortValues.ContainsKey(key))
                return _SortValues[key];
            if (_SortValues == null)
                _SortValues = new Dictionary<string, string>();
            // The resolver is shared by all events, so its container must point at this event
            // before each lookup.
            resolver.Container.Event = _Event;
            string result = _Event.ValueI18n(name, resolver.Container.Context);
            if (converter != null)
                result = ConvertToDateTime(converter, result);
            _SortValues[key] = result;
            return result;
        }

        public string GetGroupByValue(string name, ITextResolver resolver, DateTextConverter converter = null)
        {            
            if (_GroupByValues != null && _GroupByValues.ContainsKey(name))
                return _GroupByValues[name];
            if (_GroupByValues == null)
                _GroupByValues = new Dictionary<string, string>();
            // Group-by text comes from MarkupValue, whereas sorting uses the localized field
            // value.
            resolver.Container.Event = _Event;
            string result = resolver.MarkupValue(name);
            if (converter != null)
                result = ConvertToDateTime(converter, result);
            _GroupByValues[result] = result;
            return result;
        }

        /// <summary>
        /// Parses the text as a date and reformats it with the converter's format. On failure it
        /// logs and returns the text unchanged, and it also returns empty text unchanged.
        /// </summary>
        private static string ConvertToDateTime(DateTextConverter dtc, string result)
        {
            if (dtc != null && !string.IsNullOrEmpty(result))
            {
                try
                {
                    result = Convert.ToDateTime(result).ToString(dtc.Format);
                }
                catch
                {
                    Logging.Logger.DebugFormat("unable to convert: {0}, to format: {1}", result, dtc.Format);
                }
            }
            return result;
        }
    }
}
