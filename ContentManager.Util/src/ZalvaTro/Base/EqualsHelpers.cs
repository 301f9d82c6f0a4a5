using System;
using System.Collections.Generic;
using ContentManager.Util;

namespace ZalvaTro.Base
{
    /// <summary>
    /// Null-safe equality and hashing of objects, sequences and dictionaries.
    /// </summary>
    public static class EqualsHelpers
    {
        /// <summary>
        /// A null mine equals only a null theirs; otherwise the instance's own Equals decides.
        /// </summary>
        public static bool ObjectEquals<T>(T mine, T theirs)
        {
            if (mine != null)
            {
                return mine.Equals(theirs);
            }
            return theirs == null;
        }

        public static bool ListEquals<T>(IEnumerable<T> mine, IEnumerable<T> theirs)
        {
            return ListEquals(mine, theirs, (x, y) => ObjectEquals(x, y));
        }

        /// <summary>
        /// Order-sensitive, and the lengths must match: [1,2] and [1,2,3] are not equal.
        /// </summary>
        public static bool ListEquals<T>(IEnumerable<T> mine, IEnumerable<T> theirs, Func<T, T, bool> comparer)
        {
            if (mine == null || theirs == null)
            {
                return mine == null && theirs == null;
            }
            if (ReferenceEquals(mine, theirs))
            {
                return true;
            }

            using (var myEnumerator = mine.GetEnumerator())
            using (var theirEnumerator = theirs.GetEnumerator())
            {
                bool myMore = myEnumerator.MoveNext();
                bool theirMore = theirEnumerator.MoveNext();
                while (myMore && theirMore)
                {
                    if (!comparer(myEnumerator.Current, theirEnumerator.Current))
                    {
                        return false;
                    }
                    myMore = myEnumerator.MoveNext();
                    theirMore = theirEnumerator.MoveNext();
                }
                return !myMore && !theirMore;
            }
        }

        /// <summary>
        /// Equal when both are null, or both hold the same keys with equal values; the order of
        /// the entries does not matter.
        /// </summary>
        public static bool DictionaryEquals<K, V>(IDictionary<K, V> mine, IDictionary<K, V> theirs)
        {
            if (mine == null || theirs == null)
            {
                return mine == null && theirs == null;
            }
            if (ReferenceEquals(mine, theirs))
            {
                return true;
            }
            if (mine.Count != theirs.Count)
            {
                return false;
            }
            foreach (var kv in mine)
            {
                V value;
                if (!theirs.TryGetValue(kv.Key, out value) || !ObjectEquals(kv.Value, value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Hash of the elements in order; 0 for a null list.
        /// </summary>
        public static int ListGetHashCode<T>(IEnumerable<T> list)
        {
            return list == null ? 0 : HashHelper.GetHashCode(list);
        }

        public static int ObjectGetHashCode<T>(T obj)
        {
            return obj == null ? 0 : obj.GetHashCode();
        }
    }
}
