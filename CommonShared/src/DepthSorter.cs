using System.Collections.Generic;

namespace CommonShared
{
    /// <summary>
    /// Orders layer depths from back to front (highest depth first), the same order as the render
    /// list. Equal depths compare as equal.
    /// </summary>
    public class DepthSorter : IComparer<float>
    {
        public int Compare(float x, float y)
        {
            return y.CompareTo(x);
        }
    }
}
