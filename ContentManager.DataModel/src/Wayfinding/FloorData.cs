using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using ContentManager.Util;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Floor plan data of a map: the assets and the names of their attributes, the paths and
    /// their intersections, and per floor the area topology and the coordinate system.
    /// </summary>
    /// <remarks>
    /// Floors are numbered by their index in <see cref="MapContent.FloorUrls"/>; the topology and
    /// coordinate system arrays use the same index.
    /// </remarks>
    [Serializable]
    public class FloorData : BaseLevel
    {
        /// <summary>
        /// Which paths are drawn when a route crosses several floors.
        /// </summary>
        public enum MultiplePathDrawBehavior
        {
            DrawFirst,
            DrawAll,
            DrawAllPathsOnMapLocationFloor,
        }

        /// <summary>
        /// Field names of the asset rows the map data gives to live data.
        /// </summary>
        public const string XFieldName = "x";
        public const string YFieldName = "y";
        public const string FloorFieldName = "floor";
        public const string ZoneFieldName = "zone";

        #region Fields

        MultiplePathDrawBehavior _pathDrawBehavior = MultiplePathDrawBehavior.DrawFirst;
        readonly IList<Asset> _assets = new List<Asset>();
        readonly IList<string> _assetAttributeNames = new List<string>();
        readonly IList<Path> _paths = new List<Path>();
        readonly IList<IntersectionRef> _intersections = new List<IntersectionRef>();
        TopologyRef[] _topologies = new TopologyRef[0];
        string[] _coordinateSystemExprs = new string[0];

        #endregion

        #region Properties

        public virtual MultiplePathDrawBehavior PathDrawBehavior
        {
            get { return _pathDrawBehavior; }
            set { ProcessChange(ref _pathDrawBehavior, value, "Path draw behavior"); }
        }

        [XmlIgnore]
        public virtual IEnumerable<Asset> Assets
        {
            get { return _assets; }
            set { ProcessListChange(_assets, value, "Assets"); }
        }

        [XmlArray("Assets")]
        public virtual Asset[] SerializableAssets
        {
            get { return Assets.ToArray(); }
            set { Assets = new List<Asset>(value); }
        }

        /// <summary>
        /// Names of the asset attributes; an asset's attribute values are in the same order.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<string> AssetAttributeNames
        {
            get { return _assetAttributeNames; }
            set { ProcessListChange(_assetAttributeNames, value, "Asset attribute names"); }
        }

        [XmlArray("AssetAttributeNames")]
        public virtual string[] SerializableAssetAttributeNames
        {
            get { return AssetAttributeNames.ToArray(); }
            set { AssetAttributeNames = new List<string>(value); }
        }

        [XmlIgnore]
        public virtual IEnumerable<Path> Paths
        {
            get { return _paths; }
            set { ProcessListChange(_paths, value, "Paths"); }
        }

        [XmlArray("Paths")]
        public virtual Path[] SerializablePaths
        {
            get { return Paths.ToArray(); }
            set { Paths = new List<Path>(value); }
        }

        /// <summary>
        /// Path crossings; their path indices refer to <see cref="Paths"/>.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<IntersectionRef> Intersections
        {
            get { return _intersections; }
            set { ProcessListChange(_intersections, value, "Intersections"); }
        }

        [XmlArray("Intersections")]
        public virtual IntersectionRef[] SerializableIntersections
        {
            get { return Intersections.ToArray(); }
            set { Intersections = new List<IntersectionRef>(value); }
        }

        /// <summary>
        /// Area topology of each floor, by floor index; an entry may be null.
        /// </summary>
        public virtual TopologyRef[] Topologies
        {
            get { return _topologies; }
            set { ProcessChange(ref _topologies, value ?? new TopologyRef[0], "Topologies"); }
        }

        /// <summary>
        /// Coordinate system expression of each floor, by floor index; an entry may be empty.
        /// </summary>
        public virtual string[] CoordinateSystemExprs
        {
            get { return _coordinateSystemExprs; }
            set { ProcessChange(ref _coordinateSystemExprs, value ?? new string[0], "Coordinate systems"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The assets that are egresses, i.e. have an egress id.
        /// </summary>
        public virtual IEnumerable<Asset> AllEgresses()
        {
            return Assets.Where(asset => !string.IsNullOrEmpty(asset.EgressId));
        }

        /// <summary>
        /// The assets located on the given floor; assets without a location are on none.
        /// </summary>
        public virtual IEnumerable<Asset> AssetsOnFloor(int floor)
        {
            return Assets.Where(asset => asset.Location != null && asset.Location.Floor == floor);
        }

        /// <summary>
        /// Index of the named attribute in <see cref="AssetAttributeNames"/>, or -1. Names
        /// compare as event field names do.
        /// </summary>
        public virtual int IndexOfAttribute(string name)
        {
            var index = 0;
            foreach (var attributeName in AssetAttributeNames)
            {
                if (Event.Comparer.Equals(attributeName, name))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// The asset's value of the named attribute, or null when the name is unknown or the asset
        /// has fewer values.
        /// </summary>
        public virtual string AttributeValue(ZalvaTro.Wayfinding.Asset asset, string name)
        {
            var index = IndexOfAttribute(name);
            return index < 0 ? null : asset.Attributes.ElementAtOrDefault(index);
        }

        /// <summary>
        /// Builds the area topology of a floor, or null when the floor has none.
        /// </summary>
        public virtual ZalvaTro.Wayfinding.Topology GetTopology(int floor)
        {
            var topologyRef = (floor >= 0 && floor < Topologies.Length) ? Topologies[floor] : null;
            return topologyRef == null ? null : new TopologyBuilder(topologyRef).ToTopology();
        }

        /// <summary>
        /// The coordinate system expression of a floor, or null when the floor has none.
        /// </summary>
        public virtual string GetCoordinateSystemExpr(int floor)
        {
            return (floor >= 0 && floor < CoordinateSystemExprs.Length) ? CoordinateSystemExprs[floor] : null;
        }

        public override void Assign(object source)
        {
            if (ReferenceEquals(this, source)) return;
            base.Assign(source);

            var that = (FloorData)source;
            PathDrawBehavior = that.PathDrawBehavior;
            Assets = Cloning ? CloneEnumerable(that.Assets).ToList() : that.Assets;
            AssetAttributeNames = that.AssetAttributeNames;
            Paths = Cloning ? CloneEnumerable(that.Paths).ToList() : that.Paths;
            Intersections = Cloning ? CloneEnumerable(that.Intersections).ToList() : that.Intersections;
            Topologies = Cloning ? CollectionsUtil.DeepClone(that.Topologies) : that.Topologies;
            CoordinateSystemExprs = CollectionsUtil.Clone(that.CoordinateSystemExprs);
        }

        #endregion
    }
}
