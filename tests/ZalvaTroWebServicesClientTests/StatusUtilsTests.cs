using System.Xml;
using Xunit;
using ZalvaTro.WebServicesShared;

namespace RENRORIX.Tests.ZalvaTroWebServicesClientTests
{
	public class StatusUtilsTests
	{
		static StatusUtilsTests()
		{
			Logging.SetLogger(log4net.LogManager.GetLogger(typeof(StatusUtilsTests)));
		}

		[Fact]
		public void StatusFragmentsAreFlattenedIntoKeyValues()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<Status><Name>lobby</Name><Name>again</Name>" +
				"<ConnectionProperties><Host>cms</Host><Port>80</Port></ConnectionProperties>" +
				"<RemoteDeploymentDownloadedContentFiles><File>a.png</File><File>b.mp4</File></RemoteDeploymentDownloadedContentFiles></Status>");

			var kvs = StatusUtils.XmlElementToKvs(doc.DocumentElement);

			// Repeated elements keep the first value: "again" is dropped.
			Assert.Equal("lobby", kvs["Name"]);
			Assert.Equal("cms", kvs["ConnectionPropertiesHost"]);
			Assert.Equal("80", kvs["ConnectionPropertiesPort"]);
			// This list is stored under a renamed key, with its file names joined by ", ".
			Assert.Equal("a.png, b.mp4", kvs["RemoteDeploymentDownloadedFileNames"]);
			Assert.Equal(6, kvs.Count);
		}
	}
}
