/*
 * Describes one file in a content manifest. It holds a path whose backslashes are normalized to
 * the platform separator, a file name derived from that path and cached until the path changes,
 * and a hash value with the method and byte count used for it. It also carries an optional, lazily
 * created list of relative directories for the file. Matches compares hashes without regard to
 * case. Clone builds a new entry through Assign, which gives the copy its own RelativeDirs list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class ContentManifestEntry : ICloneable
    {
        private string _fileName;
        private HashValueMethod _hashMethod;
        private string _path = String.Empty;
        private string _hashValue = String.Empty;
        /// <summary>
        /// Starts at -1 until a byte count is assigned.
        /// </summary>
        private long _hashByteCount = -1L;

        public ContentManifestEntry() { }

        /// <summary>
        /// Gets or sets the string representing the file name and path relative to
        /// the UploadDir of the MediaApplet.
        /// </summary>
        public virtual string Path
        {
            get { return _path; }
            set
            {
                // Null is stored as-is. On Windows "a\b.txt" is unchanged; on Unix-like platforms
                // it becomes "a/b.txt".
                if (value != null)
                    value = value.Replace('\\', System.IO.Path.DirectorySeparatorChar);
                _path = value;
                // Clears the cached name so that FileName recomputes from the new path on its next
                // read.
                InvalidateFileName();
            }
        }

        private void InvalidateFileName()
        {
            this._fileName = null;
        }

        [XmlIgnore]
        public string FileName
        {
            get
            {
                // A null path makes GetFileName return null, so in that case the cache stays null
                // and is recomputed on every read.
                if (this._fileName == null)
                {
                    // We want to cache this value for a little while, because otherwise there may
                    // be a fair amount of memory management goin' on here...
                    try
                    {
                        this._fileName = System.IO.Path.GetFileName(_path);
                    }
                    catch
                    {
                        // Any exception from GetFileName is swallowed and an empty name is cached,
                        // so FileName never throws for a malformed path.
                        this._fileName = String.Empty;
                    }
                }
                return this._fileName;
            }
        }

        [XmlIgnore]
        public bool HasRelativeDirs
        {
            get { return RelativeDirs != null && RelativeDirs.Any(); }
        }

        public bool HasRelativeDir(string relativeDir)
        {
            // Returns false when the list is null or empty. Otherwise the match ignores case, so
            // "Media" matches "media".
            return HasRelativeDirs && RelativeDirs.Any(entryRelativeDir => entryRelativeDir.Equals(relativeDir, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets or sets the list of the relative directories this file should be uploaded to.
        /// </summary>
        public virtual List<string> RelativeDirs
        {
            get;
            set;
        }

        public void AddRelativeDir(string relativeDir)
        {
            // Duplicates are not filtered, so adding the same directory twice stores it twice.
            EnsureRelativeDirsCreated();
            RelativeDirs.Add(relativeDir);
        }

        private void EnsureRelativeDirsCreated()
        {
            if (RelativeDirs == null)
            {
                RelativeDirs = new List<string>();
            }
        }

        /// <summary>
        /// Gets or sets the System.String representing a hash of the file.
        /// </summary>
        public virtual string HashValue
        {
            get { return _hashValue; }
            set { _hashValue = value; }
        }

        public enum HashValueMethod
        {
            EntireFile,
            Sparse,
        }

        public HashValueMethod HashMethod
        {
            get { return _hashMethod; }
            set { _hashMethod = value; }
        }

        public Int64 HashByteCount
        {
            get
            {
                return _hashByteCount;
            }
            set
            {
                this._hashByteCount = value;
            }
        }

        public virtual bool Matches(string hashValue)
        {
            // Uses an ordinal, case-insensitive comparison: "ABC" matches "abc", and a null stored
            // hash matches only a null argument.
            return String.Equals(HashValue, hashValue, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return String.Format("{0}, Hash={1}, HashMethod={2}, HashByteCount={3}", FileName, _hashValue, _hashMethod, _hashByteCount);
        }

        protected virtual void Assign(ContentManifestEntry source)
        {
            HashValue = source.HashValue;
            HashMethod = source.HashMethod;
            HashByteCount = source.HashByteCount;
            Path = source.Path;
            // Copies the list instead of sharing it, so later changes to the source's RelativeDirs
            // do not reach this entry.
            RelativeDirs = source.RelativeDirs == null ? null : new List<string>(source.RelativeDirs);
        }

        public virtual object Clone()
        {
            var clone = new ContentManifestEntry();
            // Path goes through its setter inside Assign, so the clone's cached file name starts
            // cleared and is derived afresh.
            clone.Assign(this);
            return clone;
        }
    }
}
