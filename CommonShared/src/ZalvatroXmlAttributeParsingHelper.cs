/*
 * Turns an XML string into an instance of the type parameter, returning null instead of throwing
 * when the text is blank or cannot be parsed. DeserializeXmlToClass reads the root element name
 * with GetParsedElementName and passes it, with the type, to SerializerBuilder to obtain the
 * serializer it uses.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace CommonShared
{
    public class ZalvatroXmlAttributeParsingHelper<TBaseClass> where TBaseClass : class
    {
        public static TBaseClass DeserializeXmlToClass(string objectName, string xmlString, ILog log)
        {
            // The default for a reference type is null, which is what callers get on blank input
            // or any failure.
            TBaseClass deviceAttributes = default(TBaseClass);

            if (string.IsNullOrWhiteSpace(xmlString) == false)
            {
                try
                {
                    var stringReader = new StringReader(xmlString);
                    var xmlReader = new XmlTextReader(stringReader);
                    // DTDs are rejected and no resolver is set, so the reader fetches no external
                    // entities or files while parsing.
                    xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                    xmlReader.XmlResolver = null;
                    var xsSerializer = SerializerBuilder.GetSerializer(typeof(TBaseClass), GetParsedElementName(xmlString));
                    deviceAttributes = xsSerializer.Deserialize(xmlReader) as TBaseClass;
                    xmlReader.Close();
                }
                catch (Exception e)
                {
                    // With a null log the failure is silent and only the null result shows it;
                    // objectName only labels the message.
                    if (log != null)
                    {
                        var errorMessage = string.Format("Could not parse the node for {0}.", objectName ?? "Unknown object");
                        log.Error(errorMessage, e);
                    }
                }
            }

            return deviceAttributes;
        }

        /// <summary>
        /// Reads the tag name after the leading '&lt;' up to the first whitespace, '/' or '&gt;'. For
        /// example, "&lt;Device a=\"1\"&gt;" gives "Device", and input with no name gives
        /// "Unknown".
        /// </summary>
        private static string GetParsedElementName(string xmlString)
        {
            var retVal = "Unknown";
            if (string.IsNullOrWhiteSpace(xmlString))
            {
                return retVal;
            }

            var value = xmlString.Trim();
            // Index 0 is taken to be '<' and skipped without a check.
            var startPos = 1;
            if (value.Length > startPos)
            {
                // value[startPos] == '>' protects from an invalid XML string with the endNodePosition being less than the startPos.
                while (Char.IsWhiteSpace(value[startPos]) == false && value[startPos] != '>' && value[startPos] != '/')
                {
                    startPos += 1;
                }
            }

            // If startPos is still 1, no name characters were read, as for "<>" or "</x>", and the
            // result stays "Unknown". A leading declaration such as "<?xml version=..." yields
            // "?xml".
            if (startPos > 1)
            {
                int length = startPos - 1;
                retVal = value.Substring(1, length);
            }

            return retVal.Trim();
        }
    }
}
