using System;
using System.Collections.Generic;
using System.Threading;
using RENRORIX.RENRORIXDownload.Assets;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// Runs asset downloads on a bounded set of worker threads; assets wait in a queue until a
    /// worker is free.
    /// </summary>
    public static class DownloadFactory
    {
        private static readonly object _Lock = new object();
        private static readonly Queue<CachedAsset> _Pending = new Queue<CachedAsset>();
        private static int _MaxConcurrentDownloads = 1;
        private static int _RunningWorkers;
        private static int _WorkerNumber;

        /// <summary>
        /// Bytes per second shared by all downloads; 0 means no limit.
        /// </summary>
        public static int MaxHttpBandwidth { get; set; }

        /// <summary>
        /// Each worker's share of the bandwidth; 0 means no limit.
        /// </summary>
        public static long MaxHttpBandwidthPerDownload
        {
            get
            {
                int bandwidth = MaxHttpBandwidth;
                return bandwidth <= 0 ? 0 : Math.Max(1, bandwidth / Math.Max(1, _MaxConcurrentDownloads));
            }
        }

        public static void Initialize(int maxConcurrentDownloads)
        {
            lock (_Lock)
            {
                _MaxConcurrentDownloads = Math.Max(1, maxConcurrentDownloads);
            }
        }

        /// <summary>
        /// Queues the asset's download; a worker runs its DownloadAction.
        /// </summary>
        public static void UpdateAsset(CachedAsset asset)
        {
            if (asset == null)
                return;
            lock (_Lock)
            {
                _Pending.Enqueue(asset);
                if (_RunningWorkers < _MaxConcurrentDownloads)
                {
                    _RunningWorkers++;
                    var worker = new Thread(WorkerLoop)
                    {
                        IsBackground = true,
                        Name = "Asset Download Worker " + (++_WorkerNumber)
                    };
                    worker.Start();
                }
            }
        }

        private static void WorkerLoop()
        {
            while (true)
            {
                CachedAsset asset;
                lock (_Lock)
                {
                    if (_Pending.Count == 0)
                    {
                        _RunningWorkers--;
                        return;
                    }
                    asset = _Pending.Dequeue();
                }
                try
                {
                    asset.DownloadAction();
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Download worker failed on an asset.", e);
                }
            }
        }
    }
}
