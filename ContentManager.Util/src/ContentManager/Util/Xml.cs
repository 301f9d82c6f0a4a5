using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ContentManager.Util
{
    /// <summary>
    /// Helpers for reading XML fragments, which have no single root element, and for writing whole
    /// documents to strings.
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// Reads an xml fragment into the given dictionary.<br/>
        /// Since result is a reference type, ReadFragment() modifies it,<br/>
        /// so any existing entries in result will persist unless modified by the read.
        /// </summary>
        /// <param name="xmlFragment">The xml fragment</param>
        /// <param name="result">The dictionary to store fragment entries in</param>
        public static void ReadFragment(String xmlFragment, Dictionary<String, String> result)
        {
            // The reader is built with XmlNodeType.Element as the fragment type, so several
            // top-level elements can be read one after another.
            XmlReader reader = new XmlTextReader(xmlFragment, XmlNodeType.Element, null);
            String currentElement = null;
            String currentText = String.Empty;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Only a non-empty element becomes the current element, because only it will
                    // later raise an EndElement that closes it.
                    if(!reader.IsEmptyElement)
                    {
                        currentElement = reader.Name;
                        currentText = String.Empty;
                    }
                    else
                    {
                        // An empty element such as <a/> raises no EndElement, so its key is stored
                        // here with a null value.
                        result[reader.Name] = null;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    // if current element is set (should be),
                    // then update current text
                    if (!String.IsNullOrEmpty(currentElement))
                    {
                       // If an element has several text nodes, for example around a comment, only
                       // the last one is kept.
                       currentText = reader.Value;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    // The key is the last element that was opened, so with nested elements the
                    // outer EndElement finds the key already closed and cleared by the inner one
                    // and stores nothing. Flat fragments of simple elements are the intended input. A
                    // repeated element name overwrites the earlier value.
                    if (currentElement != null)
                    {
                        result[currentElement] = currentText;
                    }
                    currentElement = null;
                    currentText = String.Empty;
                }
            }
        }

        /// <summary>
        /// Since an xml fragment is not wrapped in an encompassing element, it is not valid xml,<br/>
        /// so an XmlDocument cannot be used.<br/>
        /// SerializerUtil can be used with an XmlSerializer to create a serializer for deserializing.<br/>
        /// However, one can use this to deserialize multiple objects and then process them as LINQ to Xml.
        /// </summary>
        /// <param name="xmlStr">The xml fragment.</param>
        /// <returns>An enumerable of XElements from the xml fragment.</returns>
        public static IEnumerable<System.Xml.Linq.XElement> ReadXmlDocumentFragment(String xmlStr)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlStr), readerSettings))
            {
                // The loop reads until end of file, not until Read() returns false, because
                // XNode.ReadFrom already moves the reader past the element it consumed.
                while (reader.ReadState != ReadState.EndOfFile)
                {
                    // ReadFrom moves the reader on by itself, so Read() is only called for other
                    // node types. Calling both would skip the next sibling element.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        var element = System.Xml.Linq.XNode.ReadFrom(reader) as System.Xml.Linq.XElement;
                        if (element != null)
                        {
                            // This is lazy: the reader is opened on the first enumeration and
                            // disposed once enumeration ends or is abandoned.
                            yield return element;
                        }
                    }
                    else
                    {
                        reader.Read();
                    }
                }
            }
        }

        /// <summary>
        /// Writes an XmlDocument to a String.
        /// </summary>
        /// <param name="xmlDoc">The XmlDocument to write</param>
        /// <returns>The XML String of the document</returns>
        public static String XmlDocumentToString(XmlDocument xmlDoc)
        {
            return XmlDocumentToString(xmlDoc, false);
        }

        /// <summary>
        /// Writes an XmlDocument to a String with no xml declaration header.
        /// </summary>
        /// <param name="xmlDoc">The XmlDocument to write</param>
        /// <returns>The XML String of the document</returns>
        public static String XmlDocumentToStringOmitXmlDeclaration(XmlDocument xmlDoc)
        {
            return XmlDocumentToString(xmlDoc, true);
        }

        /// <summary>
        /// Writes an XmlDocument to a String with optionally no xml declaration header.
        /// </summary>
        /// <param name="xmlDoc">The XmlDocument to write</param>
        /// <returns>The XML String of the document</returns>
        private static String XmlDocumentToString(XmlDocument xmlDoc, bool omitXmlDeclaration)
        {
            using (var strWriter = new StringWriter())
            {
                var settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = omitXmlDeclaration;
                using (XmlWriter xmlWriter = XmlWriter.Create(strWriter, settings))
                {
                    xmlDoc.WriteTo(xmlWriter);
                    // The writer must be flushed before the StringWriter is read, or buffered
                    // output would be missing from the string.
                    xmlWriter.Flush();
                    return strWriter.ToString(); 
                }
            }
        }
    }
}
