/*
 * Holds three options: a byte limit that the constructor raises to at least 20000, a sparse-hash
 * flag, and a list of file extensions kept trimmed and free of blanks. HasFullHashExtension tests
 * a path's extension against that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel
{
    [Serializable]
    public class ContentManifestOptions
    {
        public long MaxBytesToHash { get; set; }
        public bool ComputeSparseHashValues { get; set; }

        private string[] _fullHashComputationExtensions;
        public string[] FullHashComputationExtensions
        {
            get { return _fullHashComputationExtensions; }
            set
            {
                // Never stores null: null becomes an empty array, each entry is trimmed, and null
                // or blank entries are dropped, e.g. {" .mp4 ", null, "  "} becomes {".mp4"}.
                if (value == null) _fullHashComputationExtensions = new string[0];
                else
                {
                    _fullHashComputationExtensions = value.Select(ext => ext == null ? string.Empty : ext.Trim())
                    .Where(ext => !string.IsNullOrEmpty(ext))
                    .ToArray();
                }
            }
        }

        public ContentManifestOptions()
            : this(20000L,
                   true,
                   null)
        {
        }

        public ContentManifestOptions(long maxBytesToHash, bool computeSparseHashValues, IEnumerable<string> fullHashComputationExtensions)
        {
            // Only the constructor clamps: 5000 becomes 20000 and 50000 stays, but a later set of
            // MaxBytesToHash is not checked.
            MaxBytesToHash = Math.Max(maxBytesToHash, 20000);
            ComputeSparseHashValues = computeSparseHashValues;
            FullHashComputationExtensions = fullHashComputationExtensions == null ?
                new string[0] : fullHashComputationExtensions.ToArray();
        }

        public bool HasFullHashExtension(string path)
        {
            try
            {
                // GetExtension keeps the leading dot, so a listed ".mp4" matches "a/B.MP4" while
                // "mp4" never matches; a null path gives a null extension and so false.
                string pathExt = System.IO.Path.GetExtension(path);
                return FullHashComputationExtensions.Any(fullHashExt => string.Equals(fullHashExt, pathExt, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("ContentManifestEntryBuilder.HasFullHashExtension failed.", ex);
                return false;
            }
        }
    }
}
