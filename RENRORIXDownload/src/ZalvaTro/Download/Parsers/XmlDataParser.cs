/*
 * Turns an XML document into a list of events. An optional XSLT stylesheet first transforms the
 * document; it is taken from a local file or from a copy cached for an hour. An XPath, itself run
 * through the markup parser, then selects nodes. Each node becomes one event, filled from its
 * child elements' text and, when enabled, from the children's and its own attributes. The instance
 * overload passes its format settings, context, resolver and namespace manager into the static
 * overload, along with itself so subclasses can override child population.
 */
namespace ZalvaTro.Download.Parsers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Xsl;
    using Cache;
    using ContentManager.DataModel;
    using Download.Markup;

    public class XmlDataParser : DataParser
    {
        protected XmlDataFormat _format;
        private readonly IPlayerContext _context;
        private readonly ITextResolver _textResolver;
        private XmlNamespaceManager _xmlNsManager;

        public XmlDataParser(XmlDataFormat format, ITextResolver resolver)
        {
            _format = format;

            // A resolver without a container cannot supply a context, so a default resolver over a
            // new container with a null context is built instead.
            if (resolver != null && resolver.Container != null)
            {
                _textResolver = resolver;
                _context      = resolver.Container.Context;
            }
            else
            {
                _context = null;
                _textResolver = new TextResolver(new LiveDataContainer(_context));
            }
        }

        public XmlDataParser(XmlDataFormat format, IPlayerContext context)
        {
            _format = format;
            _context = context;
            _textResolver = new TextResolver(new LiveDataContainer(context));
        }

        public static XsltSettings CreateXsltSettings()
        {
            XsltSettings _settings = XsltSettings.Default;
            // Enabling the XSLT document() function lets stylesheets load further documents, which
            // are resolved by the XmlUrlResolver from CreateStylesheetResolver.
            _settings.EnableDocumentFunction = true;

            return _settings;
        }

        public static XmlResolver CreateStylesheetResolver()
        {
            return new XmlUrlResolver();
        }

        protected string Markup(string markup)
        {
            return _textResolver.MarkupParser.Value(markup, _textResolver);
        }

        protected virtual void PopulateEventFromChildNodes(XmlNode node, Event ev)
        {
            PopulateEventFromChildNodes(node, ev, _format.UseAttributes);
        }

        private static void PopulateEventFromChildNodes(XmlNode node, Event ev, bool useAttributes)
        {
            foreach (XmlNode _item in node.ChildNodes)
            {
                // Each child's concatenated text is stored under its element name, so repeated
                // child names call SetValue with the same key.
                ev.SetValue(_item.Name, _item.InnerText);

                if (useAttributes)
                {
                    PopulateEventFromAttributes(_item.Name + '@', _item, ev);
                }
            }
        }

        protected static void PopulateEventFromAttributes(string prefix, XmlNode node, Event ev)
        {
            // Attributes is null for non-element nodes such as text nodes, which can appear among
            // child nodes.
            if (node.Attributes != null)
            {
                foreach (XmlAttribute _item in node.Attributes)
                {
                    // LocalName drops any namespace prefix, so xml:lang and lang map to the same
                    // key.
                    ev.SetValue(prefix + _item.LocalName, _item.Value);
                }
            }
        }

        private static XmlDocument TransformedDocument(XmlDocument doc, DynamicUrl stylesheet, IPlayerContext context)
        {
            XslCompiledTransform _transform = new XslCompiledTransform();
            string _stylesheet = String.Empty;

            // For a local stylesheet, FindFile's result is used, falling back to the raw path when
            // it returns nothing.
            if (stylesheet.IsFile(context))
            {
                _stylesheet = stylesheet.FindFile(context);

                if (String.IsNullOrEmpty(_stylesheet))
                {
                    _stylesheet = stylesheet.Path;
                }
            }
            else
            {
                // Remote stylesheets go through a cached request with a one-hour span and are
                // loaded from the resulting local file.
                TimeSpan _ts = TimeSpan.FromHours(1);
                CachedDocumentRequest _request = new CachedDocumentRequest(stylesheet, _ts, context);
                _stylesheet = _request.RetrieveOnceSync<FileStrategy>().LocalPath;
            }

            _transform.Load(_stylesheet, CreateXsltSettings(), CreateStylesheetResolver());

            StringBuilder _result = new StringBuilder();

            // The writer is disposed before the builder is read so all output is flushed into it;
            // the text is then reparsed into a new document.
            using (XmlWriter _writer = XmlWriter.Create(_result))
            {
                _transform.Transform(new XmlNodeReader(doc), _writer);
            }

            XmlDocument _out = new XmlDocument();
            _out.LoadXml(_result.ToString());

            return _out;
        }

        public virtual List<Event> ParsedData(XmlDocument doc)
        {
            return ParsedData(doc, _format.Stylesheet, _format.XPath, _format.UseChildNodes, _format.UseAttributes,
                              _context, _textResolver, NamespaceManager, this);
        }

        public static List<Event> ParsedData(XmlDocument doc, DynamicUrl stylesheet, string xpath, 
                                             bool useChildNodes, bool useAttributes, IPlayerContext context,
                                             ITextResolver resolver, XmlNamespaceManager namespaceManager = null, XmlDataParser parser = null)
        {
            if (!DynamicUrl.IsNullOrEmpty(stylesheet))
            {
                doc = TransformedDocument(doc, stylesheet, context);
            }

            List<Event> _events = new List<Event>();
            // The XPath is evaluated relative to the document element after any markup in it is
            // resolved.
            XmlNodeList _nodes = doc.DocumentElement.SelectNodes(resolver.MarkupParser.Value(xpath, resolver), namespaceManager);

            foreach (XmlNode node in _nodes)
            {
                Event ev = new Event();

                if (useChildNodes)
                {
                    // Without a parser instance the static child population runs. With one, the
                    // virtual method runs so a subclass such as the RSS parser applies its own
                    // handling.
                    if (parser == null)
                    {
                        PopulateEventFromChildNodes(node, ev, useAttributes);
                    }
                    else
                    {
                        parser.PopulateEventFromChildNodes(node, ev);
                    }
                }

                if (useAttributes)
                {
                    // The node's own attributes get no prefix while child attributes get "name@".
                    // For example, an item's id attribute becomes "id" and its link child's href
                    // becomes "link@href".
                    PopulateEventFromAttributes(String.Empty, node, ev);
                }

                _events.Add(ev);
            }

            return _events;
        }

        public override List<Event> ParsedDataFromStream(Stream urlStream)
        {
            // With XmlResolver set to null, external entities and DTD references are not fetched
            // while the stream loads.
            XmlDocument _doc = new XmlDocument() { XmlResolver = null };
            _doc.Load(urlStream);

            return ParsedData(_doc);
        }

        protected XmlNamespaceManager NamespaceManager
        {
            get { return _xmlNsManager; }
            set { _xmlNsManager = value; }
        }
    }
}
