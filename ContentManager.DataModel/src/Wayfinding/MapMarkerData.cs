// MapMarkerData.cs
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using ContentManager.Util;
using JetBrains.Annotations;
using Text = ContentManager.Util.Text;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Data needed to place a dynamic marker on a map.
    /// </summary>
    public class MapMarkerData : FieldData
    {
        #region Fields needed to serialize to app data

        /// <summary>
        /// Null until a location is assigned or Floor or Zone is set.
        /// </summary>
        MapLocation _location;
        string _fieldName;
        string _staticValue;

        #endregion

        /// <summary>
        ///   Construct an empty map marker.
        /// </summary>
        public MapMarkerData() { }

        /// <summary>
        /// Gets or sets position, floor and/or zone (for localization), if know.
        /// </summary>
        /// <value>
        /// Position, or <c>null</c>.
        /// </value>
        [ExternalProperty("property_mapLocation")]
        [XmlIgnore]
        [UsedImplicitly]
        public virtual MapLocation Location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// Creates a location at position (0, 0) on demand, so setting Floor or Zone alone makes a
        /// location at the origin.
        /// </summary>
        void EnsureLocationExists()
        {
            if (_location == null)
            {
                _location = new MapLocation();
            }
        }

        /// <summary>
        /// Index of the floor the location is on.
        /// </summary>
        /// <value>
        /// Floor index.
        /// </value>
        public virtual int Floor
        {
            // With no location, this reports floor 0 and does not create a location.
            get { return _location == null ? 0 : _location.Floor; }
            set
            {
                EnsureLocationExists();
                _location.Floor = value;
            }
        }

        /// <summary>
        /// Zone the location is localized to, if any.
        /// </summary>
        /// <value>
        /// Zone name or <c>Null</c>.
        /// </value>
        public virtual string Zone
        {
            get { return _location == null ? null : _location.Zone; }
            set
            {
                EnsureLocationExists();
                _location.Zone = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of data model field that supplies
        /// the marker map coordinates.
        /// </summary>
        /// <value>
        /// The field name or Null.
        /// </value>
        [ExternalProperty("property_fieldName")]
        public virtual string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        /// <summary>
        /// Gets or sets a static marker value.
        /// </summary>
        /// <value>
        /// The static value or <c>Null</c>.
        /// </value>
        /// <remarks>
        /// Map location (including floor and zone) might be statically predicted.
        /// This comes in String form.
        /// </remarks>
        /// <seealso cref="Location"/>
        [ExternalProperty("property_staticValue")]
        public virtual string StaticValue
        {
            get { return _staticValue; }
            set { _staticValue = value; }
        }

        /// <summary>
        ///   Tests this FieldData instance for equivalence with another.
        /// </summary>
        /// <remarks>
        /// <para>
        ///   Checks all fields base-class fields, and then checks all host-specific fields.
        /// </para>
        /// </remarks>
        ///
        /// <param name="obj"> The other object being compared with this instance. </param>
        ///
        /// <returns>
        ///   <c>True</c> if the other instance is equivalent to this one.
        ///   <c>False</c> if the other instance is does not equal this one, or is not
        ///   the same type.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Also matches subclasses; base.Equals is given the original object so the base fields
            // are compared too.
            if (!(obj is MapMarkerData that)) return false;

            return base.Equals(obj)
                   && Text.StringsMatch(FieldName, that.FieldName)
                   && Text.StringsMatch(StaticValue, that.StaticValue)
                   && LocationsMatch(that);
        }

        bool LocationsMatch([NotNull] MapMarkerData that)
        {
            // Two null locations count as equal; a null and a non-null location do not.
            return Location == null ? that.Location == null : that.Location != null && Location.Equals(that.Location);
        }

        /// <summary>
        ///   Hash code for the instance.
        /// </summary>
        /// <remarks>
        /// <para>
        ///   The hash code for any two map marker instances that are
        ///   equivalent, is identical. The inverse is not necessarily
        ///   true, unless the two instances are also two different
        ///   references to the same map marker.
        /// </para>
        /// </remarks>
        ///
        /// <returns>
        ///   The hash code value for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // FieldName and StaticValue use the fuzzy hash, which fits the StringsMatch comparison
            // in Equals better than an exact hash would.
            return HashHelper.GetHashCode(base.GetHashCode(),
                                          HashHelper.GetFuzzyHashCode(FieldName),
                                          HashHelper.GetFuzzyHashCode(StaticValue),
                                          Location);
        }

        /// <summary>
        /// Assign all property values from another source instance.
        /// </summary>
        /// <param name="source">
        /// An object instance to copy property values from.
        /// </param>
        /// <seealso cref="P:Clonable" />
        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);

                var objSource = (MapMarkerData) source;
                // Without cloning, both markers share one MapLocation instance, so a change
                // through either one shows in both.
                Location = Cloning ? Clone(objSource.Location) : objSource.Location;
                FieldName = objSource.FieldName;
                StaticValue = objSource.StaticValue;
            }
        }

        /// <summary>
        ///   Dependent items that need to be persisted during serialization.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems => new List<ILevel>(base.DependentPersistentItems);
    }
}
