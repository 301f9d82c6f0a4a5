/*
 * Configures SerializingHelper for one FreeFormItemPagination in a Pagination element, of the
 * overflow, manual or automatic type.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    public class ItemPaginationFormatSerializingHelper : SerializingHelper<FreeFormItemPagination>
    {
        private static readonly List<string> _AcceptableTypes = new List<string>
        {
            "FreeFormItemPaginationOverflow", 
            "FreeFormItemPaginationManual", 
            "FreeFormItemPaginationAutomatic"
        };

        public ItemPaginationFormatSerializingHelper()
        {
            _AcceptedTypes = _AcceptableTypes;
            _MainElementName = "Pagination";
            // Whitespace after the first item is then not skipped, so reading normally stops
            // there.
            MultipleItems = false;
        }
    }
}
