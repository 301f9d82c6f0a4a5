/*
 * Plain holder for a deployment XML node plus progressive name, IP address, port, stale timeout
 * and rule count.
 */
using System.Xml;
using ContentManager.DataModel;

namespace RENRORIX.RENRORIXDownload
{
	internal class TranslateDataListeners
	{
		public int RuleCount { get; set; }

		public XmlNode DeploymentDataXmlNode { get; set; }

		public string ProgressiveName { get; set; }

		public string IpAddress { get; set; }

		public string Port { get; set; }

		public uint StaleTimeout { get; set; }
	}
}
