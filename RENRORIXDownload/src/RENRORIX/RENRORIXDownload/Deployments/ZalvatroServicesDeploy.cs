/*
 * Reads deployment data from XML, accepting either a bare DeploymentData element or one wrapped in
 * another element. Writing is not supported: WriteXml emits nothing and GetSchema returns null.
 */
using System;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SerializerBuilder = CommonShared.SerializerBuilder;
using static Logging;

namespace RENRORIX.RENRORIXDownload.Deployments
{
	[XmlRoot("SftpDeploymentData")]
	public class ZalvatroServicesDeploy : IXmlSerializable
	{
		/// <summary>
		/// Name of the element to locate; it is also passed to the serializer builder as the root
		/// name.
		/// </summary>
		private string _MainElementName = "DeploymentData";

		[XmlElement("DeploymentData")]
		public ContentManager.DataModel.DeploymentData Data { get; set; }

		#region IXmlSerializable Members

		public void ReadXml(XmlReader reader)
		{
			// An empty element is consumed and leaves Data unchanged.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			try
			{
				var enteredWrapper = false;
				// When the reader is not on DeploymentData, it steps into the wrapper and skips
				// whitespace, comments and CDATA until it reaches a DeploymentData sibling or
				// reads fail.
				if (!reader.Name.Equals(_MainElementName) && !reader.IsEmptyElement)
				{
					reader.ReadStartElement();
					enteredWrapper = true;
					var moreSiblings = true;
					while (moreSiblings && (reader.NodeType == XmlNodeType.Whitespace ||
					                        reader.NodeType == XmlNodeType.Comment ||
					                        reader.NodeType == XmlNodeType.CDATA))
					{
						if (reader.ReadState == ReadState.Error)
							moreSiblings = false;
						else
							moreSiblings = reader.ReadToNextSibling(_MainElementName);
					}
				}

				// Every DeploymentData element is read in turn, so the last one read sets Data.
				while (reader.NodeType != XmlNodeType.EndElement && reader.Name.Equals(_MainElementName) &&
				       reader.ReadState != ReadState.Error && reader.ReadState != ReadState.Closed)
				{
					Data = ReadXmlObject<ContentManager.DataModel.DeploymentData>(reader);

					reader.Skip();
				}

				// The wrapper's end tag is consumed only if the wrapper was entered and the reader
				// stopped on an end element.
				if (enteredWrapper && reader.ReadState == ReadState.Interactive &&
				    reader.MoveToContent() == XmlNodeType.EndElement)
					reader.ReadEndElement();
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// Parse errors are logged and not rethrown, so Data may stay null or partly read.
				Logger.Error("Exception deserializing xml element. ", ex);
				if (ex.InnerException != null)
					Logger.Error("Inner exception deserializing xml element. ", ex.InnerException);
			}
		}

		private TBaseClass ReadXmlObject<TBaseClass>(XmlReader reader) where TBaseClass : class
		{
			TBaseClass rval = null;
			try
			{
				// A failed deserialization is logged and yields null.
				rval = SerializerBuilder.GetSerializer(typeof (TBaseClass), _MainElementName)
					.Deserialize(reader) as TBaseClass;
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Logger.Error("Exception deserializing xml object. ", ex);
			}
			return rval;
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void WriteXml(XmlWriter writer)
		{
		}

		#endregion
	}
}
