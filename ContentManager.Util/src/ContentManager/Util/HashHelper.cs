using System;
using System.Collections;

namespace ContentManager.Util
{
    /// <summary>
    /// Combines the hash codes of several values into one. A sequence argument (other than a
    /// string) is hashed element by element, so two lists with equal contents hash alike. A
    /// dictionary is hashed by its values only, without regard to their order, since its keys may
    /// match under a comparer (such as one that ignores case) that their hash codes do not follow.
    /// </summary>
    public static class HashHelper
    {
        private const int Seed = 17;
        private const int Factor = 31;

        public static int GetHashCode<T1>(T1 arg1)
        {
            return Combine(Seed, HashOf(arg1));
        }

        public static int GetHashCode<T1, T2>(T1 arg1, T2 arg2)
        {
            return Combine(GetHashCode(arg1), HashOf(arg2));
        }

        public static int GetHashCode<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3)
        {
            return Combine(GetHashCode(arg1, arg2), HashOf(arg3));
        }

        public static int GetHashCode<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return Combine(GetHashCode(arg1, arg2, arg3), HashOf(arg4));
        }

        public static int GetHashCode<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
        {
            return Combine(GetHashCode(arg1, arg2, arg3, arg4), HashOf(arg5));
        }

        public static int GetHashCode<T1, T2, T3, T4, T5, T6>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6)
        {
            return Combine(GetHashCode(arg1, arg2, arg3, arg4, arg5), HashOf(arg6));
        }

        public static int GetHashCode<T>(params T[] args)
        {
            int hash = Seed;
            if (args != null)
            {
                foreach (T arg in args)
                {
                    hash = Combine(hash, HashOf(arg));
                }
            }
            return hash;
        }

        /// <summary>
        /// Hash that matches <see cref="Text.StringsMatch"/>: case is ignored, and null and empty
        /// both give 0.
        /// </summary>
        public static int GetFuzzyHashCode(string s)
        {
            return String.IsNullOrEmpty(s) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(s);
        }

        private static int HashOf(object value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value is string)
            {
                return value.GetHashCode();
            }

            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                int sum = 0;
                foreach (object item in dictionary.Values)
                {
                    sum = unchecked(sum + HashOf(item));
                }
                return sum;
            }

            IEnumerable sequence = value as IEnumerable;
            if (sequence != null)
            {
                int hash = Seed;
                foreach (object item in sequence)
                {
                    hash = Combine(hash, HashOf(item));
                }
                return hash;
            }

            return value.GetHashCode();
        }

        private static int Combine(int hash, int valueHash)
        {
            return unchecked((hash * Factor) + valueHash);
        }
    }
}
