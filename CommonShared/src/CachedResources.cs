namespace CommonShared
{
    /// <summary>
    /// Cache and download settings. The four string fields are the stored form of whole numbers
    /// (downloads, then minutes); ConvertData parses them into the values GetData returns.
    /// Probation and jail times are in minutes, the HTTP failure timeout in seconds.
    /// </summary>
    public class CachedResources
    {
        public string MaxConcurrentDownloads = "5";
        public string UpdateExpiration = "10";
        public string CleanupInterval = "60";
        public string Linger = "10";

        public int MaxProbationCount = 5;
        public int ProbationTime = 1;
        public int JailTime = 5;
        public double HttpFailureTimeout = 30.0;

        public bool ClearCacheMapOnNextRun;

        private int _MaxConcurrentDownloads;
        private int _UpdateExpiration;
        private int _CleanupInterval;
        private int _Linger;

        /// <summary>
        /// A string that does not parse gives 0.
        /// </summary>
        public void ConvertData()
        {
            int.TryParse(MaxConcurrentDownloads, out _MaxConcurrentDownloads);
            int.TryParse(UpdateExpiration, out _UpdateExpiration);
            int.TryParse(CleanupInterval, out _CleanupInterval);
            int.TryParse(Linger, out _Linger);
        }

        public void GetData(out int updateExpiration, out int cleanupInterval, out int linger, out int maxConcurrentDownloads)
        {
            updateExpiration = _UpdateExpiration;
            cleanupInterval = _CleanupInterval;
            linger = _Linger;
            maxConcurrentDownloads = _MaxConcurrentDownloads;
        }
    }
}
