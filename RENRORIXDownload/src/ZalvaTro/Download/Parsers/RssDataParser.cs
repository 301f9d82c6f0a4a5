/*
 * Parses RSS-style XML feeds into events. When no RSS 2.0 channel item exists, it replaces the
 * instance's format and namespace manager with Atom entries or RSS 1.0 rdf items before delegating
 * to the base XML parser. The replacement stays on the instance for later calls. Child elements
 * become event values, and description text is kept both raw and HTML-stripped.
 */
namespace ZalvaTro.Download.Parsers
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using ContentManager.DataModel;
    using Common;
    using static Logging;

    public class RssDataParser : XmlDataParser
    {
        public RssDataParser(XmlDataFormat format, ITextResolver resolver)
                    : base(format, resolver)
        {
        }

        public RssDataParser(RssDataFormat format, IPlayerContext context)
                    : base(format, context)
        {
        }

        public override List<Event> ParsedData(XmlDocument doc)
        {
            // Atom is tried first, then RSS 1.0. If neither matches, the original format and
            // namespace manager are used unchanged.
            if (doc.DocumentElement.SelectSingleNode(@"//channel/item") == null)
            {
                var _m = new XmlNamespaceManager(new NameTable());
                _m.AddNamespace("atom", "http://www.w3.org/2005/Atom");

                if (doc.DocumentElement.SelectSingleNode(@"atom:entry", _m) != null)
                {
                    _format = new RssDataFormat("atom:entry");
                    this.NamespaceManager = _m;
                }
                else
                {
                    // The RSS 1.0 probe uses its own manager holding only the rdf prefix.
                    _m = new XmlNamespaceManager(new NameTable());
                    _m.AddNamespace("rdf", "http://purl.org/rss/1.0/");

                    if (doc.DocumentElement.SelectSingleNode(@"//rdf:item", _m) != null)
                    {
                        _format = new RssDataFormat("//rdf:item");
                        this.NamespaceManager = _m;
                    }
                }
            }

            return base.ParsedData(doc);
        }

        protected override void PopulateEventFromChildNodes(XmlNode node, Event ev)
        {
            HtmlStripper _stripper = new HtmlStripper();

            foreach (XmlNode _item in node.ChildNodes)
            {
                string _value = _item.InnerText;

                if (_item.Name == "description")
                {
                    // The raw description is stored under its own key before stripping. If
                    // stripping throws, the error is logged and the unstripped text is stored
                    // under "description" as well.
                    ev.SetValue("description-html", _value);

                    try
                    {
                        _value = _stripper.Process(_value);
                    }
                    catch (Exception _ex)
                    {
                        Logger.Error("Unexpected exception while stripping HTML.", _ex);
                    }
                }

                if (_format.UseAttributes)
                {
                    // Attribute keys are the element name plus '@', so a guid element's
                    // isPermaLink attribute becomes "guid@isPermaLink".
                    PopulateEventFromAttributes(_item.Name + '@', _item, ev);
                }

                ev.SetValue(_item.Name, _value);
            }
        }

        public static bool IsFeedEmpty(XmlDocument xml)
        {
            // A feed counts as empty when parsing with a default format and a fresh basic context
            // yields no events. The Atom and RSS 1.0 probing applies here too.
            return new RssDataParser(new RssDataFormat(), new BasicContext()).ParsedData(xml).Count == 0;
        }
    }
}
