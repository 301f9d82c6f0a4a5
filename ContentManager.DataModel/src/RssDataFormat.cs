/*
 * Describes syndicated feed content as an XML data format whose item-selection path is passed to
 * the base class at construction; assigning XPath afterwards is discarded. Constants give node
 * names, prefixes, namespaces and paths for RSS, Atom and RDF feeds.
 */
using System;

namespace ContentManager.DataModel
{
	[ExternalProperty(140)]
	public class RssDataFormat : XmlDataFormat 
	{
		public const string RssNodeName = "rss";     
        public const string ChannelNodeName = "channel"; 
        public const string ItemNodeName = "item"; 
        /// <summary>
        /// Resolves to "//channel/item", which selects every item element under any channel
        /// element.
        /// </summary>
        public const string RssXPath = "//" + ChannelNodeName + "/" + ItemNodeName; 
   
        public const string AtomPrefix = "atom"; 
        public const string AtomDefaultNamespace = "http://www.w3.org/2005/Atom"; 
        public const string AtomRootName = "feed"; 
        public const string AtomXPath = AtomPrefix + ":entry"; 

        public const string RdfPrefix = "rdf"; 
        public const string RdfRootName = RdfPrefix + ":RDF"; 
        public const string RdfDefaultNamespace = "http://purl.org/rss/1.0/"; 
        public const string RdfXPath = "//" + RdfPrefix + ":item"; 

		public RssDataFormat():
			base(RssXPath)
		{
		}
		
		public RssDataFormat(string xPath):
			base(xPath)
		{
		}
        
		
		public override String XPath { 
			get { return base.XPath; }
			set { /* ignore changes*/ }
		}
		
		public override string ToString ()
		{
			return "Syndicated Feed";
		}
		
		public override bool Equals(object that)
		{
			// Equality depends only on the type, so formats built with different paths count as
			// equal.
			return that is RssDataFormat;
		}
		
		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}
