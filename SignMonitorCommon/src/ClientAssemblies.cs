/*
 * XML-serializable list of client assemblies, each a name and version string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SignMonitorCommon
{
	public class ClientAssembly
	{
		public ClientAssembly()
		{
		}

		public string Name { get; set; }
		public string Version { get; set; }
	}

	[XmlRoot]
	public class ClientAssemblies
	{
		private IList<ClientAssembly> _Assemblies = new List<ClientAssembly>();

		public ClientAssemblies()
		{
		}

		[XmlIgnore]
		public IList<ClientAssembly> Assemblies
		{
			get { return _Assemblies; }
			set { _Assemblies = value; }
		}

		/// <summary>
		/// XmlSerializer uses this array form. The getter returns a fresh copy, so editing it
		/// leaves the list unchanged, and setting null keeps the current list.
		/// </summary>
		[XmlElement("ClientAssembly")]
		public ClientAssembly[] SerializableList
		{
			get { return _Assemblies.ToArray<ClientAssembly>(); }

			set { if (value != null) _Assemblies = new List<ClientAssembly>(value); }
		}
	}
}
