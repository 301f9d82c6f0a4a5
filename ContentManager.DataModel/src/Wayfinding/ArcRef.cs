using System;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
  /// <summary>
  /// A reference to one arc: its end node indexes, its inner path points and the areas on each
  /// side.
  /// </summary>
  public class ArcRef : ICloneable
  {
    #region Properties
    public ArcRef () { }

    /// <summary>
    /// Arc's from-node index
    /// </summary>
    public virtual int FromNodeIndex { get; set; }

    /// <summary>
    /// Arc's to-node index
    /// </summary>
    public virtual int ToNodeIndex { get; set; }

    /// <summary>
    /// Arc's path
    /// </summary>
    public virtual PointD[] InnerPoints { get; set; }

    /// <summary>
    /// Left-side area's index
    /// </summary>
    public virtual int LeftAreaIndex { get; set; }

    /// <summary>
    /// Right-side area's index
    /// </summary>
    public virtual int RightAreaIndex { get; set; }
    #endregion

    #region Methods

    public override bool Equals(object obj)
    {
      ArcRef that = obj as ArcRef;
      return (that != null &&
          FromNodeIndex == that.FromNodeIndex &&
          ToNodeIndex == that.ToNodeIndex &&
          ZalvaTro.Base.EqualsHelpers.ListEquals(InnerPoints, that.InnerPoints) &&
          LeftAreaIndex == that.LeftAreaIndex &&
          RightAreaIndex == that.RightAreaIndex);
    }

    /// <summary>
    /// Calculates a hash code for this instance
    /// </summary>
    /// <returns>int.  The hash code for this instance.</returns>
    public override int GetHashCode()
    {
      // A null point array hashes to 0, and that value is then combined with the index fields.
      int innerPointsHash = InnerPoints == null ? 0 : HashHelper.GetHashCode(InnerPoints);
      return HashHelper.GetHashCode(
          FromNodeIndex,
          ToNodeIndex,
          innerPointsHash,
          LeftAreaIndex,
          RightAreaIndex);
    }

    public virtual object Clone()
    {
      return new ArcRef
             {
                 FromNodeIndex = FromNodeIndex,
                 ToNodeIndex = ToNodeIndex,
                 InnerPoints = CollectionsUtil.Clone(InnerPoints),
                 LeftAreaIndex = LeftAreaIndex,
                 RightAreaIndex = RightAreaIndex
             };
    }
    #endregion
  }
}
