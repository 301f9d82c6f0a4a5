using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ContentManager.Util
{
    /// <summary>
    /// A dictionary the XML serializer can read and write. Each entry is written as
    /// &lt;item&gt;&lt;key&gt;…&lt;/key&gt;&lt;value&gt;…&lt;/value&gt;&lt;/item&gt;, key and value in the
    /// serializer's form of their type; an object value carries its type in xsi:type, so
    /// strings, numbers, booleans and dates come back as the same type.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string ItemName = "item";
        private const string KeyName = "key";
        private const string ValueName = "value";

        // Built once per key/value type pair; a serializer with a root override is not cached by
        // the framework.
        private static readonly System.Xml.Serialization.XmlSerializer KeySerializer =
            new System.Xml.Serialization.XmlSerializer(typeof(TKey), new XmlRootAttribute(KeyName));
        private static readonly System.Xml.Serialization.XmlSerializer ValueSerializer =
            new System.Xml.Serialization.XmlSerializer(typeof(TValue), new XmlRootAttribute(ValueName));

        public SerializableDictionary() { }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }

        public SerializableDictionary(IEqualityComparer<TKey> comparer) : base(comparer) { }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer) { }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == ItemName)
                {
                    bool itemIsEmpty = reader.IsEmptyElement;
                    reader.ReadStartElement(ItemName);
                    if (!itemIsEmpty)
                    {
                        reader.MoveToContent();
                        TKey key = (TKey)KeySerializer.Deserialize(reader);
                        reader.MoveToContent();
                        TValue value = (TValue)ValueSerializer.Deserialize(reader);
                        reader.MoveToContent();
                        reader.ReadEndElement();
                        this[key] = value;
                    }
                }
                else
                {
                    reader.Skip();
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            foreach (KeyValuePair<TKey, TValue> entry in this)
            {
                writer.WriteStartElement(ItemName);
                KeySerializer.Serialize(writer, entry.Key, namespaces);
                ValueSerializer.Serialize(writer, entry.Value, namespaces);
                writer.WriteEndElement();
            }
        }
    }
}
