using System;
using System.Collections.Generic;

namespace CommonShared
{
    /// <summary>
    /// Orders keys from low to high. Equal keys never compare as equal: the new one goes after
    /// the ones already there, so a SortedList keyed with it takes duplicate keys in the order
    /// they are added.
    /// </summary>
    public class AscendingComparer<T> : IComparer<T> where T : IComparable<T>
    {
        public int Compare(T x, T y)
        {
            int result = x.CompareTo(y);
            return result == 0 ? 1 : result;
        }
    }

    /// <summary>
    /// Orders keys from high to low, with equal keys kept in the order they are added, as
    /// AscendingComparer does.
    /// </summary>
    public class DescendingComparer<T> : IComparer<T> where T : IComparable<T>
    {
        public int Compare(T x, T y)
        {
            int result = y.CompareTo(x);
            return result == 0 ? 1 : result;
        }
    }
}
