using System;

namespace ContentManager.Util
{
    /// <summary>
    /// Random numbers that any thread may draw at the same time.
    /// </summary>
    public static class ThreadSafeRandom
    {
        public static int Next()
        {
            return Random.Shared.Next();
        }

        /// <summary>
        /// A number from lower up to, but not including, upper.
        /// </summary>
        public static int Next(int lower, int upper)
        {
            return Random.Shared.Next(lower, upper);
        }
    }
}
