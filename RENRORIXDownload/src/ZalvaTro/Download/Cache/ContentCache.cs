using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.Download.Cache
{
	/// <summary>
	/// Process-wide in-memory cache. The list runs oldest first and newest last, and it is guarded
	/// by locking the list itself.
	/// </summary>
	public static class ContentCache
	{
		public const Int32 DefaultRemovalPercentage = 25;
		static Int32 MaxDocuments = 50;
		static readonly List<CachedDocument> _documents = new List<CachedDocument>(MaxDocuments);
		static String _localCopyDirectory;
		static readonly Object _directoryLock = new Object();
		static Boolean _isDisposed;

		static ContentCache()
		{
			// The setting string is empty, so the default limit of 50 stays in effect.
			var memoryCacheSize = String.Empty;
			if (!String.IsNullOrEmpty(memoryCacheSize))
			{
				int cacheSize;
				if (Int32.TryParse(memoryCacheSize, out cacheSize) && cacheSize >= 0)
				{
					MaxDocuments = cacheSize;
				}
				else
				{
					Logging.Logger.Error("Invalid integer value for \"MemoryCacheSize\" setting: \"" + memoryCacheSize + "\".");
				}
			}

			LocalCopyDirectory = Paths.LocalContentCachePath;
		}

		static void AddDocument(CachedDocument doc)
		{
			if (CanCache(doc.DynamicUrl))
			{
				lock (_documents)
				{
					if (_documents.Count >= MaxDocuments)
					{
						Logging.Logger.Info("Memory cache maxed out at " + MaxDocuments + " documents.");

						// Remove at least 1 document if the cache size is too small (if 0% was specified, for example).
						var removeCount = Math.Min(_documents.Count, Math.Max(MaxDocuments / 5, 1));
						while (removeCount-- > 0)
						{
							var oldestDoc = _documents[0];
							_documents.RemoveAt(0);
							oldestDoc.Dispose();
						}
					}

					_documents.Add(doc);
				}
			}
		}

		/// <summary>Gets the number of <see cref="CachedDocument"/>s in memory.</summary>
		public static Int32 DocumentCount
		{
			get 
			{
				lock (_documents)
				{
					return _documents.Count;
				}
			}
		}

		public static IEnumerable<string> DiskFiles(String directory)
		{
			if (!System.IO.Directory.Exists(directory)) return System.Linq.Enumerable.Empty<string>();
			return System.Linq.Enumerable.Where(System.IO.Directory.GetFiles(directory), f => !f.EndsWith(CachedDocumentLink.DefaultExtension, StringComparison.OrdinalIgnoreCase));
		}

		static Boolean CanCache(DynamicUrl url)
		{
			return !url.IsContent && url.CacheData;
		}

		static CachedDocument Find<T>(DynamicUrl url, IPlayerContext context) where T : BaseStrategy
		{
			// The search runs from the end, so the most recently used match wins.
			for (var i = _documents.Count - 1; i >= 0; i--)
			{
				var doc = _documents[i];
				// A document matches only when the strategy type, the URL and the channel all
				// match, so the same URL on another channel gets its own document.
				if ((doc.Strategy is T) && url.Equals(doc.DynamicUrl) && context.Channel.Equals(doc.Context.Channel))
					return doc;
			}
			return null;
		}
		
		internal static CachedDocument GetOrCreate<T>(DynamicUrl url, TimeSpan updateInterval, IPlayerContext context, bool getAnyStrategy, out Boolean created) where T : BaseStrategy
		{
			if (url == null) throw new ArgumentNullException("url");
			if (context == null) throw new ArgumentNullException("context");

			var canCache = CanCache(url);
			CachedDocument doc = null;

			lock (_documents)
			{
				if (canCache)
				{
					doc = getAnyStrategy ? Find<BaseStrategy>(url, context) : Find<T>(url, context);
					if (doc != null) // Moves the document to the end of the list.
					{
						_documents.Remove(doc);
						_documents.Add(doc);
					}
				}

				if (doc == null)
				{
					// Documents that cannot be cached are still created, but they are never put in
					// the list, and the caller owns them.
					doc = new CachedDocument(url, updateInterval, context, typeof(T));

					if (canCache) AddDocument(doc);

					created = true;
				}
				else
				{
					doc.UpdateInterval = updateInterval;
					created = false;
				}
			}

			if (url.DeploymentBehavior == DeploymentBehavior.SubFolder && CanCache(url))
			{
				doc.WantStoreOnDisk = true;
			}

			if (created)
			{
				// Initialize and update run outside the list lock, so slow loading does not block
				// other lookups.
				doc.Initialize();
			}
			else
			{
				doc.UpdateInterval = updateInterval;
				doc.UpdateFromPendingLocalCopy();
			}

			return doc;
		}

		public static String LocalCopyDirectory
		{
			get
			{
				lock (_directoryLock)
				{
					return _localCopyDirectory;
				}
			}
			set
			{
				try
				{
					lock (_directoryLock)
					{
						_localCopyDirectory = value;
						IO.EnsureDirectoryExists(_localCopyDirectory);
					}
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("Error creating cache directory at \"" + value + "\".", ex);
				}
			}
		}

		/// <summary>Clears all <see cref="CachedDocument"/> from memory, but does not delete the local copies.</summary>
		public static void ClearFromMemory()
		{
			IEnumerable<CachedDocument> tempDocs;
			lock (_documents)
			{
				tempDocs = System.Linq.Enumerable.ToList(_documents);
				_documents.Clear();
			}

			foreach (var doc in tempDocs)
			{
				doc.Dispose();
			}
		}

		public static void DisposeCachedDocument(CachedDocument cachedDoc)
		{
			if (cachedDoc.IsDisposed)
			{
				return;
			}

			if (CanCache(cachedDoc.DynamicUrl))
			{
				var index = -1;
				lock (_documents)
				{
					index = _documents.IndexOf(cachedDoc);
				}

				// A document still in the list is left alone, because the cache owns it and evicts
				// it later.
				if (index < 0)
				{
					cachedDoc.Dispose();
				}
			}
			else
			{
				cachedDoc.Dispose();
			}
		}

		/// <summary>
		/// Removes the specified percentage of <see cref="CachedDocument"/>s from memory. This will also adjust the cache's maximum size downwards to match.
		/// </summary>
		/// <param name="percent">A whole number, from 0 to 100.</param>
		/// <exception cref="ArgumentException"><paramref name="percent"/> is greater than 100.</exception>
		public static void RemoveFromMemory(UInt32 percent)
		{
			if (percent > 100) throw new ArgumentException("Percent value is invalid: " + percent, "percent");

			var toRemove = 0;
			lock (_documents)
			{

				if (_documents.Count == 0) // Cache already empty. 
				{
					return;
				}

				// With 10 documents at 25 percent, 2.5 is truncated to 2. With 1 document at 0
				// percent, 1 is still removed.
				toRemove = Math.Max((Int32)((percent * _documents.Count) / 100.0), 1); // At least one item is removed.

				var documentsToRemove = toRemove;
				// With 10 documents, 2 removed and a limit of 50, the new limit is max(8, min(8,
				// 50)), which is 8. The limit never drops below min(8, old limit).
				MaxDocuments = Math.Max(_documents.Count - toRemove, Math.Min(8, MaxDocuments)); // Adjust the cache upper-limit to avoid removal on new requests - but only up to a point (so it doesn't get too small).

				while (documentsToRemove-- > 0)
				{
					var oldestDoc = _documents[0];
					_documents.RemoveAt(0);
					oldestDoc.Dispose();
				}

				Logging.LogAdmin("Adjusted maxmimum number of documents in memory cache to " + MaxDocuments + ".");
			}

			if (Logging.IsDebugEnabled)
				Logging.Logger.Debug("Successfully removed " + toRemove + " document" + (toRemove == 1 ? String.Empty : "s") + " from memory cache.");
		}

		/// <summary>Clears the <see cref="LocalCopyDirectory"/>, from all files and directories below it.</summary>
		public static void ClearLocalCopyDirectory()
		{
			if (!String.IsNullOrEmpty(LocalCopyDirectory))
			{
				// Clearing the shared directory does not reach documents stored in their own
				// subfolders, so each document clears its own files as well.
				ClearFromDisk(LocalCopyDirectory);

				// For deploymentType = subfolder container setting
				IEnumerable<CachedDocument> tempDocList;
				lock (_documents)
				{
					tempDocList = System.Linq.Enumerable.ToList(_documents);
				}

				foreach (var doc in tempDocList)
				{
					doc.ClearFromDisk();
				}
			}

		}

		/// <summary>
		/// Clears the specified directory, from all files and directories below it.
		/// </summary>
		/// <param name="directory">The directory.</param>
		public static void ClearFromDisk(String directory)
		{
			// Delete all files.
			foreach (var file in System.IO.Directory.GetFiles(directory))
			{
				try
				{
					System.IO.File.Delete(file);
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("Content cache: Error deleting file at \"" + file + "\"", ex);
				}
			}

			// Delete all subdirectories.
			foreach (var dir in System.IO.Directory.GetDirectories(directory))
			{
				try
				{
					System.IO.Directory.Delete(dir, true);
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("Content cache: Error deleting directory at \"" + dir + "\"", ex);
				}
			}
		}

		/// <summary>
		/// Update all cached documents with a matching path.
		/// </summary>
		/// <param name="path"></param>
		public static void UpdateDocuments(String path)
		{
			IEnumerable<CachedDocument> documents;
			lock (_documents)
			{
				documents = _documents.ToArray();
			}

			foreach (var doc in documents)
				if (String.Equals(doc.DynamicUrlPath, path, StringComparison.OrdinalIgnoreCase))
					doc.UpdateAsync();
		}

		/// <summary>
		/// Clears all documents from memory. Doesn't delete downloaded files.
		/// </summary>
		public static void Dispose()
		{
			lock (_documents)
			{
				if (_isDisposed) return;
				// ClearFromMemory takes the same lock again, which is allowed because Monitor
				// locks are reentrant.
				ClearFromMemory();
				_isDisposed = true;
			}
		}
	}
}
