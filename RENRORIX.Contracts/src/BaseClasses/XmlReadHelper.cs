using System;
using System.Globalization;
using System.Xml;

namespace RENRORIX.Contracts.BaseClasses
{
    /// <summary>
    /// Base for configuration classes read element by element from an XML file. The root element
    /// is XmlName; each child element of the root is handed to ReadMainElements with the reader on
    /// its start tag. A handler reads the element (ReadChild...), walks into it with
    /// ReadChildElements, or skips it; an element the handler leaves unread is skipped.
    /// </summary>
    public abstract class XmlReadHelper
    {
        /// <summary>
        /// Handles one child element; depth is the level of that element below the root.
        /// </summary>
        public delegate void ProcessXmlReadFunc(int depth, object optional);

        protected XmlReader _XmlReader;

        /// <summary>
        /// Name of the root element.
        /// </summary>
        protected abstract string XmlName { get; }

        /// <summary>
        /// Handles one child element of the root (depth 1).
        /// </summary>
        protected abstract void ReadMainElements(int depth, object ob);

        /// <summary>
        /// Reads the configuration from the reader, starting at the root element XmlName.
        /// </summary>
        public void InternalReadConfig(XmlReader reader)
        {
            _XmlReader = reader;
            if (_XmlReader.MoveToContent() != XmlNodeType.Element || _XmlReader.Name != XmlName)
            {
                if (!_XmlReader.ReadToFollowing(XmlName))
                    return;
            }
            ReadChildElements(1, ReadMainElements, null);
        }

        /// <summary>
        /// With the reader on an element's start tag, hands each of its child elements to func and
        /// leaves the reader after the element's end tag. While func runs, _XmlReader reads only
        /// that child element, so whatever func leaves unread is skipped.
        /// </summary>
        protected void ReadChildElements(int depth, ProcessXmlReadFunc func, object optional = null)
        {
            XmlReader reader = _XmlReader;
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            int parentDepth = reader.Depth;
            reader.Read();
            while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == parentDepth))
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                using (XmlReader child = reader.ReadSubtree())
                {
                    child.Read();
                    _XmlReader = child;
                    try
                    {
                        func(depth, optional);
                    }
                    finally
                    {
                        _XmlReader = reader;
                    }
                }
                // The reader is now on the child's end tag (or on the child itself when it is empty).
                reader.Read();
            }
            reader.Read();
        }

        /// <summary>
        /// Text of the current element; the reader moves past the element.
        /// </summary>
        protected string ReadChildString()
        {
            _XmlReader.MoveToElement();
            if (_XmlReader.IsEmptyElement)
            {
                _XmlReader.Read();
                return string.Empty;
            }
            return _XmlReader.ReadElementContentAsString();
        }

        /// <summary>
        /// The current element read as a bool ("true" or "1"); anything else is false.
        /// </summary>
        protected bool ReadChildBool()
        {
            string value = ReadChildString().Trim();
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The current element read as an int, or defaultValue when it is not a number.
        /// </summary>
        protected int ReadChildInt(int defaultValue)
        {
            int value;
            return int.TryParse(ReadChildString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>
        /// The current element read as base64 bytes, the form XmlSerializer writes a byte array in.
        /// </summary>
        protected byte[] ReadChildBytes()
        {
            return Convert.FromBase64String(ReadChildString());
        }

        /// <summary>
        /// Value of the attribute the reader is on.
        /// </summary>
        protected string ReadAttributeString()
        {
            return _XmlReader.Value;
        }

        /// <summary>
        /// Value of the attribute the reader is on as an int, or defaultValue when it is not a number.
        /// </summary>
        protected int ReadAttributeInt(int defaultValue)
        {
            int value;
            return int.TryParse(_XmlReader.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
