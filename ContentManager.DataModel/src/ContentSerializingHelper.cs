/*
 * Sets SerializingHelper up for Content items read from and written to elements named Content,
 * with the listed content kinds as the type names accepted on reading.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    public class ContentSerializingHelper : SerializingHelper<Content>
    {
        /// <summary>
        /// Matching ignores case and stops at the first hit; an element typed with any other name
        /// is skipped, while one with no type attribute is still deserialized.
        /// </summary>
        private static readonly List<string> _AcceptableTypes = new List<string> 
        {
            "ImageContent",
            "ContentCategory",
            "FormatTemplate",
            "ImageContent",
            "ClockContent",
            "TextContent",
            "VideoContent",
            "SlotTopperContent",
            "EventListContent",
            "DetailEventListContent",
            "SyndicatedContent",
            "ControlPanelContent",
            "ContentFeedContent",
            "HtmlContent",
            "MapContent",
            "DocumentContent",
            "PdfContent",
            "ExcelContent",
            "SystemContent",
            "SignApp",
            "JoinedDataSet",
            "FlashContent"
        };

        public ContentSerializingHelper()
        {
            _AcceptedTypes = _AcceptableTypes;
            _MainElementName = "Content";
        }
    }
}
