/*
 * Holds device description strings plus a raw hardware id, shaped for XmlSerializer with each
 * property written as an element of the same name.
 */
using System.Xml.Serialization;

namespace SignMonitorCommon
{
	[XmlRoot]
	public class ClientDeviceInfo
	{
		/// <summary>
		/// Has no XmlElement attribute but is still serialized as an element named after the
		/// property, with the bytes written as base64 text.
		/// </summary>
		public byte[] UniqueHardwareId { get; set; }

		[XmlElement("AssemblyName")]
		public string AssemblyName { get; set; }

		[XmlElement("ContentPlayerVersion")]
		public string ContentPlayerVersion { get; set; }

		[XmlElement("AppTargetSdk")]
		public string AppTargetSdk { get; set; }

		[XmlElement("OSSdk")]
		public string OSSdk { get; set; }

		[XmlElement("Release")]
		public string Release { get; set; }

		[XmlElement("Hardware")]
		public string Hardware { get; set; }

		[XmlElement("Manufacturer")]
		public string Manufacturer { get; set; }

		[XmlElement("Model")]
		public string Model { get; set; }

		[XmlElement("Product")]
		public string Product { get; set; }

		[XmlElement("DeviceId")]
		public string DeviceId { get; set; }

		[XmlElement("BuildSerialNumber")]
		public string BuildSerialNumber { get; set; }

		[XmlElement("SysSerialNumber")]
		public string SysSerialNumber { get; set; }

		[XmlElement("RilSerialNumber")]
		public string RilSerialNumber { get; set; }

		[XmlElement("RoSerialNo")]
		public string RoSerialNo { get; set; }
	}
}
