// Path.cs

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using ContentManager.Util;
using ZalvaTro.Base;
using JetBrains.Annotations;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Map navigation path comprised of vertices connected by straight-line
    /// segments.
    /// </summary>
    [Serializable]
    public class Path : BaseLevel
    {
        #region Fields needed to serialize to app data

        /// <summary>
        /// Floor and zone are path-wide values copied onto every vertex location.
        /// </summary>
        int _floorIndex;
        string _zone;
        string _egressId;

        /// <summary>
        /// Sequence of vertices making this path.
        /// </summary>
        ///
        /// <seealso cref="Locations"/>
        /// <seealso cref="AddPoint"/>
        /// <seealso cref="InsertPoint"/>
        /// <seealso cref="RemovePointAt"/>
        /// <seealso cref="PointAt"/>
        /// <seealso cref="SetPoint(int,PointD)"/>
        IList<MapLocation> _locations = new List<MapLocation>();

        #endregion

        /// <summary>
        /// Create a blank map path.
        /// </summary>
        /// <remarks>
        /// <para>
        ///   The name property is set to <c>Null</c>.
        /// </para>
        /// </remarks>
        ///
        /// <seealso cref="BaseLevel.Name"/>
        /// <seealso cref="BaseLevel.DefaultName"/>
        public Path() { }

        /// <summary>
        ///   Gets the default name for this instance.
        /// </summary>
        /// <value>
        /// Always <c>Null</c>, since Paths don't have names.
        /// </value>
        /// <remarks>
        /// <para>
        ///   Map paths need not have unique names.
        /// </para>
        /// </remarks>
        ///
        /// <seealso cref="BaseLevel.DefaultName"/>
        protected override string DefaultName() { return null; }

        /// <summary>
        /// Gets or sets data locations for the points of the path.
        /// </summary>
        /// <value>
        /// A read-only sequence of location instances.
        /// </value>
        [XmlIgnore]
        [UsedImplicitly]
        [ExternalProperty("property_mapLocations")]
        public virtual IEnumerable<MapLocation> Locations
        {
            get { return _locations; }
            set
            {
                // The list is changed in place. The vertices then take the path's floor and zone,
                // so any floor or zone they came with is overwritten.
                ProcessListChange(_locations, value);
                UpdateLocationZones();
            }
        }

        /// <summary>
        /// Update the location zone names to match the path zone name.
        /// </summary>
        void UpdateLocationZones()
        {
            foreach (var ploc in _locations)
            {
                ploc.Floor = FloorIndex;
                ploc.Zone = Zone;
            }
        }

        /// <summary>
        /// Gets or sets route stops in a serializable array.
        /// </summary>
        /// <value>
        /// Map location instances in serializable array form.
        /// </value>
        [XmlArray("Locations")]
        [UsedImplicitly]
        public virtual MapLocation[] SerializableLocations
        {
            get { return Locations.ToArray(); }
            // Throws when value is null, because the List constructor rejects a null collection.
            set { Locations = new List<MapLocation>(value); }
        }

        /// <summary>
        /// Gets or sets index of the floor path is on.
        /// </summary>
        /// <value>
        /// Floor index, counting from zero. For some sites this might be
        /// the lowest/most-basement floor, but not necessarily, so counting
        /// order must be specified.
        /// </value>
        [ExternalProperty("property_floor")]
        public virtual int FloorIndex
        {
            get { return _floorIndex; }
            set
            {
                _floorIndex = value;
                // Writes the new floor to every existing vertex so they stay consistent with the
                // path.
                UpdateLocationZones();
            }
        }

        /// <summary>
        /// Gets or sets zone to limit this path to.
        /// </summary>
        /// <value>
        /// Zone limit.
        /// </value>
        [ExternalProperty("property_zone")]
        [UsedImplicitly]
        public virtual string Zone
        {
            get { return _zone; }
            set
            {
                _zone = value;
                UpdateLocationZones();
            }
        }

        /// <summary>
        /// Gets or sets named building egress, if any.
        /// </summary>
        /// <value>
        /// Building egress name.
        /// </value>
        [ExternalProperty("property_egressId")]
        public virtual string EgressId
        {
            get { return _egressId; }
            set { _egressId = value; }
        }

        /// <summary>
        ///   Add a point at the end of the vertex list.
        /// </summary>
        ///
        /// <param name="p"> Vertex position. </param>
        ///
        /// <returns>
        ///   Index of the new vertex.
        /// </returns>
        ///
        /// <seealso cref="InsertPoint"/>
        public virtual int AddPoint(PointD p)
        {
            // New vertices take the path's floor and zone.
            _locations.Add(new MapLocation(p.X, p.Y) { Floor = FloorIndex, Zone = Zone });
            return _locations.Count - 1;
        }

        /// <summary>
        ///   Insert a point at some specified index of the vertex list.
        /// </summary>
        ///
        /// <param name="index"> Existing vertex index where insertion happens. </param>
        /// <param name="p"> Vertex position. </param>
        ///
        /// <returns>
        ///   Index of the new vertex.
        /// </returns>
        ///
        /// <seealso cref="AddPoint"/>
        public virtual int InsertPoint(
            int index,
            PointD p)
        {
            // The index must lie between 0 and Count inclusive, or ArgumentOutOfRangeException is
            // thrown.
            _locations.Insert(index, new MapLocation(p.X, p.Y) { Floor = FloorIndex, Zone = Zone });

            return index;
        }

        /// <summary>
        ///   Remove the vertex at some index.
        /// </summary>
        ///
        /// <param name="index"> Existing vertex index to remove. </param>
        public virtual void RemovePointAt(int index) { _locations.RemoveAt(index); }

        /// <summary>
        ///   Fetch the position of the vertex at some index.
        /// </summary>
        /// <param name="index"> Existing vertex index. </param>
        /// <returns>
        ///   Vertex position.
        /// </returns>
        public virtual MapLocation PointAt(int index) { return _locations[index]; }

        /// <summary>
        ///   Set the position of the vertex at some index.
        /// </summary>
        ///
        /// <param name="index"> Index of an existing vertex. </param>
        /// <param name="value"> New vertex position. </param>
        public virtual void SetPoint(
            int index,
            PointD value) { _locations[index].Position = value; }

        /// <summary>
        /// Tests this Path instance for equivalence with another.
        /// </summary>
        /// <param name="obj">
        /// The other object being compared with this instance.
        /// </param>
        /// <returns>
        /// <c>True</c> if another instance has same path name and egress ID,
        /// and possibly limiting floor and zone information,
        /// that is also comprised of equivalent vertices.
        /// <c>False</c> if the other instance is does not equal this one.
        /// </returns>
        public override bool Equals(object obj)
        {
            var that = obj as Path;
            if (that == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            // Vertices are compared in order, so the same points in reverse order make the paths
            // unequal.
            return ZalvaTro.Base.EqualsHelpers.ListEquals(Locations, that.Locations)
                   && ZalvaTro.Base.EqualsHelpers.ObjectEquals(EgressId, that.EgressId)
                   && ZalvaTro.Base.EqualsHelpers.ObjectEquals(Name, that.Name)
                   && ZalvaTro.Base.EqualsHelpers.ObjectEquals(Zone, that.Zone)
                   && (FloorIndex == that.FloorIndex);
        }

        /// <summary>
        /// Computes a hash code for this instance.
        /// </summary>
        /// <returns>
        /// The hash code value for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(FloorIndex,
                                          EgressId,
                                          Name,
                                          Zone,
                                          ZalvaTro.Base.EqualsHelpers.ListGetHashCode(Locations));
        }

        /// <summary>
        /// Assign all property values from another source instance.
        /// </summary>
        /// <param name="source">
        /// An object instance to copy property values from.
        /// </param>
        /// <seealso cref="Clonable"/>
        public override void Assign(object source)
        {
            if (ReferenceEquals(this, source)) return;
            base.Assign(source);
            // When source is not a Path, objSource is null and the next line throws
            // NullReferenceException.
            var objSource = source as Path;
            // Locations is assigned first, and then FloorIndex and Zone overwrite each vertex's
            // floor and zone with the source path's values.
            Locations = Cloning ? CloneEnumerable(objSource.Locations) : objSource.Locations;
            EgressId = objSource.EgressId;
            FloorIndex = objSource.FloorIndex;
            Zone = objSource.Zone;
        }

        public override string ToString() { return Name; }

        /// <summary>
        /// Gets dependent items that need to be persisted during serialization.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get { return base.DependentPersistentItems.Concat(Locations).ToList(); }
        }

        /// <summary>
        /// Creates a copy that is an implementation supplier <see cref="ZalvaTro.Wayfinding.Path" />
        /// instance.
        /// </summary>
        ///
        /// <returns>
        /// A new <see cref="ZalvaTro.Wayfinding.Path" /> instance that has the same
        /// effective value as this instance.
        /// </returns>
        public virtual ZalvaTro.Wayfinding.Path ToImpl()
        {
            // Locations is passed as a deferred Select, so each enumeration of it produces new
            // implementation copies.
            return new ZalvaTro.Wayfinding.Path
                   {
                       EgressId = EgressId,
                       FloorIndex = FloorIndex,
                       Name = Name,
                       Zone = Zone,
                       Locations = Locations.Select(loc => loc.ToImpl())
                   };
        }

        /// <summary>
        /// Wrap a supplied implementation instance in a new data model instance.
        /// </summary>
        /// <param name="impl"> The instance to wrap. </param>
        /// <returns> A new instance that wraps the argument. </returns>
        [NotNull]
        public static Path FromImpl([NotNull] ZalvaTro.Wayfinding.Path impl)
        {
            return new Path
                   {
                       EgressId = impl.EgressId,
                       Name = impl.Name,
                       FloorIndex = impl.FloorIndex,
                       Zone = impl.Zone,
                       Locations = impl.Locations.Select(loc => MapLocation.FromImpl(loc))
                   };
        }
    }
}
