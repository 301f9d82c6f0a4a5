using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

using CommonShared;

using ContentManager.DataModel;

namespace AlvoNo.Channels
{
	/// <summary>
	///     Defines a subset of machine deployment associated with a specific combination of playlist and venue.
	/// </summary>
	public class ChannelDeploymentSubset : IXmlSerializable
	{
		#region Fields (2) 

		// Holds the collection of machine deployments associated with a
		// specific deployment-data transfer.  Each 'machine' element
		// corresponds to its own deployment specification for a
		// playlist-venue pairing.
		readonly List<Machine>	_Machines	= new List<Machine>();
		const string	TypeName	= "ChannelDeploymentSubset";

		#endregion Fields 

		#region Properties (2) 

		/// <summary>
		///     Gets a read-only view of the machines data.
		/// </summary>
		public IReadOnlyCollection<Machine> Machines
		{
			get { return _Machines.AsReadOnly(); }
		}

		/// <summary>
		///     Gets the content manifest.
		/// </summary>
		public ContentManifest ContentManifest { get; private set; }

		#endregion Properties 

		#region Methods (8) 

		// Public Methods (6) 

		public XmlSchema GetSchema() { return null; }

		/// <summary>
		///     Population instance based on data deserialized from <paramref name="reader" />.
		/// </summary>
		/// <param name="reader">
		///     The <see cref="XmlReader" /> instance over which to deserialized this instance.
		/// </param>
		public void ReadXml(XmlReader reader)
		{
			// The whole subtree is loaded into an XPathDocument so the absolute paths below can be
			// evaluated; the reader is consumed by this call.
			var doc = new XPathDocument(reader);
			XPathNavigator nav = doc.CreateNavigator();

			// Deserialize the player's current deployment of content.
			XPathNodeIterator mNodeIter = nav.Select("/SftpDeploymentData/DeploymentData/Company/Machines/Machine");
			// Each call appends to the existing list, so reading twice into one instance leaves
			// the machines from both reads.
			DeserializeMachines(mNodeIter);

			// Deserialize the player's associated content manifest.
			ContentManifest contentMan;
			// A missing, empty or unreadable manifest leaves ContentManifest unchanged instead of
			// clearing it.
			if (TryDeserialize(nav.SelectSingleNode("/SftpDeploymentData/ContentManifest"), out contentMan))
			{
				ContentManifest = contentMan;
			}
		}

		public void WriteXml(XmlWriter writer) { throw new NotSupportedException(); }

		/// <summary>
		///     Gets the single 'machine' element associated with <paramref name="deploymentId" />.
		/// </summary>
		/// <param name="deploymentId">
		///     A value that identifies a machine element.
		/// </param>
		/// <returns>
		///     The machine matching <paramref name="deploymentId" />, or <see langword="null" /> if none matches.
		/// </returns>
		public Machine FindMachineByDeploymentId(string deploymentId)
		{
			if (string.IsNullOrEmpty(deploymentId))
			{
				throw new ArgumentNullException("deploymentId");
			}
			// The match is ordinal and case-sensitive, and only the first of any duplicate ids is
			// returned.
			return Machines.FirstOrDefault(m => string.Equals(m.DeploymentId, deploymentId, StringComparison.Ordinal));
		}

		// Private Methods (2) 

		void DeserializeMachines(XPathNodeIterator machineNodes)
		{
			while (machineNodes.MoveNext())
			{
				XPathNavigator machineNode = machineNodes.Current;
				// Missing elements fall back to defaults: the polling interval is 60 seconds
				// (60000 ms converted to seconds), and the flags are false.
				Machine machine = new Machine
				{
					DeploymentId = machineNode.SelectSingleNode("DeploymentId")?.Value,
					SuggestedPollingInterval = machineNode.SelectSingleNode("SuggestedPollingInterval")?.ValueAsInt ?? (int)TimeSpan.FromMilliseconds(ChannelComponent.DefaultPollingIntervalMs).TotalSeconds,
					IsDynamicallyActivated = machineNode.SelectSingleNode("IsDynamicallyActivated")?.ValueAsBoolean ?? false,
					ActivationImplies = machineNode.SelectSingleNode("ActivationImplies")?.ValueAsBoolean ?? false,
					ActivationXPath = machineNode.SelectSingleNode("ActivationXPath")?.Value,
					ActivationValue = machineNode.SelectSingleNode("ActivationValue")?.Value,
					IsHighPriority = machineNode.SelectSingleNode("IsHighPriority")?.ValueAsBoolean ?? false
				};

				// Attempt to derive the activation url.
				DynamicUrl dynUrl;
				// ActivationUrl stays unset when the element is absent, empty or fails to
				// deserialize.
				if (TryDeserialize(machineNode.SelectSingleNode("ActivationUrl"), out dynUrl))
				{
					machine.ActivationUrl = dynUrl;
				}

				// Attempt to derive the activation operator.
				string opStr = machineNode.SelectSingleNode("ActivationOperator")?.Value;
				EventListFilterOperator op;
				// Enum.TryParse here is case-sensitive; an unknown operator name leaves
				// ActivationOperator at its default.
				if (!string.IsNullOrEmpty(opStr) && Enum.TryParse(opStr, out op))
				{
					machine.ActivationOperator = op;
				}

				_Machines.Add(machine);
			}
		}

		/// <summary>
		///     Attempts to deserialize 'node' to an instance of type 'T'.
		/// </summary>
		/// <param name="node">
		///     The <see cref="XPathNavigator" /> instance from which we will deserialize a type 'T'.
		/// </param>
		/// <param name="deserializedValue">
		///     A variable in which to store 'node' converted to type 'T', if 'node' is not empty and is deserializable.
		///     Otherwise, 'default(T)'.
		/// </param>
		static bool TryDeserialize<T>(XPathNavigator node, out T deserializedValue)
		{
			deserializedValue = default(T);
			// A self-closing element counts as absent, so its type is never built from empty
			// content.
			if (node == null || node.IsEmptyElement)
			{
				return false;
			}
			XmlReader nodeReader = null;
			try
			{
				nodeReader = node.ReadSubtree();
				// The serializer is keyed on the element's local name, so one type can be read
				// from elements with different names.
				XmlSerializer ser = SerializerBuilder.GetSerializer(typeof (T), node.LocalName);
				deserializedValue = (T)ser.Deserialize(nodeReader);
				return true;
			}
			catch (Exception ex)
			{
				// An error should not cause a change in the player's current state.
				if (Logging.IsDebugEnabled)
				{
					// Failures are logged only when debug logging is on, and then at error level;
					// otherwise they are dropped silently.
					Logging.Logger.Error(string.Format("{0}.{1} Error deserializing xml node '{2}' to type {3}.", TypeName, nameof(TryDeserialize), node.LocalName, nameof(T)), ex);
				}
				return false;
			}
			finally
			{
				// The subtree reader is closed on success and on failure, which moves the parent
				// navigator past nothing because it is an XPathNavigator.
				nodeReader?.Close();
			}
		}

		#endregion Methods 
	}
}
