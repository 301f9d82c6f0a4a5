using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Wayfinding
{
  [Serializable]
  public class Asset : BaseLevel
  {
    #region Properties

    /// <summary>
    /// Indicates whether the Name property has a value different from its default value
    /// </summary>
    [XmlIgnore]
    public override bool NameSpecified
    {
      // Asset doesn't have a name
      get { return false; }
    }

    [ExternalProperty("property_mapLocation")]
    public virtual MapLocation Location
    {
      get { return _location; }
      // The change goes through ProcessChange rather than a plain assignment, unlike EgressId.
      set { this.ProcessChange(ref _location, value); }
    }

    [XmlIgnore]    
    [ExternalProperty("property_attributes")]
    public virtual IEnumerable<string> Attributes
    {
      get { return _attributes; }
      // The existing list is updated in place through ProcessListChange, and the field is never
      // replaced.
      set { this.ProcessListChange(_attributes, value, string.Empty); }
    }

    public virtual void AddAttribute(string attribute )
    {
      // This writes the list directly and skips the ProcessListChange path that the Attributes
      // setter uses.
      _attributes.Add(attribute);
    }

    public virtual void RemoveAttributeAt(int index)
    {
      _attributes.RemoveAt(index);
    }

    [XmlArray("Attributes")]
    public virtual string[] SerializableAttributes
    {
      // Gives a new array on each read, so changing the returned array leaves the asset unchanged.
      get { return new List<string>(Attributes).ToArray(); }
      // A null value makes the List constructor throw ArgumentNullException.
      set { Attributes = new List<string>(value); }
    }

    [ExternalProperty("property_egressId")]
    public virtual string EgressId
    {
      get { return _egressId; }
      set { _egressId = value; }
    }

    #endregion


    #region Methods

    protected override IList<ILevel> DependentPersistentItems
    {
      get
      {
        List<ILevel> dependentItems = new List<ILevel>(base.DependentPersistentItems);

        if (this.Location != null)
        {
          dependentItems.Add(this.Location);
        }

        return dependentItems;
      }
    }

    /// <summary>
    /// Gets a human readable description of this asset instance
    /// </summary>
    public override string ToString()
    {
      // The separator switches to ';' when the current culture uses ',' as its decimal separator,
      // so numbers inside the location text stay readable. For example, with a ',' separator the
      // text is "loc;exit;a;b".
      char separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator == "," ? ';' : ',';
      string result = (this.Location == null ? "(null)" : this.Location.ToString());
      if (!String.IsNullOrEmpty(this.EgressId))
      {
        result += separator + this.EgressId;
      }
      if (this.Attributes != null && this.Attributes.Any())
      {
        result += separator + string.Join(separator.ToString(), this.Attributes);
      }

      return result;
    }

    /// <summary>
    /// Checks asset equality
    /// </summary>
    /// <param name="obj">Object to compare this instance with.</param>
    /// <returns>True if both asset instances are equal, else false</returns>
    public override bool Equals(object obj)
    {
      Asset that = obj as Asset;
      if (that == null) return false;
      // This runs after the null and type check, so for a non-Asset argument the reference check
      // is never reached.
      if (Object.ReferenceEquals(this, obj)) return true;

      // Do not process Name property for equality check, since it is not a key property for identification (but id is)
      return EqualsHelpers.ListEquals(this.Attributes, that.Attributes) &&
          EqualsHelpers.ObjectEquals(this.Location, that.Location) &&
          EqualsHelpers.ObjectEquals(this.EgressId, that.EgressId);
    }

    /// <summary>
    /// Returns a hash code for the instance
    /// </summary>
    /// <returns>int that represents the hash code of this instance</returns>
    public override int GetHashCode()
    {
      // Do not process Name property for hash code calculation, since it is not a key property for identification (but id is)
      return Util.HashHelper.GetHashCode(Location, 
        EgressId, 
        Util.HashHelper.GetHashCode(Attributes));
    }

    /// <summary>
    /// Copies the state of the given source object to the current instance.
    /// </summary>
    /// <param name="source">The source to get state from.</param>
    public override void Assign( object source )
    {
      if (Object.ReferenceEquals(this, source)) return;

      base.Assign(source);
      // The 'as' cast gives null for a non-Asset source, so the next line then throws
      // NullReferenceException.
      Asset asset = source as Asset;
      this.Location = Cloning ? this.Clone(asset.Location) : asset.Location;
      // When cloning, the attributes are copied so the two assets don't share one enumerable.
      this.Attributes = Cloning ? this.CloneEnumerable(asset.Attributes) : asset.Attributes;
      this.EgressId = asset.EgressId;
    }

    /// <summary>
    /// Gets a Asset (Spec) instance build with the current ContentManager.DataModel.Wayfinding.Asset's state
    /// </summary>
    /// <returns>A ZalvaTro.Wayfinding.Asset</returns>
    public virtual ZalvaTro.Wayfinding.Asset ToImpl()
    {
      // Location is dereferenced here, so an asset with no location throws.
      return new ZalvaTro.Wayfinding.Asset
      {
        EgressId = this.EgressId,
        Location = this.Location.ToImpl(),
        Attributes = this.Attributes
      };
    }

    /// <summary>
    /// Gets a ContentManager.DataModel.Wayfinding.Asset build with the ZalvaTro.Wayfinding.Asset (Spec) that is passed
    /// </summary>
    /// <param name="impl">The implementation (Spec object) object to build from</param>
    /// <returns>An Asset (DataModel.Wayfinding compatible object)</returns>
    public virtual ContentManager.DataModel.Wayfinding.Asset FromImpl(ZalvaTro.Wayfinding.Asset impl)
    {
      // This builds a new asset and leaves this instance unchanged.
      return new ContentManager.DataModel.Wayfinding.Asset
      {
        EgressId = impl.EgressId,
        Location = MapLocation.FromImpl(impl.Location),
        Attributes = impl.Attributes
      };
    }

    #endregion

    #region Fields

    MapLocation _location;
    string _egressId;
    IList<string> _attributes = new List<string>();

    #endregion
  }
}
