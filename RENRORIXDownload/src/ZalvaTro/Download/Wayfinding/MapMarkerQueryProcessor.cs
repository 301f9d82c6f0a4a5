using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Download.Wayfinding
{
    /// <summary>
    /// Find marker data for a maps wayfinding session, from that session's content and query arguments.
    /// </summary>
    public class MapMarkerQueryProcessor
    {
        private readonly ContentManager.DataModel.Wayfinding.MapContent _content;
        private readonly ContentManager.DataModel.Wayfinding.FloorData _floorData;
        private readonly ContentManager.DataModel.IPlayerContext _context;

        private const string ArgumentKeyMarkerX = "MarkerX";
        private const string ArgumentKeyMarkerY = "MarkerY";
        private const string ArgumentKeyMarkerName = "MarkerName";
        private const string ArgumentKeyMarkerText = "MarkerText";

        public MapMarkerQueryProcessor(ContentManager.DataModel.Wayfinding.MapContent content, ContentManager.DataModel.IPlayerContext context)
        {
            _content = content;
            _floorData = content.FloorData;
            _context = context;
        }

        /// <returns>True if 'key' is a system-reserved argument key.</returns>
        private static bool IsSystemArgument(string key)
        {
            return key != null && key.StartsWith("_");
        }

        /// <summary>
        /// Try to generate markers for a maps wayfinding session from a marker query in its current query arguments.
        /// </summary>
        /// <returns>True if markers were generated successfully, or false otherwise in which case the caller should initiate a
        /// wayfinding session from the default markers instead.</returns>
        public bool TryGetMarkersFromArguments(ContentManager.DataModel.QueryContainer arguments, out IEnumerable<GeneratedMapMarkerData> result)
        {
            // No arguments means no marker query, so the caller uses the default markers.
            if (arguments == null || arguments.Count == 0)
            {
                result = (null);
                return false;
            }

            // A request to reset the map overrules all other query arguments
            if (MapDataRetriever.IsResetRequest(arguments))
            {
                result = (null);
                return false;
            }

            List<GeneratedMapMarkerData> markers = new List<GeneratedMapMarkerData>();

            // 1a. Any XY marker arguments. Add these markers.
            GetMarkersFromXyArguments(arguments, markers);

            // 1b. Any asset metadata queries, show markers if its unique
            GetMarkersFromAssetQuery(arguments, markers);

            // An empty list is reported as null and false, so the caller falls back to the default
            // markers rather than showing none.
            result = markers.Count > 0 ? markers : null;
            return result != null;
        }

        /// <summary>
        /// Generate zero or more markers from X/Y arguments.
        /// </summary>
        private void GetMarkersFromXyArguments(ContentManager.DataModel.QueryContainer arguments, List<GeneratedMapMarkerData> markers)
        {
            // e.g. MarkerX&MarkerY&MarkerName=name, or MarkerX2&MarkerY2&MarkerName2=name
            foreach (var key in arguments.Pairs.Keys)
            {
                if (key.StartsWith(ArgumentKeyMarkerX, StringComparison.OrdinalIgnoreCase))
                {
                    var appendix = key.Length == ArgumentKeyMarkerX.Length ? string.Empty : key.Substring(ArgumentKeyMarkerX.Length);
                    int appendixInt;
                    // The bare prefix and numeric suffixes both count, so "MarkerX" pairs with
                    // "MarkerY" and "MarkerX2" with "MarkerY2"; a key like "MarkerXtra" is skipped
                    // because its suffix is not an integer.
                    if (string.IsNullOrEmpty(appendix) || int.TryParse(appendix, out appendixInt))
                    {
                        // this key is one of ours. build a marker based on the key and value
                        var marker = MarkerFromXyArguments(arguments,
                            ArgumentKeyMarkerX + appendix, ArgumentKeyMarkerY + appendix, ArgumentKeyMarkerName + appendix);
                        if (marker != null)
                        {
                            markers.Add(marker);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check 'arguments' for a pair of X/Y markers, and return a marker if found.
        /// </summary>
        /// <param name="arguments">The query arguments where we search for markers.</param>
        /// <param name="markerXKey">A key that might contain an X coordinate.</param>
        /// <param name="markerYKey">A key that might contain a Y coordinate.</param>
        /// <returns>A new marker based on the X and Y coordinates in 'arguments', or null if no marker could be made. </returns>
        private GeneratedMapMarkerData MarkerFromXyArguments(ContentManager.DataModel.QueryContainer arguments, string markerXKey, string markerYKey, string markerNameKey)
        {
            GeneratedMapMarkerData marker = null;

            // All three keys must be present; an X/Y pair without a name yields no marker.
            if (arguments != null &&
                arguments.Pairs.ContainsKey(markerXKey) && arguments.Pairs.ContainsKey(markerYKey) && arguments.Pairs.ContainsKey(markerNameKey))
            {
                var xString = arguments.Pairs[markerXKey];
                var yString = arguments.Pairs[markerYKey];

                // Only if both X and Y are actually numbers...
                double x, y;
                // Both coordinates must parse or the pair is dropped; parsing goes through the
                // culture-aware helper rather than double.TryParse.
                if (ContentManager.Util.I18n.TryParseDouble(xString, out x) && ContentManager.Util.I18n.TryParseDouble(yString, out y))
                {
                    // Create temporary marker based on this data
                    var uri = new ContentManager.DataModel.Wayfinding.MapLocation(x, y);
                    marker = new GeneratedMapMarkerData() { Location = uri, StaticValue = Uri.UnescapeDataString(arguments.Pairs[markerNameKey]),
                        Format = _content.FindMarkerTextFormat(),
                    };
                }
            }
            return marker;
        }

        /// <summary>
        /// Generate zero or more markers from arguments like MetadataKey=Metadata
        /// </summary>
        private void GetMarkersFromAssetQuery(ContentManager.DataModel.QueryContainer arguments, List<GeneratedMapMarkerData> markers)
        {
            // A null query means an argument named an attribute the floor data lacks; the whole
            // asset query is then dropped, but XY markers already added remain.
            var query = OptimizeQuery(arguments);
            if (query == null)
            {
                // We have a query for a value we don't have, so skip it. ignore this argument.
                return;
            }

            // Come up with a label for our marker(s)
            string markerValueTextRaw = null, markerValueAttributeName = null;
            // Label precedence: MarkerName (an attribute to read per asset) over MarkerText (fixed
            // text) over the content's default marker field.
            if (arguments.Pairs.ContainsKey(ArgumentKeyMarkerName))
            {
                markerValueAttributeName = Uri.UnescapeDataString(arguments.Pairs[ArgumentKeyMarkerName]);
            }
            else if (arguments.Pairs.ContainsKey(ArgumentKeyMarkerText))
            {
                markerValueTextRaw = Uri.UnescapeDataString(arguments.Pairs[ArgumentKeyMarkerText]);
            }
            else
            {
                markerValueAttributeName = _content.MarkerFieldName;
            }
            var queryMarkers = MarkersFromAssetQuery(query, markerValueTextRaw, markerValueAttributeName);
            if (queryMarkers != null)
            {
                markers.AddRange(queryMarkers);
            }
        }

        /// <summary>
        /// Expand query arguments to match their floor attribute index entry for faster search lookups.
        /// </summary>
        /// <returns>null if the query is not valid; otherwise, a list of zero or more (attribute index, value) pairs.</returns>
        private IEnumerable<Tuple<int, string>> OptimizeQuery(ContentManager.DataModel.QueryContainer arguments)
        {
            var query = new List<Tuple<int, string>>();

            foreach (var key in arguments.Pairs.Keys)
            {
                // Reserved argument names, so ignore them
                if (key.StartsWith(ArgumentKeyMarkerX, StringComparison.OrdinalIgnoreCase) ||
                    key.StartsWith(ArgumentKeyMarkerY, StringComparison.OrdinalIgnoreCase) ||
                    key.StartsWith(ArgumentKeyMarkerName, StringComparison.OrdinalIgnoreCase) ||
                    key.StartsWith(ArgumentKeyMarkerText, StringComparison.OrdinalIgnoreCase) ||
                    IsSystemArgument(key))
                {
                    continue;
                }

                // Lookup an attribute index from this argument pair
                var attributeIndex = _floorData.IndexOfAttribute(key);
                if (attributeIndex < 0)
                {
                    // The query key listed a value that we don't recognize...
                    Logging.Logger.Warn("MapContent: argument '" + key + "' was not found in floor data attributes, so query will be ignored.");
                    // One unknown attribute invalidates the entire query rather than just that
                    // argument.
                    return null;
                }

                // Get this pair's value. May contain dynamic urls.
                var argumentValue = arguments.Pairs[key];

                if (argumentValue == null)
                {
                    // Meaningless argument, if we don't know it or its value is null...
                    continue;
                }

                // The caller should check for URI format weirdness. I shouldn't have to, but I will to be safe.
                argumentValue = Uri.UnescapeDataString(argumentValue);
                try
                {
                    // Dynamic content URLs come back as null and are left out of the query, not
                    // treated as a literal match.
                    argumentValue = ConvertQueryArgumentValue(argumentValue);

                    if (argumentValue != null)
                    {
                        query.Add(new Tuple<int, string>(attributeIndex, argumentValue));
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Couldn't convert query argument value '" + argumentValue + "'", ex);
                }
            }

            // May be empty if every argument was reserved or skipped, in which case no asset
            // markers are made.
            return query;
        }

        private string ConvertQueryArgumentValue(string value)
        {
            if (value.StartsWith(ContentManager.DataModel.DynamicUrl.ContentPrefix))
            {
                // A completely dynamic URI
                return null;
            }
            else
            {
                // Normal text
                return value;
            }
        }

        /// <summary>
        /// Generate zero or more markers given a query and image metadata for assets on the floor
        /// </summary>
        /// <param name="query">The asset attributes we're searching.</param>
        /// <param name="markerValueText">Optional. If not empty, text for all markers.</param>
        /// <param name="markerValueAttributeName">Optional. If not empty, generated marker text will come from this attribute in the query result.</param>
        /// <returns>A new collection of zero or more markers by matching them to 'query'</returns>
        private IEnumerable<GeneratedMapMarkerData> MarkersFromAssetQuery(IEnumerable<Tuple<int, string>> query, string markerValueText, string markerValueAttributeName)
        {
            var markers = new List<GeneratedMapMarkerData>();
            // An empty query would otherwise match every asset, so it yields no markers instead.
            if (query == null || !query.Any())
            {
                return markers;
            }

            // Reused across assets and cleared each time to avoid reallocating; its contents are
            // copied into a fresh Event per marker.
            var event_ = new Dictionary<string, string>(ContentManager.DataModel.Event.Comparer);

            foreach (var asset_ in _floorData.Assets)
            {
                var asset = asset_.ToImpl();
                if (!AssetPassesQuery(asset, query))
                {
                    continue;
                }

                event_.Clear();
                MapDataRetriever.GetAssetData(asset, event_, _floorData);

                var event_dm = new ContentManager.DataModel.Event();
                foreach (var pair in event_)
                {
                    event_dm.SetValue(pair.Key, pair.Value);
                }

                string text;
                if (markerValueAttributeName != null)
                {
                    // A missing attribute value becomes empty text rather than null.
                    text = _floorData.AttributeValue(asset, markerValueAttributeName) ?? string.Empty;
                }
                else
                {
                    text = markerValueText;
                }

                // a marker passes all query subset tests. amazing!
                markers.Add(new GeneratedMapMarkerData()
                {
                    Location = asset_.Location,
                    Format = _content.FindMarkerTextFormat(),
                    Source = event_dm,
                    StaticValue = text,
                });
            }

            return markers;
        }

        /// <summary>
        /// Query pairs are ANDed; within one value, "|" separates alternatives that are ORed,
        /// compared case-insensitively. E.g. "Cafe|Shop" passes an asset whose attribute is "shop".
        /// </summary>
        private bool AssetPassesQuery(ZalvaTro.Wayfinding.Asset asset, IEnumerable<Tuple<int, string>> query)
        {
            var passes = true;
            foreach (var pair in query)
            {
                // Values are unescaped a second time here, so a "%7C" that survived the first
                // unescape can still act as a separator.
                var testValues = (!string.IsNullOrEmpty(pair.Item2) ? Uri.UnescapeDataString(pair.Item2) : string.Empty).Split(splitSeparators);
                // Item1 is a position in the floor attribute list, so asset attributes must be in
                // the same order as those names.
                var assetAttributeValue = asset.Attributes.ElementAt(pair.Item1);

                if (!Array.Exists(testValues, testValue => string.Equals(testValue, assetAttributeValue, StringComparison.OrdinalIgnoreCase)))
                {
                    passes = false;
                    break;
                }
            }
            return passes;
        }

        private static readonly char[] splitSeparators = new char[] { '|' };
    }
}
