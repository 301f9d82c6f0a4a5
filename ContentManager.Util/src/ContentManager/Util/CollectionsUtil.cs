using System;
using System.Collections.Generic;

namespace ContentManager.Util
{
    /// <summary>
    /// Copying and shuffling of arrays and lists.
    /// </summary>
    public static class CollectionsUtil
    {
        /// <summary>
        /// A new array with the same elements; null stays null.
        /// </summary>
        public static T[] Clone<T>(T[] source)
        {
            return source == null ? null : (T[])source.Clone();
        }

        /// <summary>
        /// A new array holding a clone of each element; null elements stay null.
        /// </summary>
        public static T[] DeepClone<T>(T[] source) where T : ICloneable
        {
            if (source == null)
            {
                return null;
            }
            var result = new T[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                result[i] = source[i] == null ? default(T) : (T)source[i].Clone();
            }
            return result;
        }

        /// <summary>
        /// Shuffles the list in place; every order is equally likely (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = ThreadSafeRandom.Next(0, i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
