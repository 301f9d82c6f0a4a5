using System;
using System.IO;
using System.Text;
using CommonShared;
using ContentManager.DataModel;

namespace ContentManager.WebServiceProxy
{
    /// <summary>
    /// Reads a content of the deployment named by a "content://name" address: the content object
    /// itself, or its XML for callers that take the content as text.
    /// </summary>
    public class ContentDataRetriever
    {
        private const string ContentScheme = "content://";
        private readonly DynamicUrl _Url;
        private readonly IPlayerContext _Context;

        public ContentDataRetriever(DynamicUrl url, IPlayerContext context)
        {
            _Url = url;
            _Context = context;
        }

        /// <summary>
        /// True once Execute has returned content XML (root element "Content").
        /// </summary>
        public bool ContentXML { get; private set; }

        /// <summary>
        /// The named content, or null when there is none or it is a category (a list of contents).
        /// </summary>
        public Content GetContentItem()
        {
            Content content = FindContent();
            return content is ContentCategory ? null : content;
        }

        /// <summary>
        /// The named content (or category) as XML, or null when the deployment has no such content.
        /// </summary>
        public Stream Execute()
        {
            ContentXML = false;
            Content content = FindContent();
            if (content == null)
                return null;

            var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            {
                SerializerBuilder.GetSerializer(typeof(Content), "Content").Serialize(writer, content);
            }
            stream.Position = 0;
            ContentXML = true;
            return stream;
        }

        private Content FindContent()
        {
            IDataLookupHelper data = _Context?.DataHelper;
            string path = _Url?.Path;
            if (data == null || string.IsNullOrEmpty(path))
                return null;

            string name = path.StartsWith(ContentScheme, StringComparison.OrdinalIgnoreCase)
                ? path.Substring(ContentScheme.Length)
                : path;
            if (Guid.TryParse(name, out Guid id))
                return data.FindContent(id) ?? data.FindContentByName(name);
            return data.FindContentByName(name);
        }
    }
}
