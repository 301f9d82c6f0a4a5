using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace CommonShared
{
    /// <summary>
    /// Hands out XmlSerializers for a type under a given root element name. Each serializer built
    /// with a root override generates its own assembly, so one is kept per type and root name.
    /// </summary>
    public static class SerializerBuilder
    {
        private static readonly ConcurrentDictionary<Tuple<Type, string>, XmlSerializer> _Serializers =
            new ConcurrentDictionary<Tuple<Type, string>, XmlSerializer>();

        public static XmlSerializer GetSerializer(Type type, string rootElementName)
        {
            return _Serializers.GetOrAdd(Tuple.Create(type, rootElementName),
                key => new XmlSerializer(key.Item1, new XmlRootAttribute(key.Item2)));
        }
    }
}
