/*
 * Renders routes, route costs, feature points and location lists as XML documents saved to a
 * stream, by overriding the MapDataRenderer callbacks. Each Start call for an output kind creates
 * a fresh XmlDocument and root element in shared fields. The calls in between build leg, point and
 * location elements against that document, and the matching End call saves it to the stream and
 * clears the fields. Calls therefore have to arrive in nested Start/End order; a leg or point
 * method called outside its pair finds a null field.
 */
#region Using

using System.Xml;

using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ContentManager.Util;

#endregion

namespace ZalvaTro.Download.Wayfinding
{
	public class MapDataXmlRenderer : MapDataRenderer
	{
#region Constructors

		public MapDataXmlRenderer(MapDataRetriever retriever)
			: base(retriever)
		{
		}

#endregion

#region MapDataRenderer implementation
		
		/* XML rendering style: 
		 * - Rendering goes like this
		 *   ```
		 *   StartRoute()
		 *     StartRouteLeg()
		 *       StartRouteLegLocations()
		 *       EndRouteLegLocations()
		 *     EndRouteLeg()
		 *   EndRoute()
		 *   ```
		 */

		protected override void StartRoute(System.IO.Stream stream)
		{
			this.StartDocument(RouteKey);
		}
	
		/// <summary>
		/// Both the document and its root stay in fields so that later callbacks can create
		/// elements with the same document and attach them under the root.
		/// </summary>
		private void StartDocument(string rootElementName)
		{
			this._doc = new XmlDocument();
			this._root = this._doc.CreateElement(rootElementName);
			this._doc.AppendChild(this._root);
		}

		/// <summary>
		/// Returns the finished document and clears the document and root fields, so the next Start
		/// call begins from an empty state.
		/// </summary>
		private XmlDocument EndDocument()
		{
			XmlDocument result = this._doc;
			this._doc = null;
			this._root = null;
			return result;
		}

		protected override void EndRoute(System.IO.Stream stream)
		{
			// The stream is written only here; StartRoute does not touch it.
			this.EndDocument().Save(stream);
		}

		protected override void StartRouteLeg()
		{
			// The leg element is created but not attached yet: its attributes and Location
			// children are added first, and EndRouteLeg appends it to the root.
			this._legElement = this._doc.CreateElement("Floor");
		}

		protected override void WriteIndexToLeg(string key, int value)
		{
			this._legElement.SetAttribute(key, value.ToString());
		}

		protected override void WriteZoneToLeg(string key, string value)
		{
			this._legElement.SetAttribute(key, value);
		}

		protected override void WriteBackgroundUrlToLeg(string key, string value)
		{
			this._legElement.SetAttribute(key, value);
		}

		protected override void StartRouteLegLocations()
		{
		}

		protected override void WriteLocationToLeg(double x, double y)
		{
			// Each location becomes a Location element with X and Y children whose text comes from
			// XmlConvert.ToString, so it does not depend on the current culture.
			XmlElement point = this._doc.CreateElement(LocationKey);
			this.AppendElement(point, "X", XmlConvert.ToString(x));
			this.AppendElement(point, "Y", XmlConvert.ToString(y));

			this._legElement.AppendChild(point);
		}

		protected override void EndRouteLegLocations()
		{
		}

		protected override void EndRouteLeg()
		{
			// The leg is attached and the field is then nulled, so each leg is appended once; a
			// leg whose EndRouteLeg never runs is absent from the output.
			this._root.AppendChild(this._legElement);
			this._legElement = null;
		}

		/// <summary>
		/// XmlConvert.EncodeName escapes keys that are not legal XML names, such as ones containing
		/// spaces, instead of letting CreateElement reject them. A null value yields an empty
		/// element, and any other value is written through ToString.
		/// </summary>
		private void AppendElement(XmlElement parent, string name, object value)
		{
			XmlElement field = this._doc.CreateElement(XmlConvert.EncodeName(name));
			if (value != null)
			{
				field.InnerText = value.ToString();
			}
			parent.AppendChild(field);
		}

		protected override void StartCost(System.IO.Stream stream, double weight, int floorMagnitude, int zoneMagnitude)
		{
			this.StartDocument(CostKey);
			// XmlConvert formats the weight as culture-independent text. The floor and zone
			// magnitudes are ints passed as objects, and AppendElement writes them through
			// ToString.
			this.AppendElement(this._root, CostWeightKey, XmlConvert.ToString(weight));
			this.AppendElement(this._root, CostFloorsKey, floorMagnitude);
			this.AppendElement(this._root, CostZonesKey, zoneMagnitude);
		}

		protected override void EndCost(System.IO.Stream stream)
		{
			this.EndDocument().Save(stream);
		}

		protected override void StartFeatures(System.IO.Stream stream)
		{
			// Feature output reuses the route root element name, with Floor leg elements holding
			// Feature point elements.
			this.StartDocument(RouteKey);
		}

		protected override void StartFeaturesLeg()
		{
			this._legElement = this._doc.CreateElement("Floor");
		}

		protected override void StartFeaturesLegPoints()
		{
		}

		/// <summary>
		/// Floor and zone become attributes of the point element. Its properties are added as child
		/// elements until EndFeaturePoint attaches it to the current leg.
		/// </summary>
		protected override void StartFeaturePoint(int floor, string zone)
		{
			this._pointElement = this._doc.CreateElement(FeatureKey);
			this._pointElement.SetAttribute("Floor", floor.ToString());
			this._pointElement.SetAttribute("Zone", zone);
		}

		protected override void WritePropertyToFeaturePoint(string key, string value)
		{
			this.AppendElement(this._pointElement, key, value);
		}

		protected override void EndFeaturePoint()
		{
			this._legElement.AppendChild(this._pointElement);
			this._pointElement = null;
		}

		protected override void EndFeaturesLegPoints()
		{
		}

		protected override void EndFeaturesLeg()
		{
			this._root.AppendChild(this._legElement);
			this._legElement = null;
		}

		protected override void EndFeatures(System.IO.Stream stream)
		{
			this.EndDocument().Save(stream);
		}

		protected override void StartLocations(System.IO.Stream stream)
		{
			this.StartDocument(LocationsKey);
		}

		protected override void StartLocation()
		{
			// Unlike legs and points, a location element is attached to the root at once, so
			// EndLocation has nothing left to do.
			this._locationElement = this._doc.CreateElement(LocationKey);
			this._root.AppendChild(this._locationElement);
		}

		protected override void WritePropertyToLocation(string key, string value)
		{
			this.AppendElement(this._locationElement, key, value);
		}

		protected override void EndLocation()
		{
		}

		protected override void EndLocations(System.IO.Stream stream)
		{
			this.EndDocument().Save(stream);
		}
		
#endregion

#region Member data

		private XmlDocument _doc;
		private XmlElement _root;
		private XmlElement _legElement;
		private XmlElement _pointElement;
		private XmlElement _locationElement;
#endregion

	}
}
