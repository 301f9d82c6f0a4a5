using System;
using ZalvaTro.Wayfinding;
using ContentManager.Util;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
	/// <summary>
	/// Reference to Topology. Used in map data.
	/// </summary>
	[Serializable]
	public class TopologyRef: ICloneable
	{
		public TopologyRef()
		{ }


		/// <summary>
		/// Arcs refer to Nodes and Areas by index, so the three arrays are only meaningful together
		/// and must keep their order.
		/// </summary>
		public virtual ArcRef[] Arcs { get; set; }
		public virtual NodeRef[] Nodes { get; set; }
		public virtual AreaRef[] Areas{ get; set; }
		public virtual string[] AreaAttributeNames { get; set; }

		/// <summary>
		/// Returns true if all properties are deep equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			TopologyRef other = obj as TopologyRef;
			// Compares element by element, so two refs are equal only if their arrays hold equal
			// items in the same order.
			return (other != null) 
                && EqualsHelpers.ListEquals(Arcs, other.Arcs) 
                && EqualsHelpers.ListEquals(Nodes, other.Nodes)
                && EqualsHelpers.ListEquals(Areas, other.Areas)
                && EqualsHelpers.ListEquals(AreaAttributeNames, other.AreaAttributeNames);
		}

		/// <summary>
		/// Returns a hash code for this object. Hash is dependent on all sub-objects.
		/// </summary>
		public override int GetHashCode()
		{
			// Combines the same four arrays that Equals compares, so equal refs give equal hash
			// codes.
			int arcHash = EqualsHelpers.ListGetHashCode(Arcs);
			int nodeHash = EqualsHelpers.ListGetHashCode(Nodes);
			int areaHash = EqualsHelpers.ListGetHashCode(Areas);
			int areaAttributeNameHash = EqualsHelpers.ListGetHashCode(AreaAttributeNames);
			return HashHelper.GetHashCode(arcHash, nodeHash, areaHash, areaAttributeNameHash);
		}

		/// <summary>
		/// Method for ICloneable.
		/// </summary>
		public virtual object Clone()
		{
            TopologyRef clone = new TopologyRef
            {
                Arcs = CollectionsUtil.DeepClone(Arcs),
                Nodes = CollectionsUtil.DeepClone(Nodes),
                Areas = CollectionsUtil.DeepClone(Areas),
                AreaAttributeNames = CollectionsUtil.Clone(AreaAttributeNames),
            };

            return clone;
		}
	}
}
