using System.Xml.Serialization;

namespace RENRORIX.Engine
{
    /// <summary>
    /// Connection settings for the ZalvaTro server. DatabaseId is excluded from XML serialization,
    /// so it is lost when these settings are saved and reloaded through XmlSerializer.
    /// </summary>
    public interface IZalvatroServicesConnectionProperties
    {
        [XmlIgnore]
        long DatabaseId { get; set; }
        string ExtendedProperties { get; set; }
        string Hostname { get; set; }
        string Name { get; set; }
        /// <summary>
        /// Held as plain text in this property and, unlike DatabaseId, included in XML
        /// serialization.
        /// </summary>
        string Password { get; set; }
        string Path { get; set; }
        int Port { get; set; }
        string Protocol { get; set; }
        string Username { get; set; }
        string Company { get; set; }
    }
}
