using System;
using System.IO;

using ContentManager.Util;
using CommonShared;

using static Logging;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// Summary description for FileSystemRetriever.
    /// </summary>
    public class FileSystemRetriever : IAssetRetriever
    {
        #region IAssetRetriever Members
        /// <summary>
        /// Cached after the first successful read, so the file is asked for its write time once. It
        /// stays null, and is retried on the next get, when the path is empty or the lookup throws.
        /// </summary>
        private DateTime? _LastTime = null;
        public DateTime? LastModified
        {
            get 
            {
                if (!_LastTime.HasValue)
                {
                    string path = GetPath();
                    try
                    {
                        if (!string.IsNullOrEmpty(path))
                        {
                            // Stored as UTC so it compares directly with the UTC dates the HTTP
                            // retriever records.
                            _LastTime = File.GetLastWriteTimeUtc(path);
                        }
                    }
                    catch (Exception exp)
                    {
                        // The failure is only logged. The getter then returns null rather than
                        // throwing.
                        AssetManager.Log.Error(string.Format("FileSystemRetriever failed to get LastModified Date from Path: {0}", path), exp);
                    }
                }
                
                return _LastTime; 
            }
            // A value set here takes precedence over the file's own time, because the getter only
            // reads the file while this is null.
            set { _LastTime = value; }
        }
        public CachedAssetStorage LocalStorage
        {
            get;
            set;
        }
        public AssetUrl Url
        {
            get;
            set;
        }
        public bool? Success
        {
            get;
            protected set;
        }
        private int _status = -1;
        public int StatusCode
        {
            get 
            {
                return _status;
            }
            protected set
            {
                _status = value;
            }
        }
        #endregion
        /// <summary>
        /// Starts with Success null, meaning no attempt yet, and StatusCode -1 until an attempt
        /// succeeds.
        /// </summary>
        public FileSystemRetriever()
        {
            Success = null;
            Url = new AssetUrl();
            LocalStorage = new CachedAssetStorage(Contracts.AssetStorageMedium.Memory);
        }
        protected string GetPath()
        {
            string path = Url.PathServer;
            // A file: address names the local file by its path.
            if (Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && uri.IsFile)
                path = uri.LocalPath;
            return path;
        }
        /// <summary>
        /// Three outcomes set Success: the storage already points at the path, the file is
        /// registered in place, or it is copied. A missing or empty path leaves Success false and
        /// StatusCode unchanged.
        /// </summary>
        public void GetAsset(System.Threading.WaitHandle cancelEvent)
        {
            // Set false first so any path that falls through, or an exception from the copy,
            // leaves a failed state.
            Success = false;
            //assemble path
            string path = GetPath();

            //use the path as local storage path
            if (string.Equals(LocalStorage.Path, path))
            {
                //if the paths are already the same then do nothing
                Success = true;
            }
            //if we can register as a local file then just do so
            else if (IO.IsOnLocalHardware(path) && File.Exists(path))
            {
                // The storage points straight at the source file. The file is not copied, so later
                // changes to the source show through.
                LocalStorage.Path = path;
                Success = true;
            }
            //if we can't register then we need to make a copy on the hard drive
            else if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                //assume success
                File.Copy(path, LocalStorage.Path, true);
                // File.Copy overwrites an existing target. An exception here propagates with
                // Success still false.
                Success = true;
            }

            //set status code
            if (Success == true)
            {
                // Zero is the success code for file retrieval. On failure the previous value,
                // initially -1, is kept.
                StatusCode = 0;
            }
        }
    }
}
