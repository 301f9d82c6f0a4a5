/*
 * Configures SerializingHelper for DataFormat items, accepting on reading only the six listed
 * format type names, so an item typed as any other format is skipped.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Reads and writes "ResourcesDataFormat" elements for the data format types.
    /// </summary>
    public class DataFormatSerializingHelper : SerializingHelper<DataFormat>
    {
        private static readonly List<string> _AcceptableTypes = new List<string> { "XmlDataFormat", "RssDataFormat"
                                                                                        , "JsonDataFormat", "CsvDataFormat"
                                                                                        , "MapDataFormat", "ExcelDataFormat"};

        public DataFormatSerializingHelper()
        {
            _AcceptedTypes = _AcceptableTypes;
            // Every item element has to carry this name to be read.
            _MainElementName = "ResourcesDataFormat";
        }
    }
}
