/*
 * Records one translated output file: its save path, the hash of the translation and the sources
 * it was built from. Dirty tracks whether any of that changed. The mutating helpers set Dirty only
 * when a stored value actually differs, so rewriting a value with what it already held leaves
 * Dirty false. Sources is serialized as Source elements, and ValidTranslationHash and Dirty are
 * not serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace RENRORIX.RENRORIXDownload
{
	public class TranslatedCacheFile
	{
		private readonly List<TranslatedCacheSource> _SourceFiles = new List<TranslatedCacheSource>();

		public string SavePath { get; set; }

		public string TranslatedHash { get; set; }

		[XmlIgnore]
		public bool ValidTranslationHash
		{
			get
			{
				return !string.IsNullOrEmpty(TranslatedHash);
			}
			set
			{
				// Setting true has no effect. Setting false clears the hash and marks the file
				// dirty only if a hash was present.
				if (!value && !string.IsNullOrEmpty(TranslatedHash))
				{
					TranslatedHash = string.Empty;
					Dirty = true;
				}
			}
		}

		[XmlArrayItem("Source")]
		public TranslatedCacheSource[] Sources
		{
			get
			{
				// Returns a new array on each read, but its elements are the stored objects, so
				// editing one changes the record.
				return _SourceFiles.ToArray();
			}
			set
			{
				_SourceFiles.Clear();
				if (value != null)
				{
					_SourceFiles.AddRange(value);
				}
			}
		}

		[XmlIgnore]
		public bool Dirty { get; set; }

		/// <summary>
		/// Returns the first source whose retrieval flag matches and whose Url matches ignoring
		/// case. It returns null for a null or empty url or when nothing matches.
		/// </summary>
		public TranslatedCacheSource GetSource(string url, bool zalvatroServices)
		{
			if (string.IsNullOrEmpty(url))
			{
				return null;
			}
			TranslatedCacheSource translatedCacheSource = null;
			IEnumerable<TranslatedCacheSource> enumerable = from a in Sources
				where a.ZalvatroServiceRetrieval == zalvatroServices && url.Equals(a.Url, StringComparison.OrdinalIgnoreCase)
				select a;
			TranslatedCacheSource[] array = enumerable as TranslatedCacheSource[] ?? enumerable.ToArray();
			if (array.Any() && array[0] != null)
			{
				translatedCacheSource = array[0];
			}
			return translatedCacheSource;
		}

		public TranslatedCacheSource GetOrCreateSource(string url, bool zalvatroServices)
		{
			TranslatedCacheSource translatedCacheSource = GetSource(url, zalvatroServices);
			if (translatedCacheSource == null)
			{
				translatedCacheSource = new TranslatedCacheSource
				{
					Url = url,
					ZalvatroServiceRetrieval = zalvatroServices
				};
				Sources = new TranslatedCacheSource[1]
				{
					translatedCacheSource
				};
				Dirty = true;
			}
			return translatedCacheSource;
		}

		/// <summary>
		/// Clears the translation hash and every source hash. Dirty is set only if at least one of
		/// them was non-empty.
		/// </summary>
		public void ChangedSourceInfo()
		{
			if (ValidTranslationHash)
			{
				Dirty = true;
			}
			ValidTranslationHash = false;
			if (Sources != null && Sources.Any())
			{
				foreach (TranslatedCacheSource translatedCacheSource in Sources)
				{
					if (!string.IsNullOrEmpty(translatedCacheSource.Hash))
					{
						Dirty = true;
					}
					translatedCacheSource.Hash = string.Empty;
				}
			}
		}

		public bool AllSourceDownloadSuccessful()
		{
			// A file with no sources counts as not successful.
			bool result = false;
			if (Sources != null && Sources.Any())
			{
				result = Sources.All((TranslatedCacheSource s) => s.LastDownloadSuccessful);
			}
			return result;
		}

		public void SetFileSourceIsSuccess(bool val)
		{
			if (Sources != null && Sources.Any())
			{
				foreach (TranslatedCacheSource translatedCacheFile in Sources)
				{
					// Marks dirty only for a source whose flag actually flips.
					if (translatedCacheFile.LastDownloadSuccessful != val)
					{
						Dirty = true;
					}
					translatedCacheFile.LastDownloadSuccessful = val;
				}
			}
		}
	}
}
