/*
 * Reads and writes a list of items of one base type as repeated XML elements of a single name,
 * through IXmlSerializable. Subclasses fill in the element name and the accepted type names in
 * their constructors. ReadXml may first step into a wrapper element, then walks sibling item
 * elements: accepted ones go through ReadXmlObject into InnerContent, others are skipped, and
 * SkipOne and XmlDepthRecovery bring the reader back to its starting depth after errors. WriteXml
 * writes each non-null item of InnerContent. Read errors are logged and skipped; write errors are
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class SerializingHelper<TBaseClass> : System.Xml.Serialization.IXmlSerializable where TBaseClass : class
    {
        #region Member Fields
        /// <summary>
        /// Type names allowed on reading, compared ignoring case, so "imagecontent" matches
        /// "ImageContent".
        /// </summary>
        protected List<string> _AcceptedTypes;
        /// <summary>
        /// When false, the whitespace, comment or CDATA after an item is not skipped, so the item
        /// loop ends there; only an item directly adjacent would still be read.
        /// </summary>
        protected bool MultipleItems = true;
        /// <summary>
        /// Name each item element must have, also passed to the serializer lookup for reading and
        /// writing.
        /// </summary>
        protected string _MainElementName;
        #endregion

        /// <summary>
        /// ReadXml appends without clearing, so reading twice into one helper keeps the earlier
        /// items too.
        /// </summary>
        public List<TBaseClass> InnerContent = new List<TBaseClass>();

        #region Interface Methods

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        // deserialize
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Kept so XmlDepthRecovery can make sure the element ReadXml started on is fully
            // consumed.
            int startDepth = reader.Depth;

            // Empty element, use reader.Read() so we don't get into a loop
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // If the nested elements don't match, we need to call ReadStartElement and ReadEndElement for the structure to match
            bool nestedMismatch = false;

            try {
                // An item of an abstract base class always carries its type, so an untyped element
                // of the item name is the wrapper the items were written into.
                bool untypedWrapper = typeof(TBaseClass).IsAbstract && reader.GetAttribute("type", XmlSchema.InstanceNamespace) == null;

                // Example: with main name Content and <Contents><Content
                // xsi:type="ImageContent">…</Content></Contents>, the reader starts on Contents,
                // so this branch enters it and moves to the first Content child; the loop reads
                // that child and the end tag of Contents is consumed after the loop.
                if (!((reader.Name.Equals(_MainElementName) && !untypedWrapper) || reader.IsEmptyElement))
                {
                    nestedMismatch = true;
                    reader.ReadStartElement();

                    bool readElement = true;
                    // ReadToNextSibling returns false when no such child exists and leaves the
                    // reader on the wrapper's end tag, so the item loop runs zero times.
                    while (readElement && (reader.NodeType == XmlNodeType.Whitespace 
                                        || reader.NodeType == XmlNodeType.Comment 
                                        || reader.NodeType == XmlNodeType.CDATA)
                                        )
                    {
                        if (reader.ReadState != ReadState.Error)
                            readElement = reader.ReadToNextSibling(_MainElementName);
                        else
                            break;
                    }
                }

                while (reader.NodeType != XmlNodeType.EndElement
                    && reader.Name.Equals(_MainElementName)
                    && reader.ReadState != ReadState.Error
                    && reader.ReadState != ReadState.Closed)
                {
                    if (!reader.IsEmptyElement)
                    {
                        bool tagMatches = false;
                        bool hasNoDiscriminator = true;
                        //This checks if it is an element we should be reading into
                        // the object. If not we need to skip over it.    
                        for (int i = 0; i < reader.AttributeCount && hasNoDiscriminator; i++ )
                        {
                            reader.MoveToAttribute(i);
                            if (reader.Name.Contains("type"))
                            {
                                hasNoDiscriminator = false;
                                foreach (var type in _AcceptedTypes)
                                {
                                    if (string.Equals(type, reader.Value, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        tagMatches = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Returns without consuming the wrapper end tag or recovering depth, since
                        // the reader can no longer move.
                        if ( reader.ReadState == ReadState.Error 
                            || reader.ReadState == ReadState.Closed
                            || reader.ReadState == ReadState.EndOfFile )
                            return;

                        if (tagMatches || hasNoDiscriminator)
                            ReadXmlObject(reader);
                        else
                            reader.Skip();
                    }
                    else
                    {
                        // An empty item element such as <Content/> yields no item.
                        NextElement(reader);
                    }

                    bool readNext = MultipleItems;
                    while (readNext && (reader.NodeType == XmlNodeType.Whitespace
                                        || reader.NodeType == XmlNodeType.Comment
                                        || reader.NodeType == XmlNodeType.CDATA)
                                        && reader.ReadState != ReadState.Error)
                    {
                        readNext = reader.ReadToNextSibling(_MainElementName);
                    }
                }

                if (nestedMismatch && reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }
            catch (System.Threading.ThreadAbortException)
            { throw; }
            catch (Exception ex)
            {
                // Any other error is logged with its inner exception and the current node is
                // skipped, so ReadXml returns normally unless the reader is broken, which is
                // checked below.
                Logging.Logger.Error("Exception deserializing xml element. ", ex);
                if (ex.InnerException != null)
                {
                    Logging.Logger.Error("Inner exception deserializing xml element. ", ex.InnerException);
                }
                SkipOne(reader);
            }

            if (reader.ReadState == ReadState.Error || reader.ReadState == ReadState.Closed)
                throw new InvalidOperationException("Error reading xml.");

            XmlDepthRecovery(reader, startDepth);
        }

        /// <summary>
        /// Moves past an empty element, or from a non-element node to the next sibling of the main
        /// name; an element with content or an end tag is left as is.
        /// </summary>
        private void NextElement(System.Xml.XmlReader reader)
        {
            try
            {
                if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement)
                    reader.Read();
                else if (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement)
                    reader.ReadToNextSibling(_MainElementName);
            }
            catch (System.Threading.ThreadAbortException)
            { throw; }
            catch (Exception exc)
            {
                Logging.Logger.Error("Exception moving to next xml element. ", exc);
            }
        }

        /// <summary>
        /// A result that is null or not a TBaseClass is logged and dropped; after a failure the
        /// item is skipped, and XmlDepthRecovery then handles a reader left inside the item.
        /// </summary>
        private void ReadXmlObject(System.Xml.XmlReader reader)
        {
            int startDepth = reader.Depth;
            try
            {
                XmlSerializer ser = CommonShared.SerializerBuilder.GetSerializer(typeof(TBaseClass), _MainElementName);
                TBaseClass element = ser.Deserialize(reader) as TBaseClass;
                if (element != null)
                {
                    InnerContent.Add(element);
                }
                else
                {
                    Logging.Logger.Info(string.Format("Could not deserialized object with main tag of {0}.", _MainElementName));
                }
            }
            catch (System.Threading.ThreadAbortException)
            { throw; }
            catch (Exception ex)
            {
                Logging.Logger.Error("Exception deserializing xml object. ", ex);
                if (reader.ReadState == ReadState.Error 
                    || reader.ReadState == ReadState.Closed
                    || reader.ReadState == ReadState.EndOfFile )
                    return;
                SkipOne(reader);
            }

            XmlDepthRecovery(reader, startDepth);
        }

        /// <summary>
        /// Example: started at depth 2 and left on a child at depth 3, it skips that child and any
        /// later siblings, then reads the end tag at depth 2, so the reader ends after the element.
        /// At depth 0 it does nothing.
        /// </summary>
        private void XmlDepthRecovery(System.Xml.XmlReader reader, int startDepth)
        {
            try
            {
                if (startDepth > 0)
                {
                    while (reader.Depth > startDepth
                        && reader.ReadState != ReadState.Error 
                        && reader.ReadState != ReadState.Closed )
                    {
                        reader.Skip();
                    }

                    if (reader.ReadState == ReadState.Error 
                        || reader.ReadState == ReadState.Closed )
                        return;

                    if (reader.Depth == startDepth && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
            }
            catch (System.Threading.ThreadAbortException)
            { throw; }
            catch (Exception exc)
            {
                Logging.Logger.Error("Exception trying to recovering after a deserialization error. ", exc);
            }
        }

        /// <summary>
        /// Skips the current node with its subtree only while the reader is usable; a failing Skip
        /// is logged, not thrown.
        /// </summary>
        private void SkipOne(XmlReader reader)
        {
            try
            {
                if (reader.ReadState != ReadState.Error
                    && reader.ReadState != ReadState.Closed 
                    && reader.ReadState != ReadState.EndOfFile )
                {
                    reader.Skip();
                }
            }
            catch (System.Threading.ThreadAbortException)
            { throw; }
            catch (Exception exc)
            {
                Logging.Logger.Error("Exception trying to recovering after deserialization error. ", exc);
            }
        }

        // serialize
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                // A null or empty list writes nothing.
                if (InnerContent != null && InnerContent.Any())
                {
                    XmlRootAttribute xmlRoot = new XmlRootAttribute();
                    xmlRoot.ElementName = _MainElementName;
                    XmlSerializer serializer = CommonShared.SerializerBuilder.GetSerializer(typeof(TBaseClass), _MainElementName);
                    // A null item is left out: it would be written as a nil element, which has no
                    // type to be read back by.
                    foreach (var item in InnerContent.Where(item => item != null))
                    {
                        serializer.Serialize(writer, item);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            { throw; }
            catch (Exception e)
            {
                // Unlike reading, a write failure reaches the caller after being logged.
                Logging.Logger.Error("Exception serializing xml element. ", e);
                throw;
            }
        }
        #endregion
    }
}
