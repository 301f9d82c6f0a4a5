using ContentManager.DataModel.Apps;
using ContentManager.Util;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Represents document that can be stored in SharePoint
    /// </summary>
    public class DocumentContent : Content, IUpdatable
    {
        /// <summary>
        /// Program-id names matched against attachment types; keep this list and the Word list in
        /// step when adding formats.
        /// </summary>
        public static readonly string[] AttachmentTypeNames = { "Word.Document.8", "Word.Document.12", "opendocument.WriterDocument.1" };
        public static readonly string[] WordAttachmentTypeNames = { 
        "Word.Document.8", 
        "Word.RTF.8",
        // Word 2007 Document
        "Word.Document.12", "Word.DocumentMacroEnabled.12"
                                     };

        /// <summary>
        /// hlinkOleVerb flag value
        /// </summary>
        public static readonly uint WordBrowserFlagValue = 2147483684;

        public DocumentContent()
            : base(DeploymentBehavior.CopySource)
        {
        }

        public override bool IsUrlBased()
        {
            // Always true, so document content is always treated as URL-based, whatever its
            // source.
            return true;
        }

        /// <summary>
        /// Indicates how frequently the content should be refreshed from subscriber (if subscription is set)
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_updateInterval")]
        public override TimeSpan UpdateInterval 
        {
            get
            {
                return base.UpdateInterval;
            }

            set
            {
                base.UpdateInterval = value;
            }
        }
    }
}
