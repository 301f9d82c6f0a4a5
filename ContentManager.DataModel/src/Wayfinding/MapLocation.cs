// MapLocation.cs

using System;
using System.Collections.Generic;
using SuppressMessage = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;
using System.Globalization;
using System.Xml.Serialization;
using JetBrains.Annotations;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Map spatial location this is a content manager implementation
    /// wrapper for <see cref="ZalvaTro.Wayfinding.MapLocation"/>.
    /// </summary>
    [Serializable]
    public class MapLocation : BaseLevel
    {
        /// <summary>
        /// Both separators a location's text form may use between fields; which one parsing tries
        /// first depends on the culture's decimal separator.
        /// </summary>
        public static readonly char[] Separators = {',', ';'};

        /// <summary>
        /// Wrapped implementation instance; every positional and variable property reads and writes
        /// through it, so this wrapper holds no separate copy of the state.
        /// </summary>
        readonly ZalvaTro.Wayfinding.MapLocation _impl;

        #region Constructors

        /// <summary>
        /// Construct a map location at CRS position (0, 0).
        /// </summary>
        public MapLocation() { _impl = new ZalvaTro.Wayfinding.MapLocation(); }

        /// <summary>
        /// Construct a map location.
        /// Location is on default floor # 0.
        /// </summary>
        /// <param name="x"> X axis CRS position. </param>
        /// <param name="y"> Y axis CRS position. </param>
        [UsedImplicitly]
        public MapLocation(
            double x,
            double y) { _impl = new ZalvaTro.Wayfinding.MapLocation(x, y); }

        /// <summary>
        /// Construct a map location.
        /// Location has no zone.
        /// </summary>
        /// <param name="x">     X axis CRS position.         </param>
        /// <param name="y">     Y axis CRS position.         </param>
        /// <param name="floor"> Floor map location is on. </param>
        [UsedImplicitly]
        public MapLocation(
            double x,
            double y,
            int floor) { _impl = new ZalvaTro.Wayfinding.MapLocation(x, y, floor); }

        /// <summary>
        /// Construct a map location.
        /// </summary>
        /// <param name="x">     X axis CRS position.    </param>
        /// <param name="y">     Y axis CRS position.    </param>
        /// <param name="floor"> Floor map location is on.        </param>
        /// <param name="zone">  Zone map location localized to. </param>
        [UsedImplicitly]
        public MapLocation(
            double x,
            double y,
            int floor,
            string zone) { _impl = new ZalvaTro.Wayfinding.MapLocation(x, y, floor, zone); }

        /// <summary>
        /// Wraps the given instance as is, without cloning; FromImpl clones before calling this so
        /// the caller's instance is never shared.
        /// </summary>
        MapLocation(ZalvaTro.Wayfinding.MapLocation impl) { _impl = impl; }

        #endregion

        /// <summary>
        /// Indicates whether <see cref="Name" /> property is specified.
        /// </summary>
        /// <value>
        /// Always <c>False</c> since map location has no name.
        /// </value>
        [XmlIgnore]
        public override bool NameSpecified => false;

        /// <summary>
        /// XY position in map coordinate reference system (CRS).
        /// </summary>
        /// <value>
        /// Position in map CRS.
        /// </value>
        [ExternalProperty("property_position")]
        [UsedImplicitly]
        public virtual PointD Position
        {
            get { return _impl.Position; }
            set { _impl.Position = value; }
        }

        /// <summary>
        /// Gets or sets X axis map CRS position.
        /// </summary>
        /// <value>
        /// X axis position.
        /// </value>
        [XmlIgnore]
        public virtual double X
        {
            get { return _impl.X; }
            set { _impl.X = value; }
        }

        /// <summary>
        /// Gets or sets Y axis map CRS position.
        /// </summary>
        /// <value>
        /// Y axis position.
        /// </value>
        [XmlIgnore]
        public virtual double Y
        {
            get { return _impl.Y; }
            set { _impl.Y = value; }
        }

        /// <summary>
        /// Index of the floor the location is on.
        /// </summary>
        /// <value>
        /// Floor index.
        /// </value>
        [ExternalProperty("property_floor")]
        public virtual int Floor
        {
            get { return _impl.FloorIndex; }
            set { _impl.FloorIndex = value; }
        }

        /// <summary>
        /// Zone the location is localized to, if any.
        /// </summary>
        /// <value>
        /// Zone name or <c>Null</c>.
        /// </value>
        [ExternalProperty("property_zone")]
        [UsedImplicitly]
        public virtual string Zone
        {
            get { return _impl.Zone; }
            set { _impl.Zone = value; }
        }

        /// <summary>
        /// Gets or sets collection of location variables.
        /// </summary>
        /// <value>
        /// Map of variable names to values.
        /// </value>
        [XmlIgnore]
        public virtual IDictionary<string,string> Variables
        {
            get { return _impl.Variables; }
            // Changes the existing implementation dictionary in place rather than replacing it, so
            // the wrapped instance keeps the same dictionary object.
            set { ProcessDictionaryChange(_impl.Variables, value); }
        }

        /// <summary>
        /// Gets or sets database-serializable dictionary of location variables.
        /// </summary>
        /// <value>
        /// A serialized JSON document.
        /// </value>
        /// <remarks>
        /// <para>
        /// The DB schema assumes that <b>String</b> is the only type
        /// that will appear as the key or value of a variable, and provides
        /// a <b>varchar</b> field for each. However, this is not a strict
        /// extension or reduction of the Data Model Domain, which allows for
        /// other serializable object types in place of strings.
        /// </para>
        /// <para>
        /// The domain allows for an arbitrary number of named variables of
        /// unspecified types. The DB does not, since variables persist as
        /// a JSON document, where the value of property DbSerializableVariables
        /// is the JSON string.
        /// </para>
        /// <para>
        /// If a single absolutely-typed and non-nullable varchar column were
        /// to be created for each possible string variable name, up to the
        /// DB-imposed upper limit on field count, then the DB could support
        /// an restricted class of variables persisted as true columns, and
        /// retain strict backward and forward compatibility. Since field
        /// count is limited, and columns would be sparse leading to unused
        /// internal storage, that scheme is not currently viable. Instead 
        /// the DbSerializableVariables and SerializedVariables properties
        /// create an essentially opaque intermediary, which both schemes can
        /// reach. DB access will still be restricted while the property
        /// is in this form, but the domain will remain usable in either
        /// regime without interruption.
        /// </para>
        /// </remarks>
        [XmlIgnore]
        public virtual string DbSerializableVariables
        {
            get { return JsonDictionarySerializer.Serialize(Variables); }
            set
            {
                // Fills the implementation dictionary directly; how it treats entries already
                // present is up to the deserializer.
                JsonDictionarySerializer.Deserialize(value, _impl.Variables);
            }
        }

        /// <summary>
        /// Collection of location variables, in a serializable array form.
        /// </summary>
        /// <value>
        /// A array of name-value pair arrays.
        /// </value>
        [XmlArray("Variables")]
        [UsedImplicitly]
        public virtual string[][] SerializedVariables
        {
            get
            {
                var result = new List<string[]>(Variables.Count);
                foreach (var kv in Variables)
                {
                    // Entries with a null or empty name are left out of the serialized form, so
                    // they do not survive a round trip.
                    if (string.IsNullOrEmpty(kv.Key)) continue;
                    result.Add(new string[] {kv.Key, kv.Value});
                }

                return result.ToArray();
            }

            set
            {
                // Assigning replaces all variables: existing entries are cleared first, and a null
                // array leaves the collection empty.
                _impl.Variables.Clear();
                if (value == null) return;

                // Each inner array must hold at least a name and a value; a shorter one throws
                // IndexOutOfRangeException, and any elements past the second are ignored.
                foreach (var vv in value)
                {
                    var name = vv[0];
                    var val = vv[1];
                    // The indexer is used, so a repeated name keeps the last value rather than
                    // throwing.
                    _impl.Variables[name] = val;
                }
            }
        }

        /// <summary>
        /// Value of a named variable.
        /// </summary>
        /// <param name="name"> Variable name. </param>
        /// <returns>
        /// The variable value, or <c>Null</c> if not in the collection.
        /// </returns>
        [UsedImplicitly]
        public virtual string VariableValue(string name) { return _impl.VariableValue(name); }

        /// <summary>
        /// Value of a named variable.
        /// </summary>
        /// <param name="name"> Variable name. </param>
        /// <param name="value"> Receives variable value, or <c>Null</c> if not in the collection. </param>
        /// <returns>
        /// <c>True</c>, when variable is defined, <c>False</c> otherwise.
        /// </returns>
        public virtual bool TryGetVariableValue(
            [NotNull]
            string name,
            out string value) { return _impl.TryGetVariableValue(name, out value); }

        /// <summary>
        /// Deserialize a map location from its string form.
        /// </summary>
        /// <param name="s">
        /// String representating a map location.
        /// Leading and trailing white space is ignored.
        /// </param>
        /// <returns>
        /// Deserialized location, or <c>Null</c> if <paramref name="s" />
        /// is null or zero length.
        /// </returns>
        /// <exception cref="FormatException"> Unable to parse. </exception>
        [CanBeNull]
        public static MapLocation Parse([CanBeNull] string s)
        {
            MapLocation result = null;
            // Null, empty and all-whitespace text gives null instead of throwing.
            if (!string.IsNullOrWhiteSpace(s))
            {
                // Cultures are tried in order: current culture, then US culture (skipped when it
                // is the current culture), then invariant culture. The first one that succeeds
                // wins.
                result = Parse(s, CultureInfo.CurrentCulture);
                if ((result == null) && !(CultureInfo.CurrentCulture.Equals(I18n.UsCulture)))
                {
                    result = Parse(s, I18n.UsCulture);
                }
                if (result == null) result = Parse(s, CultureInfo.InvariantCulture);
                if (result == null)
                {
                    // Reached only when every culture has failed; each failed attempt is logged at
                    // debug level by the per-culture Parse.
                    throw new FormatException("Unable to parse map location from text \"" + s + "\".");
                }
            }

            return result;
        }

        /// <summary>
        /// Parse a locale-sensitive string into a MapLocation
        /// </summary>
        /// <remarks>
        /// Locale assumptions occur on the NumberFormat, so it is necessary to
        /// parse numbers in this way because strings being internationalized may
        /// be in a different culture (ie, tr-TR, etc).
        /// </remarks>
        /// <param name="text">   String to parse, culture sensitive to specified culture </param>
        /// <param name="culture"> Culture to parse data as </param>
        /// <returns> new MapLocation on success, else null </returns>
        private static MapLocation Parse(
            [NotNull] string text,
            [NotNull] CultureInfo culture)
        {
            // When the culture's decimal separator is a comma, the comma cannot also separate
            // fields, so semicolon is used. In a comma-decimal culture, "1,5;2,5;3" parses to
            // x=1.5, y=2.5, floor 3.
            var defaultSeparator = (culture.NumberFormat.CurrencyDecimalSeparator == ",") ?
                                       ';' : ',';

            MapLocation result = null;
            try
            {
                var fields = text.Split(defaultSeparator);
                // With comma as the separator, a single field means the text may be semicolon
                // separated, so it is split again on semicolons. For example, "1.5;2.5" under the
                // US culture gives x=1.5, y=2.5.
                if ((defaultSeparator == ',') && (fields.Length == 1))
                {
                    defaultSeparator = ';';
                    fields = text.Split(defaultSeparator);
                }

                // At least x and y are required. With fewer fields the result stays null and no
                // exception is thrown, so the caller moves on to the next culture.
                if (fields.Length >= 2)
                {
                    var x = double.Parse(fields[0], culture.NumberFormat);
                    var y = double.Parse(fields[1], culture.NumberFormat);

                    // The floor defaults to 0 and the zone to null when those fields are absent.
                    // Any fields past the fourth are ignored.
                    var floor = 0;
                    string zone = null;
                    if (fields.Length >= 3)
                    {
                        floor = int.Parse(fields[2], culture.NumberFormat);
                        if (fields.Length >= 4)
                        {
                            // The zone text is taken as is, without trimming, so spaces next to a
                            // separator become part of the zone name.
                            zone = fields[3];
                        }
                    }

                    result = new MapLocation(x, y, floor, zone);
                }
            }
            catch (FormatException)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Unable to parse map location from text \"" + text + "\" using"
                                             + " culture \"" + culture + "\".");
                }
            }

            return result;
        }

        /// <summary>
        /// Parsing that does not throw.
        /// </summary>
        /// <param name="s">      String representation to parse </param>
        /// <param name="result"> The resulting MapLocation if succeeded, else null </param>
        /// <returns> true unless <paramref name="s" /> could not be parsed </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool TryParse(
            string s,
            [CanBeNull] out MapLocation result)
        {
            // Any exception, including overflow, turns into a false return with a null result.
            // Null or blank input returns true with a null result.
            var match = false;
            try
            {
                result = Parse(s);
                match = true;
            }
            catch (Exception e)
            {
                Logging.Logger.Debug("Map location parse error.", e);
                result = null;
            }
            return match;
        }

        /// <summary>
        /// Test for equivalence of fields with another map location.
        /// </summary>
        /// <param name="obj">
        /// The map location, if any, to compare to this one.
        /// </param>
        /// <returns> <c>true</c> if values of all fields are equivalent. </returns>
        /// <seealso cref="M:System.Object.Equals(System.Object)" />
        public override bool Equals(object obj)
        {
            var that = obj as MapLocation;
            if (that == null) return false;
            // The reference check runs after the type check, so a null or foreign object is
            // rejected first.
            if (ReferenceEquals(this, obj)) return true;
            return _impl.Equals(that._impl);
        }

        /// <summary>
        /// <para>
        /// Hash code for the instance.
        /// </para>
        /// <para>
        /// The hash code for any two location instances that are
        /// equivalent, as reported by <see cref="Equals(object)"/>,
        /// is identical. The inverse is not necessarily true, unless
        /// the two instances are also two different references to the
        /// same location.
        /// </para>
        /// </summary>
        /// <returns>
        /// The hash code value for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the implementation instance, the same value that Equals compares, so equal
            // locations hash alike.
            return _impl.GetHashCode();
        }

        /// <summary>
        /// Gets whether the location has any variables.
        /// </summary>
        /// <value>
        /// <c>True</c> if there are any variables defined.
        /// </value>
        /// <seealso cref="Variables"/>
        [XmlIgnore]
        public virtual bool HasVariables => _impl.HasVariables;

        /// <summary>
        /// Convert to a string, including the floor index.
        /// </summary>
        /// <returns>
        /// Comma separated x, y, floor, and zone fields.
        /// </returns>
        public override string ToString() { return _impl.ToString(); }

        /// <summary>
        /// Convert to a string, optionally including the floor index.
        /// </summary>
        /// <param name="includeFloor">
        /// <c>True</c> to include the floor index, <c>False</c> to omit it.
        /// </param>
        /// <returns>
        /// Comma separated x, y, floor, and zone fields.
        /// </returns>
        public virtual string ToString(bool includeFloor) { return _impl.ToString(includeFloor); }

        /// <summary>
        /// Assign all property values from another source instance.
        /// </summary>
        /// <param name="source">
        /// An object instance to copy property values from.
        /// </param>
        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                // Throws InvalidCastException when source is not a MapLocation.
                var objSource = (MapLocation) source;
                Position = objSource.Position;
                Floor = objSource.Floor;
                Zone = objSource.Zone;
                // When cloning, the dictionary is copied; otherwise the source's dictionary is
                // passed on. In both cases the Variables setter merges it into this instance's own
                // dictionary.
                Variables = Cloning ? CloneDictionary(objSource.Variables) : objSource.Variables;
            }
        }

        /// <summary>
        /// Creates a copy that is an implementation supplier
        /// <see cref="ZalvaTro.Wayfinding.MapLocation"/> instance.
        /// </summary>
        /// <returns>
        /// A new <see cref="ZalvaTro.Wayfinding.MapLocation"/> instance that
        /// has the same effective value as this instance.
        /// </returns>
        public virtual ZalvaTro.Wayfinding.MapLocation ToImpl() { return (ZalvaTro.Wayfinding.MapLocation) _impl.Clone(); }

        /// <summary>
        /// Wrap a supplied implementation instance in a new data model instance.
        /// </summary>
        /// <param name="impl"> The instance to wrap. </param>
        /// <returns> A new instance that wraps the argument. </returns>
        [NotNull]
        public static MapLocation FromImpl([NotNull] ZalvaTro.Wayfinding.MapLocation impl) { return new MapLocation((ZalvaTro.Wayfinding.MapLocation) impl.Clone()); }
    }
}
