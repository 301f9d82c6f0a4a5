/*
 * Null-tolerant extension methods that the data model's Equals and GetHashCode overrides use for
 * structural comparison. Two nulls are equal, one null against a non-null is unequal, and the same
 * reference is equal without walking the contents. Dictionary equality ignores order. List
 * equality is positional. Dictionary hashing covers only the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public static class EqualsHelpers
    {
        /// <summary>
        /// Looks up each of mine's keys in theirs, compares the values with ObjectEquals, then
        /// requires equal counts. For example, mine {a:1} against theirs {a:1,b:2} passes the loop
        /// but fails the count check (1 versus 2).
        /// </summary>
        public static bool DictionaryEquals<K, T>(this IDictionary<K, T> mine, IDictionary<K, T> theirs)
        {
            bool areEqual = true;
            if (mine == null && theirs != null || mine != null && theirs == null)
            {
                areEqual = false;
            }

            if (areEqual && mine != null && mine != theirs)
            {
                foreach (var kv in mine)
                {
                    T val;
                    // The lookup uses theirs' key comparer, so with dictionaries built on
                    // different comparers the result can depend on argument order.
                    if (!theirs.TryGetValue(kv.Key, out val) || !kv.Value.ObjectEquals(val))
                    {
                        areEqual = false;
                        break;
                    }
                }
                areEqual &= (mine.Count == theirs.Count);
            }

            return areEqual;
        }

        public static bool ListEquals<T>(this IEnumerable<T> mine, IEnumerable<T> theirs)
        {
            return ListEquals<T>(mine, theirs, (x, y) => x.ObjectEquals(y));
        }

        /// <summary>
        /// Advances both sequences in step and stops at the first pair the comparer rejects.
        /// Leftover elements on either side make the result false: [1,2] against [1,2,3] compares
        /// two pairs, then finds theirs still has an element.
        /// </summary>
        public static bool ListEquals<T>(this IEnumerable<T> mine, IEnumerable<T> theirs, Func<T, T, bool> comparer)
        {
            bool areEqual = true;
            if (mine == null && theirs != null || mine != null && theirs == null)
            {
                areEqual = false;
            }

            if (areEqual && mine != null && mine != theirs)
            {
                var myEnumerator = mine.GetEnumerator();
                var theirEnumerator = theirs.GetEnumerator();
                bool satisfied = myEnumerator.MoveNext();
                bool theirsSatisfied = theirEnumerator.MoveNext();
                while (satisfied && theirsSatisfied)
                {
                    T myCurrent = myEnumerator.Current;
                    T theirCurrent = theirEnumerator.Current;
                    if (!comparer(myCurrent, theirCurrent))
                    {
                        areEqual = false;
                        break;
                    }
                    satisfied = myEnumerator.MoveNext();
                    theirsSatisfied = theirEnumerator.MoveNext();
                }
                if (areEqual && (satisfied || theirsSatisfied))
                {
                    areEqual = false;
                }
            }

            return areEqual;
        }

        /// <summary>
        /// A non-null mine decides through its own Equals override. A null mine equals only a null
        /// theirs.
        /// </summary>
        public static bool ObjectEquals<T>(this T mine, T theirs)
        {
            if (mine != null)
            {
                return mine.Equals(theirs);
            }

            return theirs == null;
        }

        /// <summary>
        /// Returns 0 for a null map. Keys are not hashed, which stays consistent with
        /// DictionaryEquals because equal dictionaries hold equal values.
        /// </summary>
        public static int DictionaryGetHashCode<K, V>(this IDictionary<K, V> map)
        where V : class
        {
            int res = 0;
            if (map != null)
            {
                res = HashHelper.GetHashCode(map.Values);
            }

            return res;
        }

        public static int ListGetHashCode<T>(this IEnumerable<T> list)
        where T : class
        {
            int hash = 0;
            if (list != null)
            {
                hash = HashHelper.GetHashCode(list);
            }

            return hash;
        }

        /// <summary>
        /// Returns 0 for null, matching ObjectEquals, which treats two nulls as equal.
        /// </summary>
        public static int ObjectGetHashCode<T>(this T obj)
        where T : class
        {
            if (obj != null)
            {
                return obj.GetHashCode();
            }

            return 0;
        }
    }
}
