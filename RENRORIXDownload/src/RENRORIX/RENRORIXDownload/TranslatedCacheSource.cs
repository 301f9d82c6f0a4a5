/*
 * Holds one source of a translated file: its origin URL, retrieval mode, interval, hash, cached
 * copy path and last download outcome.
 */
namespace RENRORIX.RENRORIXDownload
{
	public class TranslatedCacheSource
	{
		public string Url { get; set; }

		public bool ZalvatroServiceRetrieval { get; set; }

		public int UpdateInterval { get; set; }

		public string Hash { get; set; }

		public string CacheFilePath { get; set; }

		public bool LastDownloadSuccessful { get; set; }
	}
}
