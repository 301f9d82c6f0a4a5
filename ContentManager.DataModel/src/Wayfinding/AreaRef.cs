using System;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
  /// <summary>
  /// Holds the attribute values of one area. Equality and hashing use only those values.
  /// </summary>
  public class AreaRef : ICloneable
  {
    #region Properties
    public AreaRef () { }

    /// <summary>
    /// Area's attribute value
    /// </summary>
    public virtual string[] AttributeValues { get; set; }
    #endregion

    #region Methods

    public override bool Equals(object obj)
    {
      AreaRef that = obj as AreaRef;
      return (that != null &&
          ZalvaTro.Base.EqualsHelpers.ListEquals(AttributeValues, that.AttributeValues));
    }

    /// <summary>
    /// Calculates a hash code for this instance
    /// </summary>
    /// <returns>int.  The hash code for this instance.</returns>
    public override int GetHashCode()
    {
      // A null array hashes to 0, so every AreaRef without values lands in the same bucket.
      if (AttributeValues != null)
      {
        return HashHelper.GetHashCode(AttributeValues);
      }
      return 0;
    }

    public virtual object Clone()
    {
      return new AreaRef
             {
                 AttributeValues = CollectionsUtil.Clone(AttributeValues)
             };
    }
    #endregion
  }
}
