using System;
using System.IO;

namespace ContentManager.Util
{
    /// <summary>
    /// Folders the content tools keep their files in.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// Where local copies of downloaded live-data documents are kept, below the user's local
        /// application data.
        /// </summary>
        public static string LocalContentCachePath { get; } =
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ContentCache");
    }
}
