/*
 * Keeps a list of manifest entries and finds the first entry that matches a hash value, a hash
 * value plus path, or a file name plus relative directory; each lookup returns null when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace ContentManager.DataModel {
    [Serializable]
	public class ContentManifest {

		List<ContentManifestEntry> _entries = new List<ContentManifestEntry>();

		public ContentManifest ()
		{
		}


		public virtual List<ContentManifestEntry> Entries {
			get { return _entries; }
			set { _entries = value; }
		}


		public ContentManifestEntry FindByHashValue(String hashValue)
		{

			return _entries.FirstOrDefault(entry => entry.Matches(hashValue));

		}


		public ContentManifestEntry FindByHashValueAndPath(String hashValue, String path)
		{
			// The path comparison ignores case.
			return _entries.FirstOrDefault(entry => entry.Matches(hashValue) && String.Equals(entry.Path, path, StringComparison.OrdinalIgnoreCase));
		}


		public ContentManifestEntry FindByNameAndRelativeDir(String fileName, String relativeDir)
		{
			// The ternary applies to the whole `||` expression: with an empty relative directory
			// and an entry without relative dirs, the name alone decides; otherwise HasRelativeDir
			// must also pass.
			return _entries.FirstOrDefault(entry => String.Equals(entry.FileName, fileName, StringComparison.OrdinalIgnoreCase)
				   && (!String.IsNullOrEmpty(relativeDir) || entry.HasRelativeDirs ? entry.HasRelativeDir(relativeDir) : true));

		}

	}
}
