/*
 * XML-serializable list of drives, each with name, type, label, format and three long space
 * figures.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SignMonitorCommon
{
	public class ClientDrive
	{
		public ClientDrive()
		{
		}

		public string Name { get; set; }
		public string DriveType { get; set; }
		public string VolumeLabel { get; set; }
		public string DriveFormat { get; set; }
		public long TotalFreeSpace { get; set; }
		public long TotalSize { get; set; }
		public long UsableSpace { get; set; }
	}

	[XmlRoot]
	public class ClientDrives
	{
		private IList<ClientDrive> _Drives = new List<ClientDrive>();

		public ClientDrives()
		{
		}

		[XmlIgnore]
		public IList<ClientDrive> Drives
		{
			get { return _Drives; }
			set { _Drives = value; }
		}

		/// <summary>
		/// Serialized form of Drives: the getter copies the list into a new array, and assigning
		/// null leaves the current list in place.
		/// </summary>
		[XmlElement("ClientDrive")]
		public ClientDrive[] SerializableList
		{
			get { return _Drives.ToArray<ClientDrive>(); }

			set { if (value != null) _Drives = new List<ClientDrive>(value); }
		}
	}
}
