/*
 * XML root holding disk and sign status as raw byte arrays, serialized as base64.
 */
using System.Xml.Serialization;

namespace SignMonitorCommon
{
	[XmlRoot]
	public class ClientStatus
	{
		public ClientStatus()
		{
		}

		[XmlElement("DiskInfo")]
		public byte[] DiskInfo { get; set; }

		[XmlElement("SignStatus")]
		public byte[] SignStatus { get; set; }
	}
}
