/*
 * Downloads the content behind a DynamicUrl into the file at LocalStorage.Path and reports the
 * outcome through the Connected, Progress, Completed and FatalError events. ExecuteAsyncCore sends
 * an HttpClient GET. On a 200 response the headers supply the mime type, last-modified date and
 * Content-Disposition file name, and OnGotStream then creates the local file, checks free space
 * and freshness against LocalStorage, and starts a read/write cycle that alternates between
 * DownloadReadCallBack and DownloadWriteCallback through a DownloadState. A WebRequest chain built
 * on UploadState and the Upload* callbacks writes a request body in chunks, reads the response and
 * then joins the same OnGotStream step. State shared across these thread-pool callbacks is guarded
 * by _lock, each callback stops once IsDisposedOrCanceled turns true, and the Post* helpers raise
 * no event after a cancel or dispose.
 */
using System;
using System.Globalization;
using System.Text;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Data;
using System.Net.Http.Headers;

using ContentManager.DataModel;
using ContentManager.Util;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.WebServiceProxy;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using LiveDataContainer = ZalvaTro.Download.LiveDataContainer;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// Each instance serves one download: nothing in the class clears _cancelRequested once
    /// CancelAsync has set it, so a cancelled instance cannot start another transfer.
    /// </summary>
    public class DynamicUrlDownloader : IDisposable
    {
        readonly IPlayerContext _context;
        /// <summary>
        /// Stored in bytes per second; the public setter multiplies its input by 1000 before
        /// storing it here.
        /// </summary>
        long _maxBandwithDownload = 0;
        /// <summary>
        /// The setter takes thousands of bytes per second and the getter returns bytes per second,
        /// so setting 5 reads back as 5000. When a throttled stream is already live, its limit is
        /// changed at once, so the new rate applies in the middle of a download.
        /// </summary>
        public long MaxBandwidthDownload
        {
            get
            {
                return _maxBandwithDownload;
            }
            set
            {
                _maxBandwithDownload = value * 1000;
                if(_liveStream is ThrottledStream)
                {
                    (_liveStream as ThrottledStream).MaximumBytesPerSecond = _maxBandwithDownload;
                }
            }
        }
        /// <summary>
        /// The response body stream, wrapped in a ThrottledStream when that wrapping succeeds.
        /// DownloadState reads it, and Dispose closes it.
        /// </summary>
        Stream _liveStream = null;
        /// <summary>
        /// The local file stream that receives the body. OnGotStream sets it, and
        /// DownloadReadCallBack rewinds it and hands it to Completed.
        /// </summary>
        Stream _downloadStream = null;
        /// <summary>
        /// Path of the file behind _downloadStream. Dispose deletes this file unless RetainTempFile
        /// is true.
        /// </summary>
        string _downloadTempPath = null;
        private bool _retainTempFile = false;
        /// <summary>
        /// Aborted by CancelAsync when it is set, and cleared by Dispose.
        /// </summary>
        private WebRequest _request=null;
        private WebResponse _response=null;
        /// <summary>
        /// Sent as If-Modified-Since when set. A 304 reply counts as a success only when this has a
        /// value.
        /// </summary>
        private DateTime? _ifModifiedSince = null;
        private bool _cancelRequested = false;
        /// <summary>
        /// Set from the response's Last-Modified header, or to the current UTC time when that
        /// header is missing. OnGotStream compares it with LocalStorage.LastModifiedTime.
        /// </summary>
        private DateTime? _lastModifiedDate = null;
        /// <summary>
        /// The response content type, or a type derived from a file-name extension.
        /// AppendProperExtension and LocalFileName use it to pick the local file extension.
        /// </summary>
        private string _mimeType = null;
        /// <summary>
        /// Last HTTP status seen. It goes into the Completed event arguments and is forced to
        /// NotModified when OnGotStream skips the download.
        /// </summary>
        private System.Net.HttpStatusCode? _responseStatusCode = null;
        private const string ApplicationXWwwFormUrlencoded = "application/x-www-form-urlencoded";
        private bool _isTesting = false;
        /// <summary>
        /// Set from the HttpClient response before OnGotStream runs; LocalFileName prefers it over
        /// the name built from the URL.
        /// </summary>
        private string _FileNameFromContentDisposition = string.Empty;
        /// <summary>
        /// Guards the mutable instance fields. Monitor locks are re-entrant, so methods that
        /// already hold it can still read the locked properties.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Static, so UploadResponseCallback runs one response at a time across all instances in
        /// the process.
        /// </summary>
        private static readonly object _ResponseHandlerLock = new object();
        public static readonly TimeSpan NeverStale = TimeSpan.Zero;

        private TimeSpan _updateInterval = NeverStale;

        private static bool _LastAttemptNetworkWasUp = true;

        static readonly TimeSpan _DefaultHttpRequestTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Applied to each HttpClient when GetRequestUsingHttpClient creates it.
        /// </summary>
        TimeSpan _HttpRequestTimeout = _DefaultHttpRequestTimeout;

        /// <summary>
        /// Writes a byte array to a request stream in chunks of at most 8192 bytes, starting one
        /// BeginWrite per call. Once the data is used up it closes the stream and calls the
        /// completion callback with the request.
        /// </summary>
        private class UploadState
        {
            private readonly WebRequest _request;

            private byte[] _data;

            private readonly int _chunkSize;

            private int _bufferPosition;

            private Stream _writeStream;

            private readonly Action<WebRequest> _completionCallback;

            public WebRequest Request { get { return _request; } }

            public Stream WriteStream { get { return _writeStream; } }

            public UploadState(WebRequest request, byte[] data, Action<WebRequest> completionCallback)
            {
                _request = request;
                _data = data;
                _completionCallback = completionCallback;
                // A 20000-byte body gives writes of 8192, 8192 and 3616 bytes, and a 100-byte body
                // gives a single 100-byte write. Null or empty data gives 0, so the first
                // WriteAsync call completes the upload at once.
                _chunkSize = (_data == null) ? 0 : Math.Min(8192, _data.Length);
            }

            /// <summary>
            /// Must run before WriteChunk, because WriteAsync writes to _writeStream.
            /// </summary>
            public void SetWriteStream(Stream stream, AsyncCallback callback)
            {
                _writeStream = stream;
                WriteAsync(callback);
            }

            public void WriteChunk(AsyncCallback callback)
            {
                WriteAsync(callback);
            }

            /// <summary>
            /// Each call either starts writing the next chunk or, once the last chunk has nulled
            /// _data, closes the stream and runs the completion callback. Completion therefore
            /// happens on the call after the final write has ended.
            /// </summary>
            private void WriteAsync(AsyncCallback callback)
            {
                // If no data to write, complete entire upload process.
                if (_data == null || _chunkSize == 0)
                {
                    CloseWriteStream();
                    _completionCallback(_request);
                    return;
                }

                // Finish writing the current buffer if not complete; otherwise, recycle buffer.
                int offset, count;
                byte[] buffer = _data;
                if (_chunkSize != 0)
                {
                    // The offset advances by the chunk size, so the chunks tile the array in order
                    // without overlap.
                    offset = _bufferPosition;
                    _bufferPosition += _chunkSize;
                    count = _chunkSize;
                    // Tracing 20000 bytes: the third call has offset 16384 and moves the position
                    // to 24576, which is at least 20000. The count is trimmed to 3616 and _data is
                    // nulled, so the next call takes the completion branch.
                    if (_bufferPosition >= _data.Length)
                    {
                        count = _data.Length - offset;
                        _data = null;
                    }
                }
                else
                {
                    offset = 0;
                    count = buffer.Length;
                    _data = null;
                }

                // Kick off the next chunk write.
                _writeStream.BeginWrite(buffer, offset, count, callback, this);
            }

            public void Close()
            {
                CloseWriteStream();
            }

            private void CloseWriteStream()
            {
                if (_writeStream != null)
                {
                    _writeStream.Close();
                    _writeStream = null;
                }
            }
        }

        /// <summary>
        /// Carries one buffer, both streams and the running byte count between DownloadReadCallBack
        /// and DownloadWriteCallback. The single buffer is shared by reads and writes, which works
        /// because the next read only starts after the previous write has ended.
        /// </summary>
        private class DownloadState
        {
            private int _totalBytesRead;

            /// <summary>
            /// -1 when the length is unknown, as returned by ContentLengthFromStream.
            /// </summary>
            public readonly long ContentLength;

            public int TotalBytesRead { get { return _totalBytesRead; } }

            private byte[] _buffer = new byte[8192];

            private Stream _liveStream;
            private Stream _downloadStream;

            public Stream LiveStream { get { return _liveStream; } }
            public Stream DownloadStream { get { return _downloadStream; } }

            public DownloadState(Stream liveStream, Stream downloadStream, long contentLength)
            {
                _liveStream     = liveStream;
                _downloadStream = downloadStream;
                ContentLength   = contentLength;
                // Buffer sizing: above 1,000,000 bytes the buffer is capped at 1,000,000; below
                // 500, including the unknown length -1, it is 8192; in between it matches the
                // length exactly, so 300,000 gives a 300,000-byte buffer. A throttled live stream
                // then overrides all of these with twice its ChunkBufferSize.
                if(ContentLength > 1000000)
                {
                    _buffer = new byte[1000000];
                }
                else if(ContentLength < 500)
                {
                    _buffer = new byte[8192];
                }
                else
                {
                    _buffer = new byte[ContentLength];
                }
                if(_liveStream is ThrottledStream)
                {
                    ThrottledStream ts = (ThrottledStream)_liveStream;
                    _buffer = new byte[ts.ChunkBufferSize*2];
                }
            }

            /// <summary>
            /// Each read fills the buffer from offset 0, and the matching write copies from offset
            /// 0.
            /// </summary>
            public void ReadAsync(AsyncCallback callback)
            {
                _liveStream.BeginRead(_buffer, 0, _buffer.Length, callback, this);
            }

            /// <summary>
            /// Write with async callback and write the progress info.
            /// </summary>
            /// <param name="count">The number of take from the buffer and write to the DownloadStream.</param>
            /// <param name="callback"></param>
            public bool WriteAsync(int count, AsyncCallback callback) 
            {
                // Returns true only for a zero-byte read, which marks end of stream. In that case
                // no write is started, so no write callback follows and the read/write cycle ends.
                bool isEndOfFile = count == 0;

                // If count is 0, reading is done.
                // let's dispose the buffer to allow quicker GC.
                if (count == 0)
                {
                    // After this point the state cannot read again, because ReadAsync would use
                    // the nulled buffer.
                    _buffer = null;
                    return isEndOfFile;
                }

                // We write 'count' bytes from the buffer and move on to read into the next part
                _totalBytesRead += count;
                _downloadStream.BeginWrite(_buffer, 0, count, callback, this);
                return isEndOfFile;
            }
        }

        #region CTORs

        /// <summary>
        /// No LocalStorage is given here, so it must be set through the property before OnGotStream
        /// runs, since CreateDownloadStream and the freshness check both use it.
        /// </summary>
        public DynamicUrlDownloader(DynamicUrl url, IPlayerContext context, TimeSpan updateInterval)
        {
            _dynamicUrl = url;
            _context    = context;
            _updateInterval = updateInterval;
        }

        /// <summary>
        /// The context stays null on this path and is passed as null to calls such as
        /// _dynamicUrl.ToUri.
        /// </summary>
        public DynamicUrlDownloader(DynamicUrl url, CachedAssetStorage storage)
        {
            _dynamicUrl = url;
            LocalStorage = storage;
        }

        /// <summary>
        /// Accepts a certificate with no policy errors. It rejects a missing certificate or a name
        /// mismatch. For chain errors it rejects any chain status other than NoError, except
        /// RevocationStatusUnknown and OfflineRevocation, which are skipped. For example, a chain
        /// whose only status is RevocationStatusUnknown is accepted, while a name mismatch
        /// alongside it is rejected.
        /// </summary>
        public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            bool retVal = true;
            string reason = "The server could not be validated for the following reason(s):\r\n";

            // A missing certificate settles the result, so the name and chain checks in the else
            // branch are not reached.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                reason += "\r\n    -The server did not present a certificate.\r\n";
                retVal = false;
            }
            else
            {
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    reason += "\r\n    -The certificate name does not match the authenticated name.\r\n";
                    retVal = false;
                }

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus chainStatus in chain.ChainStatus)
                    {
                        if ((chainStatus.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown) || 
                            ((chainStatus.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.OfflineRevocation)))
                        {
                            continue;
                        }
                        else
                        {
                            if (chainStatus.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                reason = reason + "\r\n    -" + chainStatus.StatusInformation;
                                retVal = false;
                            }
                        }
                    }
                }
            }
            return retVal;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Supplies the target file path, which AppendProperExtension extends in place, together
        /// with the size and time of the last download used for the skip check.
        /// </summary>
        public CachedAssetStorage LocalStorage { get; set; }

        public IPlayerContext Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// When true, Dispose leaves the downloaded file on disk; otherwise Dispose deletes it.
        /// </summary>
        public bool RetainTempFile
        {
            get 
            {
                lock (_lock)
                {
                    return _retainTempFile;
                }
            }
            set 
            { 
                lock(_lock) 
                { 
                    _retainTempFile = value; 
                } 
            }
        }

        public DateTime? IfModifiedSince
        {
            get 
            {
                lock (_lock)
                {
                    return _ifModifiedSince;
                }
            }
            set 
            { 
                lock(_lock) 
                {
                    _ifModifiedSince = value; 
                } 
            }
        }

        public bool IsTesting
        {
            get 
            { 
                lock(_lock) 
                { 
                    return _isTesting; 
                } 
            }
            set 
            { 
                lock(_lock) 
                { 
                    _isTesting = value; 
                } 
            }
        }

        private LiveDataContainer CreateEventDataContainer()
        {
            return new LiveDataContainer
            {
                Context = _context
            };
        }
        #endregion

        #region Public Properties

        public ContentManager.DataModel.DynamicUrl DynamicUrl
        {
            get
            {
                return _dynamicUrl;
            }
        }

        /// <summary>
        /// Cleared by UnsetBusy, which PostCompleted and PostFatalError call.
        /// </summary>
        public bool IsBusy
        {
            get 
            { 
                lock(_lock) 
                { 
                    return _isBusy; 
                } 
            }
        }

        public DateTime WhenStarted
        {
            get 
            {
                lock (_lock)
                {
                    return _whenStarted;
                }
            }
        }

        public DateTime WhenCompleted
        {
            get 
            { 
                lock(_lock)
                {
                    return _whenCompleted;
                }
            }
        }
        
        /// <summary>
        /// Zero until UnsetBusy has run once; after that it is the time between the recorded start
        /// and completion.
        /// </summary>
        public TimeSpan Duration
        {
            get 
            {
                lock (_lock)
                {
                    return _haveDuration ? (_whenCompleted - _whenStarted) : TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Zero or negative values, except Timeout.InfiniteTimeSpan, fall back to 30 seconds, so
        /// setting -5 seconds gives 30 seconds. The value is read when a request starts, so a later
        /// change does not affect a request already in flight.
        /// </summary>
        public TimeSpan HttpRequestTimeout 
        { 
            get 
            { 
                return _HttpRequestTimeout; 
            } 
            set 
            {
                if (value <= TimeSpan.Zero && value != Timeout.InfiniteTimeSpan)
                {
                    value = _DefaultHttpRequestTimeout;
                }

                _HttpRequestTimeout = value;
            } 
        }

        /// <summary>
        /// Passed unchanged into every Progress, Completed and FatalError event argument.
        /// </summary>
        public object UserState
        {
            get
            {
                lock (_lock)
                {
                    return _userState;
                }
            }
            set
            {
                lock (_lock)
                {
                    _userState = value;
                }
            }
        }
        #endregion

        #region Event Handling

        public event EventHandler Connected;
        /// <summary>
        /// Raised once the response headers have arrived and before any body bytes are read.
        /// </summary>
        protected virtual void OnConnected(EventArgs e)
        {
            if(Connected != null)
            {
                Connected(this, e);
            }
        }

        public event EventHandler<DynamicUrlDownloaderProgressEventArgs> Progress;
        /// <summary>
        /// Raised after each read, including the final zero-byte read, with the bytes received so
        /// far and the content length, which may be -1.
        /// </summary>
        protected virtual void OnProgress(DynamicUrlDownloaderProgressEventArgs e)
        {
            if (Progress != null)
            {
                Progress(this, e);
            }
        }

        public event EventHandler<DynamicUrlDownloaderCompletedEventArgs> Completed;
        /// <summary>
        /// Raised on a finished download, on a 304 reply when IfModifiedSince was set, and when
        /// OnGotStream skips the download.
        /// </summary>
        protected virtual void OnCompleted(DynamicUrlDownloaderCompletedEventArgs e)
        {
            if (Completed != null)
            {
                Completed(this, e);
            }
        }

        /// <summary>
        /// Notifies subscribers when an error occurs while executing the command.
        /// </summary>
        public event EventHandler<DynamicUrlDownloaderErrorEventArgs> FatalError;
        /// <summary>
        /// Handlers run on the network callback thread; PostFatalError logs and swallows any
        /// exception they throw.
        /// </summary>
        protected virtual void OnFatalError(DynamicUrlDownloaderErrorEventArgs e)
        {
            if (FatalError != null)
            {
                FatalError(this, e);
            }
        }

        #endregion

        #region Member variables

        private bool _isBusy = false;
        private DateTime _whenStarted;
        private DateTime _whenCompleted;
        private bool _haveDuration = false;
        private object _userState;

        #endregion

        #region Event handling methods

        /// <summary>
        /// Only the first call of a busy period records the start time; repeat calls change
        /// nothing.
        /// </summary>
        private void SetBusy()
        {
            lock (_lock)
            {
                if (!_isBusy)
                {
                    _isBusy = true;
                    _whenStarted = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Records the completion time and enables Duration, but only when a busy period is open.
        /// </summary>
        private void UnsetBusy()
        {
            lock (_lock)
            {
                if (_isBusy)
                {
                    _isBusy = false;
                    _whenCompleted = DateTime.UtcNow;
                    _haveDuration = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the request body and sets ContentType and ContentLength on the request. With
        /// UseUploadData, the raw UploadData is sent as UTF-8, with the request's own Content-Type
        /// header taking precedence over text/xml. Otherwise the query collection is form-encoded,
        /// so {a:"x y", b:"1&amp;2"} becomes "a=x+y&amp;b=1%262".
        /// </summary>
        private byte[] PrepareUploadData(WebRequest request)
        {
            byte[] uploadData;

            if (_dynamicUrl.UseUploadData)
            {
                string realContentType = "text/xml; charset=utf-8";

                // change current request.ContentType, if the headers specify a different one.
                if (request.Headers != null && request.Headers.AllKeys != null)
                {
                    String requestContentType = request.Headers.Get("Content-Type");

                    if (!string.IsNullOrEmpty(requestContentType))
                        realContentType = requestContentType;
                }

                request.ContentType = realContentType;

                // In this case, the content type is no longer defined here...
                uploadData = Encoding.UTF8.GetBytes(_dynamicUrl.UploadData);
            }
            else
            {
              
                request.ContentType = ApplicationXWwwFormUrlencoded;

                string separator = string.Empty;
                StringBuilder data = new StringBuilder();
                // Parameter values are resolved against the player context before encoding.
                NameValueCollection query = _dynamicUrl.QueryCollection(_context);
                foreach (string param in query.AllKeys)
                {
                    data.Append(separator);
                    data.Append(UrlEncode(param));
                    data.Append("=");
                    data.Append(UrlEncode(query[param]));
                    separator = "&";
                }

                // ASCII is enough here because UrlEncode only ever produces ASCII characters.
                uploadData = Encoding.ASCII.GetBytes(data.ToString());

            }

            request.ContentLength = uploadData.Length;

            return uploadData;
        }

        // see https://msdn.microsoft.com/en-us/library/hh191443.aspx for the
        // purposes of HttpCompletionOption.ResponseHeadersRead
        // https://msdn.microsoft.com/en-us/library/hh193007.aspx#1001

        public async void ExecuteAsyncCore()
        {

            // Because the method is async void, control returns to the caller at the first await,
            // and the caller learns the outcome only through the events. GetRequestUsingHttpClient
            // catches its own exceptions and reports them as Completed or FatalError.
            bool isDone =  await GetRequestUsingHttpClient();

        }

        /// <summary>
        /// Returns false only when the body has been handed to OnGotStream and the read/write cycle
        /// is running. It returns true when it stops early after a cancel, after a non-200 status,
        /// or after an exception.
        /// </summary>
        private async Task<bool> GetRequestUsingHttpClient()
        {
            try
            {
                Uri httpEndpoint = _dynamicUrl.ToUri(_context);
                // Credentials come from the DynamicUrl username and password, but user info
                // embedded in the URI replaces them when it has the form user:password.
                byte[] _httpUserCredentials = null;

                if (!string.IsNullOrEmpty(_dynamicUrl.Username) ||
                    !string.IsNullOrEmpty(_dynamicUrl.Password))
                {
                    _httpUserCredentials =
                        Encoding.UTF8.GetBytes(_dynamicUrl.Username + ":" + _dynamicUrl.GetPasswordAsClearText());
                }

                if (!string.IsNullOrEmpty(httpEndpoint.UserInfo))
                {
                    // The split is limited to two parts, so user info "u:a:b" gives user "u" and
                    // password "a:b"; user info with no colon is ignored.
                    string[] UserCreds = httpEndpoint.UserInfo.Split(new[] { ':' }, 2);
                    if (UserCreds.Length == 2)
                    {
                        _httpUserCredentials = Encoding.UTF8.GetBytes(UserCreds[0] + ":" + UserCreds[1]);
                    }
                }

                // A new client is created on every call and kept in a field so that Dispose can
                // cancel and release it.
                _HttpClient = new HttpClient();
                _HttpClient.Timeout = _HttpRequestTimeout;

                if (_httpUserCredentials != null)
                {
                    // Basic authentication: the Base64 text of the UTF-8 bytes of "user:password".
                    _HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(_httpUserCredentials));
                }

                AddHttpRequestHeaders(_dynamicUrl, _HttpClient.DefaultRequestHeaders);

                if(_ifModifiedSince != null)
                {
                    _HttpClient.DefaultRequestHeaders.IfModifiedSince = _ifModifiedSince;
                }

                // A fixed browser-style User-Agent is added on every request, after the DynamicUrl
                // headers.
                _HttpClient.DefaultRequestHeaders.Add("User-Agent", 
                    "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/41.0.2272.118 Safari/537.36");

                // A new token source is created for each request; CancelAsync cancels it.
                _CancelToken = new CancellationTokenSource();

                // ResponseHeadersRead makes GetAsync finish as soon as the headers arrive, so the
                // body is read later as a stream rather than buffered in memory first.
                _HttpResponseMessage = await _HttpClient?.GetAsync(httpEndpoint, 
                    HttpCompletionOption.ResponseHeadersRead, _CancelToken.Token);

                // Only 200 continues to streaming. Every other status, 304 included, is sent to
                // HandleResponseException.
                if (_HttpResponseMessage.StatusCode == HttpStatusCode.OK)
                {
                    _HttpContent = _HttpResponseMessage?.Content;

                    // we need to check for explicit dispose & cancel here, since this is the
                    // first time the calling thread blocks after the call cancel to unblock the queue.
                    if (IsDisposedOrCanceled)
                    {
                        return true;
                    }

                    // Connected is raised before the body stream is opened.
                    PostConnected();

                    Stream httpStream = await _HttpContent.ReadAsStreamAsync();

                    // verify the boolean flags here again.
                    if (IsDisposedOrCanceled)
                    {
                        // The stream is released here because nothing else will take ownership of
                        // it after a cancel.
                        httpStream.Dispose();
                        httpStream.Close();
                        return true;
                    }

                    // Captured before OnGotStream, because CreateDownloadStream names the local
                    // file through LocalFileName, which reads this field.
                    _FileNameFromContentDisposition = FileNameFromContentDisposition(_HttpResponseMessage);
                    try
                    {
                        // If wrapping fails, the error is logged and the unwrapped network stream
                        // is used without throttling.
                        httpStream = new ThrottledStream(httpStream)
                        {
                            MaximumBytesPerSecond = MaxBandwidthDownload
                        };
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Unexpected exception while trying to parse or use MaxHTTPBandwidth variable." +
                                         $" Current stream: {_dynamicUrl.ToUri(_context)} will not be throttled.", ex);
                    }

                    _liveStream = httpStream;

                    // Sets _mimeType and _lastModifiedDate, which OnGotStream needs for the file
                    // extension and the freshness check.
                    ProcessResponse(_HttpResponseMessage);

                    OnGotStream();

                    return false;
                }
                else if (HandleResponseException(_HttpResponseMessage.StatusCode))
                {
                    // Reached only for a 304 when IfModifiedSince was set; Completed then carries
                    // no stream and a NotModified status.
                    PostCompleted(null, null);
                }
                else
                {
                    PostFatalError(new Exception(
                        $"HttpClient failed to request to uri: {_dynamicUrl.ToUri(_context)}, status code {_HttpResponseMessage.StatusCode}"));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from GetAsync or from the stream calls land here. A 304 found in the
                // exception when IfModifiedSince is set counts as a completion, and anything else
                // becomes FatalError.
                if (HandleResponseException(ex))
                {
                    Logging.Logger?.DebugFormat(
                        $"UploadResponseCallback Handled code: {_responseStatusCode}, request URI: {_HttpResponseMessage.RequestMessage.RequestUri}.");
                    PostCompleted(null, null);
                }
                else
                {
                    PostFatalError(ex);
                }
            }
     
            return true;
        }

        /// <summary>
        /// Last step of the WebRequest chain. It mirrors the HttpClient path: it ends the response,
        /// raises Connected, wraps the stream for throttling, records the mime type and date, and
        /// then runs OnGotStream. The whole body holds the static lock, so OnGotStream on this path
        /// is also serialized process-wide.
        /// </summary>
        private void UploadResponseCallback(IAsyncResult ar)
        {
            lock (_ResponseHandlerLock)
            {
                WebRequest request = (WebRequest)ar.AsyncState;

                try
                {
                    var curResponse = request.EndGetResponse(ar);

                    if (IsDisposedOrCanceled)
                    {
                        curResponse.Close();
                        return;
                    }

                    PostConnected();

                    var httpStream = curResponse.GetResponseStream();

                    lock (_lock)
                    {
                        // Checked again under _lock. A cancel or dispose that happens after the
                        // first check still gets the response closed here instead of stored in a
                        // field that Dispose has already cleaned up.
                        if (IsDisposedOrCanceled)
                        {
                            httpStream?.Dispose();
                            curResponse.Close();
                            return;
                        }

                        // Stored so that Dispose closes it and the parameterless
                        // FileNameFromContentDisposition can read its header.
                        _response = curResponse;

                        try
                        {
                            httpStream = new ThrottledStream(httpStream)
                            {
                                MaximumBytesPerSecond = MaxBandwidthDownload
                            };
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.Error($"Unexpected exception while trying to parse or use MaxHTTPBandwidth variable." +
                                $" Current stream: {request.RequestUri} will not be throttled.", ex);
                        }

                        _liveStream = httpStream;

                        ProcessResponse(curResponse);
                    }

                }
                catch (Exception ex)
                {
                    // A 304 with IfModifiedSince set becomes Completed, and other failures become
                    // FatalError. The request is aborted in both cases.
                    if (HandleResponseException(ex))
                    {
                        PostCompleted(null, null);
                    }
                    else
                    {
                        PostFatalError(ex);
                    }

                    // We still had a request open - close it
                    request?.Abort();

                    return;
                }

                // Runs outside _lock but still inside the static handler lock.
                OnGotStream();
            }
        }

        /// <summary>
        /// AsyncState must be the UploadState that started the request-stream call. The callback
        /// obtains the stream and begins the first chunk write.
        /// </summary>
        private void UploadRequestCallback(IAsyncResult ar)
        {
            try
            {
                UploadState uploadState = (UploadState)ar.AsyncState;

                // Get the stream object for data writing.
                Stream writeStream = uploadState.Request.EndGetRequestStream(ar);

                // On cancel the request stream is closed, and no completion callback runs, so no
                // response is requested.
                if (IsDisposedOrCanceled)
                {
                    uploadState.Close();
                    return;
                }

                // Write data to the server
                uploadState.SetWriteStream(writeStream, UploadWriteCallback);
            }
            catch (Exception e)
            {
                PostFatalError(e);
            }
        }

        /// <summary>
        /// Ends one chunk write and starts the next. UploadState closes the stream and calls
        /// UploadCompletedCallback once the data is used up.
        /// </summary>
        private void UploadWriteCallback(IAsyncResult ar)
        {
            try
            {
                UploadState uploadState = (UploadState)ar.AsyncState;

                uploadState.WriteStream.EndWrite(ar);

                if (IsDisposedOrCanceled)
                {
                    uploadState.Close();
                    return;
                }

                // Kick off the write callback for the next chunk.
                uploadState.WriteChunk(UploadWriteCallback);
            }
            catch (Exception ex)
            {
                PostFatalError(ex);
            }
        }

        /// <summary>
        /// The completion callback given to UploadState. The request is passed as the async state
        /// because UploadResponseCallback casts AsyncState back to WebRequest.
        /// </summary>
        private void UploadCompletedCallback(WebRequest request)
        {
            if (IsDisposedOrCanceled)
            {
                return;
            }

            request.BeginGetResponse(UploadResponseCallback, request);
        }

        /// <summary>
        /// Sets _mimeType and _lastModifiedDate from an HttpClient response. Without a
        /// Last-Modified header the date becomes the current UTC time, so OnGotStream then compares
        /// the stored time against now. A null response is logged and also gets the current time.
        /// </summary>
        private void ProcessResponse(HttpResponseMessage response)
        {
            if (response == null)
            {
                Logging.Logger.Debug("response is NULL");
            }

            // Determine the mime type of the response, which will be used to format the extension.
            _mimeType = MimeTypeFromResponse(response);
            lock (_lock)
            {
                _lastModifiedDate = null;

                try
                {
                    DateTime? dtm = DateTime.UtcNow;

                    if (response != null)
                    {
                        DateTimeOffset? lastModified = response.Content?.Headers?.LastModified;
                        if (lastModified != null)
                        {
                            dtm = response.Content?.Headers?.LastModified?.UtcDateTime;
                        }
                    }
                   
                    _lastModifiedDate = dtm;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Warn($"Invalid Last-Modified value in response for \"{DynamicUrl}\".", ex);
                }
            }
        }

        /// <summary>
        /// WebRequest counterpart of the method above, run entirely under _lock. A non-HTTP
        /// response sets only the mime type and leaves _lastModifiedDate as it was.
        /// </summary>
        private void ProcessResponse(WebResponse response)
        {
            lock (_lock)
            {
                // Determine the mime type of the response, which will be used to format the extension.
                _mimeType = MimeTypeFromResponse(response);

                HttpWebResponse httpResponse = response as HttpWebResponse;

                if (httpResponse != null)
                {
                    try
                    {
                        DateTime lastModified = DateTime.UtcNow;
                        // The header key must match "Last-Modified" exactly; without it, the
                        // current UTC time is used.
                        if (!string.IsNullOrEmpty(httpResponse.Headers.AllKeys.FirstOrDefault(a => "Last-Modified".Equals(a))))
                        {
                            // The header date is formatted with the invariant culture and parsed
                            // back. If parsing fails, TryParse leaves DateTime.MinValue.
                            DateTime.TryParse(httpResponse.LastModified.ToString(CultureInfo.InvariantCulture), out lastModified);
                        }

                        _lastModifiedDate = lastModified.ToUniversalTime();
                    }
                    catch (ProtocolViolationException ex)
                    {
                        Logging.Logger.Warn($"Invalid Last-Modified value in response for \"{DynamicUrl}\".", ex);
                        _lastModifiedDate = null;
                    }
                }
            }
        }

        /// <summary>
        /// Records the HTTP status carried by the exception, if any, and returns true only for a
        /// 304 when IfModifiedSince was set. Callers treat true as a normal completion and false as
        /// a fatal error.
        /// </summary>
        private bool HandleResponseException(Exception ex)
        {
            HttpStatusCode code;

            if (ContentManager.Util.Net.TryGetHttpResponseStatusCode(ex, out code))
			{
				lock (_lock)
                {
                    _responseStatusCode = code;
                }
			
                // If this is a successful response indicating that the resource is up to date, this is not a failure
			    if (code == HttpStatusCode.NotModified)
			    {
			    	// Ignore this exception only if it is in response to a request looking for a newer resource.
				    return (_ifModifiedSince != null);
			    }
			}
            else
            {
                lock (_lock)
                {
                    _responseStatusCode = code;
                }
            }

            return false;
        }

        /// <summary>
        /// Status-code form of the same rule. A 304 with IfModifiedSince set gives true, while a
        /// 304 without it, or a 404, gives false and leads to FatalError.
        /// </summary>
        private bool HandleResponseException(HttpStatusCode code)
        {
            lock (_lock)
            {
                _responseStatusCode = code;
            }

            // If this is a successful response indicating that the resource is up to date, this is not a failure
            if (code == HttpStatusCode.NotModified)
            {
                // Ignore this exception only if it is in response to a request looking for a newer resource.
                return (_ifModifiedSince != null);
            }

            lock (_lock)
            {
                _responseStatusCode = code;
            }

            return false;
        }

        private string DomainAndUser
        {
            get
            {
                if (!string.IsNullOrEmpty(_dynamicUrl.Domain))
                {
                    return _dynamicUrl.Domain + "\\" + _dynamicUrl.Username;
                }

                return _dynamicUrl.Username;
            }
        }

        #region Post Handling
        /// <summary>
        /// Each Post helper catches exceptions from event handlers and logs them, so a failing
        /// subscriber cannot break the network callback that raised the event.
        /// </summary>
        private void PostConnected()
        {
            try
            {
                OnConnected(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error during OnConnected callback.", ex);
            }
        }

        private void PostProgress(long current, long total)
        {
            try
            {
                OnProgress(new DynamicUrlDownloaderProgressEventArgs(current, total, UserState));
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error during OnProgress callback.", ex);
            }
        }

        private void PostCompleted(Stream stream)
        {
            PostCompleted(stream, null);
        }

        private void PostCompleted(IDataReader reader)
        {
            PostCompleted(null, reader);
        }

        /// <summary>
        /// Does nothing once the instance is disposed or cancelled. The arguments are captured
        /// under _lock so that the path, date, mime type and status form one snapshot. The event is
        /// raised after this method's own lock block, although callers such as OnGotStream may
        /// still hold _lock at that point.
        /// </summary>
        private void PostCompleted(Stream stream, IDataReader reader)
        {
            DynamicUrlDownloaderCompletedEventArgs args;

            lock (_lock)
            {
                if (IsDisposedOrCanceled)
                {
                    return;
                }

                UnsetBusy();

                args = new DynamicUrlDownloaderCompletedEventArgs(stream, reader, _downloadTempPath, _lastModifiedDate, _mimeType, _responseStatusCode, UserState);
            }

            try
            {
                OnCompleted(args);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error during OnCompleted callback.", ex);
            }
        }

        private void PostFatalError(Exception ex)
        {
            // A null exception gives an empty message rather than failing.
            string message = ex != null ? ex.Message : string.Empty;
            PostFatalError(message, ex);
        }

        private void PostFatalError(string message, Exception error)
        {
            DynamicUrlDownloaderErrorEventArgs args;

            // Like PostCompleted, this raises nothing after a cancel or dispose, so cancelling
            // silences every later outcome.
            lock (_lock)
            {
                if (IsDisposedOrCanceled)
                {
                    return;
                }

                if (_isBusy)
                {
                    UnsetBusy();
                }

                args = new DynamicUrlDownloaderErrorEventArgs(message, error, _lastModifiedDate, _mimeType, _userState);
            }

            try
            {
                OnFatalError(args);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error during OnFatalError callback.", ex);
            }
        }
        #endregion

        #region Directory Contents
        /// <summary>
        /// Element and attribute names for the XML that GetDirectoryContents produces.
        /// </summary>
        public const string DirectoryContentsDirectoryNodeName = "Directory";
        public const string DirectoryContentsDirectoryPathAttributeName = "Path";
        public const string DirectoryContentsEntryNodeName = "Entry";
        public const string DirectoryContentsEntryNameNodeName = "Name";
        public const string DirectoryContentsEntryTypeNodeName = "Type";
        public const string DirectoryContentsEntryTypeDirectoryValue = "Directory";
        public const string DirectoryContentsEntryTypeFileValue = "File";
        public const string DirectoryContentsEntryExtensionNodeName = "Extension";
        public const string DirectoryContentsEntryUrlNodeName = "URL";
        public const string DirectoryContentsEntryLastWriteTimeNodeName = "LastWriteTime";
        public const string DirectoryContentsEntryLastWriteTimeUtcNodeName = "LastWriteTimeUtc";

        /// <summary>
        /// Lists a local directory as indented XML in memory: a Directory root with a Path
        /// attribute, holding one Entry per item with its name, type, extension, full path, and
        /// local and UTC write times in the current culture's format. The returned stream is
        /// rewound and owned by the caller. On any failure the stream is disposed and the exception
        /// is rethrown.
        /// </summary>
        private Stream GetDirectoryContents(string path)
        {
            Stream memoryStream = null;

            try
            {
                memoryStream = new MemoryStream();

                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Indent = true
                };

                using (XmlWriter writer = XmlWriter.Create(memoryStream, settings))
                {
                    writer.WriteStartDocument(true);

                    writer.WriteStartElement(DirectoryContentsDirectoryNodeName);
                    writer.WriteAttributeString(DirectoryContentsDirectoryPathAttributeName, path);

                    DirectoryInfo directoryInfo = new DirectoryInfo(path);

                    FileSystemInfo[] infos = directoryInfo.GetFileSystemInfos();
                    foreach (FileSystemInfo info in infos)
                    {
                        // Items with the Hidden or System attribute are left out of the listing.
                        if ((info.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                        {
                            writer.WriteStartElement(DirectoryContentsEntryNodeName);

                            writer.WriteElementString(DirectoryContentsEntryNameNodeName, info.Name);
                            writer.WriteElementString(DirectoryContentsEntryTypeNodeName, ((info.Attributes & FileAttributes.Directory) != 0) ? DirectoryContentsEntryTypeDirectoryValue : DirectoryContentsEntryTypeFileValue);
                            writer.WriteElementString(DirectoryContentsEntryExtensionNodeName, info.Extension);
                            writer.WriteElementString(DirectoryContentsEntryUrlNodeName, info.FullName);
                            writer.WriteElementString(DirectoryContentsEntryLastWriteTimeNodeName, info.LastWriteTime.ToString());
                            writer.WriteElementString(DirectoryContentsEntryLastWriteTimeUtcNodeName, info.LastWriteTimeUtc.ToString());

                            writer.WriteEndElement();
                        }
                    }

                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                }

                // Rewound so that a reader starts at the XML declaration.
                memoryStream.Seek(0, SeekOrigin.Begin);

                return memoryStream;
            }
            catch
            {
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                }

                throw;
            }
        }
        #endregion

        #region Request Handling

        /// <summary>
        /// Runs once a response stream exists. It creates the local file, then under _lock decides
        /// whether to download. It downloads when free space exceeds the content length, unless the
        /// stored LastModifiedTime is at or after the server date and the last downloaded size
        /// equals the content length. For example, stored 10:00 and server 09:00 with both sizes
        /// 5000 skips the download, raises Completed with NotModified, and deletes the file at
        /// LocalStorage.Path.
        /// </summary>
        private void OnGotStream()
        {
            if (IsDisposedOrCanceled)
            {
                return;
            }

            try
            {
                string tempPath;

                // Returns null after CreateDownloadStream has raised FatalError and cancelled. The
                // cancel check below then cleans up and returns.
                Stream downloadStream = CreateDownloadStream(out tempPath);

                lock (_lock)
                {
                    // Checked again under the lock because a cancel can arrive while the file is
                    // being created; the new file is then removed rather than stored.
                    if (IsDisposedOrCanceled)
                    {
                        try
                        {
                            if (downloadStream != null)
                            {
                                downloadStream.Dispose();
                            }

                            if (!string.IsNullOrEmpty(tempPath) && File.Exists(tempPath))
                            {
                                File.Delete(tempPath);
                            }
                        }
                        catch
                        {

                        }

                        return;
                    }

                    _downloadStream = downloadStream;
                    // Stored so that Dispose can later close the stream and delete the file.
                    _downloadTempPath = tempPath;

                    /// get the content length reported by the server
                    /// this only provides accurate information for one key situation: on the first datasource download
                    /// this is because calling setting of header range to -1,-1 is how we get the actual content length before downloading
                    /// a file from the server.
                    /// In every other case, this number is misleading.  Particularly in interactive situations when calling ProcessContent()
                    long contentLength = ContentLengthFromStream(_liveStream);
                    try
                    {
                        // calculate the disk free space to ensure the content can fit..
                        // cwd: on windows this function works even if you provide a file path name that doesnt exist

                        // on unix systems, you simply cannot execute a successful directory does not exist

                        string message = string.Empty;

                        // on the first Datasource, the path in the tempPath is a shell folder .

                        long FreeSpace = CommonShared.MiscUtilityFunctions.GetAvailableFreeSpace(tempPath);

                        // Bytes divided by 1024 twice, so 5,242,880 bytes shows as 5 MB. These
                        // values are only used for logging.
                        double FreeSpaceInMB = FreeSpace / 1024f / 1024f;

                        double contentLengthInMB = contentLength / 1024f / 1024f;

                        if (AssetManager.ASSET_MESSAGES_VERBOSE)
                        {
                            Logging.Logger.Debug(
                                $"DynamicUrlDownloader OnGotStream() - content length reported from _liveStream (before download): {contentLengthInMB} MB, AvailableSpace: {FreeSpaceInMB} MB");
                        }

                        // False whenever the lengths differ, including when the server length is
                        // unknown (-1) and a real size was stored.
                        bool hasSameFileLength = LocalStorage.LastDownloadedFilesize == contentLength;

                        bool DownloadFile = false;

                        // does the filesystem have adequate space?

                        if (FreeSpace > contentLength)
                        {
                            // lets see if file needs to be updated .
                            DownloadFile = true;
                          

                        }
                        else
                        {
                            // Not enough space does not raise FatalError; it falls through to the
                            // skip branch, which reports Completed with a NotModified status.
                            message = $"not enough free space on drive {Path.GetPathRoot(tempPath)} to downolad content";
                        }

                        // The freshness check runs only when the server supplied a date and the
                        // space check passed.
                        if ((_lastModifiedDate != null) && DownloadFile)
                        {
                            if (LocalStorage.LastModifiedTime != null)
                            {
                                if (LocalStorage.LastModifiedTime.Value.CompareTo(_lastModifiedDate)>= 0
                                    && hasSameFileLength)
                                {
                                    DownloadFile = false;
                                    message = $"download not needed LastModifiedTime: {LocalStorage.LastModifiedTime} LastModifiedDate: {_lastModifiedDate.Value}";
                                }
                            }
                        }

                        // data file exists + newer modified date from server + free space( is not required to start downloading )
                        if (DownloadFile == true)
                        {
                            // Starts the read/write cycle; from here the callbacks drive the
                            // download to Completed or FatalError.
                            DownloadState state = new DownloadState(_liveStream, downloadStream, contentLength);
                            state.ReadAsync(DownloadReadCallBack);
                        }
                        else
                        {
                            // datafile already up to date -fire completed 
                            // we must avoid updating the LocalBackupPath,because in the event queue which executes one at a time, without cancelling
                            // or skipping we will be causing the engine to not re-download the content as desired, instead we should simply pass through

                            _lastModifiedDate = null;
                            // The date is cleared and the status forced to NotModified, so
                            // Completed handlers see that nothing new was downloaded.
                            _responseStatusCode = HttpStatusCode.NotModified;

                            // Handlers get the open file stream, which is disposed right after
                            // they return, so they must use it before returning.
                            PostCompleted(_downloadStream);
                            
                            if (_downloadStream != null)
                            {
                                _downloadStream.Dispose();
                                _downloadStream = null;
                            }

                            Logging.Logger.Debug(message);
                            // the original intent of this destroying of file during download was to prevent
                            // someone from opening up an incomplete file. (During a download)
                            // however as this was the last download attempt
                            // we capture the fact that it (1) has been downloaded at least one time 
                            // (2) is out of date and was requested to be needing to be downloaded
                            // (3) there is not enough disk space to downalod it.

                            // delete the partial file
                            if (File.Exists(LocalStorage.Path))
                            {
                                // Removes the empty file that CreateDownloadStream has just
                                // created at this path.
                                File.Delete(LocalStorage.Path);
                                
                            }
                        }

                    }
                    catch (IOException e)
                    {
                        // I/O errors from the space check or file handling are logged and reported
                        // here, while any other failure reaches the outer catch.
                        Logging.Logger.Error("OnGotStream() exception", e);
                        PostFatalError(e);
                    }
                }
 
            }
            catch(Exception ex)
            {
                PostFatalError(ex);
            }
        }
        
        /// <summary>
        /// A seekable stream reports its own Length. Otherwise the HttpClient Content-Length header
        /// is used. Anything else gives -1, which DownloadState and DownloadReadCallBack treat as
        /// an unknown length.
        /// </summary>
        public long ContentLengthFromStream(Stream stream)
        {
            long contentLength = -1;
            if(stream!=null)
            {
                if(stream.CanSeek)
                {
                    contentLength = stream.Length;
                }
                else if (_HttpContent?.Headers.ContentLength != null)
                {
                    try
                    {
                        contentLength = (long)_HttpContent.Headers.ContentLength;
                    }
                    catch
                    {
                       // we failed to parse the header properly, ignore and return -1
                    }
                }
            }
            return contentLength;
        }

        /// <summary>
        /// Deletes any existing file at LocalStorage.Path, appends the chosen extension to that
        /// path, and opens a new file there. On failure it raises FatalError before calling
        /// CancelAsync, because PostFatalError raises nothing once a cancel is recorded; it then
        /// returns null with a null path.
        /// </summary>
        private Stream CreateDownloadStream(out string tempPath)
        {
            Stream stream = null;

            try
            {
                if (File.Exists(LocalStorage.Path))
                {
                    File.Delete(LocalStorage.Path);
                }

                // Changes LocalStorage.Path itself, so tempPath and the FileStream below both use
                // the extended path.
                AppendProperExtension();

                tempPath = LocalStorage.Path;

                stream = new FileStream(LocalStorage.Path, FileMode.Create);

                if (AssetManager.ASSET_MESSAGES_VERBOSE && Logging.Logger.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Temporary file for downloaded data: \"" + ((FileStream)stream).Name + "\".");
                }
            }
            catch (Exception ex)
            {
                if (AssetManager.ASSET_MESSAGES_VERBOSE)
                {
                    Logging.Logger.Warn("Couldn't create a file stream for downloading. Using a memory stream instead.", ex);
                }

                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }

                tempPath = null;

                PostFatalError(ex);
                CancelAsync();
            }

            return stream;
        }

        /// <summary>
        /// Chooses the extension to append. First choice is the extension mapped from the mime type
        /// before any ';', so "text/xml; charset=utf-8" is looked up as "text/xml". Second choice
        /// is the extension of LocalFileName's result. Otherwise nothing is appended. It also
        /// records the Content-Disposition name in LocalStorage, or an empty string when the name
        /// came from the URL.
        /// </summary>
        private void AppendProperExtension()
        {
            bool appendContentDisposition;
            // LocalStorage.Path is passed as the localDirectory argument.
            string fileNameFromContentDisposition = LocalFileName(LocalStorage.Path, out appendContentDisposition); ;


            // If a local storage path is specified, use that
            string fileExtension = System.IO.Path.GetExtension(fileNameFromContentDisposition);
            //Removing " from the file extension.
            if (!string.IsNullOrEmpty(fileExtension))
            {
                // Quotes are removed because a quoted Content-Disposition name can leave a
                // trailing quote, so .pdf" becomes .pdf.
                fileExtension = fileExtension.Replace("\"", "");
            }

            string mimeType = string.Empty;
            if (_mimeType != null)
            {
                char[] separator = new char[] { ';' };
                String[] mimeTypes = _mimeType.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                if(mimeTypes.Any() && !string.IsNullOrEmpty(mimeTypes[0]))
                {
                    mimeType = MimeType.GetExtFromMimeType(mimeTypes[0]);
                }
            }

            if (!string.IsNullOrEmpty(mimeType))
            {
                LocalStorage.Path += mimeType;
            }
            else if (!string.IsNullOrEmpty(fileExtension))
            {
                LocalStorage.Path += fileExtension;
            }

            if (appendContentDisposition)
            {
                LocalStorage.ContentDispositionFileName = fileNameFromContentDisposition;
            }
            else
            {
                LocalStorage.ContentDispositionFileName = string.Empty;
            }
        }

        /// <summary>
        /// Monitor locks are re-entrant, so callbacks already holding _lock can read this without
        /// blocking.
        /// </summary>
        private bool IsDisposedOrCanceled
        {
            get 
            {
                lock (_lock)
                {
                    return _isDisposed || _cancelRequested;
                }
            }
        }

        /// <summary>
        /// Handles the async callback from the http web stream BeginRead operation.
        /// 
        /// <para>This callback will then use the local backup path's stream to write and download 
        /// the data from the stream in blocks, until it reaches the end of the content in the stream.  
        /// </para>
        /// <para/>
        /// <para>
        /// 
        /// after the initial _liveStream BeginRead / Callback, the downloadstream followas the same procedure after reading a bytes block
        /// of data from the liveStream / network stream</para>
        /// <para>Completion Signal </para>
        /// <para>When the end of file is reached, PostCompleted is called, and the download of the file is complete.</para>
        /// </summary>
        /// <param name="ar"></param>
        private void DownloadReadCallBack(IAsyncResult ar)
        {
            try
            {
                // A zero count from EndRead means the end of the stream.
                DownloadState state = (DownloadState)ar.AsyncState;

                // EndRead will throw an exception if the request has been cancelled.
                int count = state.LiveStream.EndRead(ar);
                bool isDownloadCompleted;

                int totalBytesRead;
                long totalLength;

                Stream downLoadStream;

                lock (_lock)
                {
                    // if we get an exception after cancelling,avoid handling it.
                    if (IsDisposedOrCanceled){return;}

                    // Write the bytes we just read and proceed to read the next set of bytes.
                    isDownloadCompleted = state.WriteAsync(count, DownloadWriteCallback);

                    // The one time that the download stream belongs to this file is when the transfer completes.
                    if (isDownloadCompleted)
                    {
                        // Reset the position to the start of the memory stream
                        _downloadStream.Seek(0, SeekOrigin.Begin);

                        if (AssetManager.ASSET_MESSAGES_VERBOSE && Logging.Logger.IsDebugEnabled)
                        {
                            Logging.Logger.Debug($"Finished downloading file from \"{DynamicUrl.ToString(_dynamicUrl)}\". Total bytes received: {state.TotalBytesRead}");
                        }
                    }

                    // Copied under the lock so that the Progress and Completed steps below run
                    // outside it with consistent values.
                    totalBytesRead = state.TotalBytesRead;
                    totalLength = state.ContentLength;

                    downLoadStream = _downloadStream;

                }

                PostProgress(totalBytesRead, totalLength);

                if (isDownloadCompleted)
                {
                    // we are done.

                    // as a condition of being done, we mark the file as MarkedAsCompletlyDownloaded.
                    if (totalBytesRead == totalLength || totalLength < 0)
                    {
                        LocalStorage.LastDownloadedFilesize = totalBytesRead;
                        PostCompleted(downLoadStream);
                    }
                    else
                    {
                        PostFatalError(
                            new Exception($"EndOfFile reached but downloaded length: {totalBytesRead} does not match server reported content length: {totalLength}"));
                    }
                    
                }
            }
            catch (Exception ex)
            {
                PostFatalError(ex);
            }
        }

        /// <summary>
        /// Handles the Async Download stream copy progress.
        /// <para>This method writes data to DownloadStream and if it still more content, it calls back to the DownloadReadCallBack</para>
        /// <para>Otherwise, returns.</para>
        /// </summary>
        /// <param name="ar">IAsyncResult</param>
        private void DownloadWriteCallback(IAsyncResult ar)
        {
            // Ends the write outside _lock, then under _lock checks for cancel and starts the next
            // read, which keeps the cycle going.
            try
            {
                DownloadState state = (DownloadState)ar.AsyncState;

                state.DownloadStream.EndWrite(ar);

                lock (_lock)
                {
                    if (IsDisposedOrCanceled)
                    {
                        return;
                    }

                    // Read the next bytes from the network stream to write to the download stream.
                    state.ReadAsync(DownloadReadCallBack);
                }
            }
            catch (Exception ex)
            {
                PostFatalError(ex);
            }
        }

        /// <summary>
        /// Only the first call has an effect; later calls, and calls after Dispose, return at once.
        /// It aborts any WebRequest under the lock and cancels the HttpClient token after leaving
        /// it. Because the Post helpers check the cancel flag, no Completed or FatalError follows a
        /// cancel.
        /// </summary>
        public void CancelAsync()
        {
            lock (_lock)
            {
                if (IsDisposedOrCanceled)
                {
                    return;
                }

                _cancelRequested = true;

                _request?.Abort();
            }
            _CancelToken?.Cancel();
        }

        #endregion

        #region Utility Methods
        /// <summary>
        /// Empties the framework's private ServicePoint table through reflection, so that the next
        /// request opens a new connection. If the field is missing or holds another type, this step
        /// is skipped and the request is still created.
        /// </summary>
        private WebRequest CreateWebRequest(Uri location)
        {
            // This strange reflection hack will reset all ServicePoints, which will cause another http connection to be created.
            //  for some strange reason http read time outs resulted that when we didnt create a new http connection.
            object servicePoints = typeof(ServicePointManager).InvokeMember("servicePoints", BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Static, null, null, null);
            if (servicePoints != null)
            {
                HybridDictionary sps = servicePoints as System.Collections.Specialized.HybridDictionary;
                sps?.Clear();
            }
            return HttpWebRequest.Create(location);
        }
   
        /// <summary>
        /// Restricted headers cannot be added by name on HttpWebRequest, so Accept, Expect, Host,
        /// Referer and Content-Type go through their properties. Other restricted names are logged
        /// and dropped, and unrestricted headers are added as given.
        /// </summary>
        private static void AddHttpRequestHeaders(ContentManager.DataModel.DynamicUrl dynamicUrl, HttpWebRequest httpWebRequest)
        {
            foreach (var kvp in dynamicUrl.Headers)
            {
                string headerName = kvp.Key;
                string headerValue = kvp.Value;

                if (WebHeaderCollection.IsRestricted(headerName))
                {
                    if (headerName.Equals("Accept", StringComparison.OrdinalIgnoreCase))
                    {
                        httpWebRequest.Accept = kvp.Value;
                    }
                    else if (headerName.Equals("Expect", StringComparison.OrdinalIgnoreCase))
                    {
                        httpWebRequest.Expect = headerValue;
                    }
                    else if (headerName.Equals("Host", StringComparison.OrdinalIgnoreCase))
                    {
                        httpWebRequest.Host = headerValue;
                    }
                    else if (headerName.Equals("Referer", StringComparison.OrdinalIgnoreCase))
                    {
                        httpWebRequest.Referer = headerValue;
                    }
                    else if (headerName.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        httpWebRequest.ContentType = headerValue;
                    }
                    else
                    {
                        Logging.Logger.InfoFormat("Ignoring restricted header name {0} with value {1} from DynamicUrl.", headerName, headerValue);
                    }
                }
                else
                {
                    httpWebRequest.Headers.Add(headerName, dynamicUrl.Headers[headerName]);
                }
            }
        }

        /// <summary>
        /// HttpClient counterpart. Header names are still classified with
        /// WebHeaderCollection.IsRestricted, but the five allowed names are added straight to the
        /// header collection. Other restricted names, such as User-Agent or Range, are logged and
        /// dropped.
        /// </summary>
        private static void AddHttpRequestHeaders(ContentManager.DataModel.DynamicUrl dynamicUrl, HttpRequestHeaders httpWebRequest)
        {
            foreach (var kvp in dynamicUrl.Headers)
            {
                string headerName = kvp.Key;
                string headerValue = kvp.Value;

                if (WebHeaderCollection.IsRestricted(headerName))
                {
                    if (headerName.Equals("Accept", StringComparison.OrdinalIgnoreCase))
                    {
                        httpWebRequest.Add(headerName, headerValue);
                    }
                    else if (headerName.Equals("Expect", StringComparison.OrdinalIgnoreCase))
                    {
                        httpWebRequest.Add(headerName, headerValue);
                    }
                    else if (headerName.Equals("Host", StringComparison.OrdinalIgnoreCase))
                    {
                        httpWebRequest.Add(headerName, headerValue);
                    }
                    else if (headerName.Equals("Referer", StringComparison.OrdinalIgnoreCase))
                    {
                        httpWebRequest.Add(headerName, headerValue);
                    }
                    else if (headerName.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        httpWebRequest.Add(headerName, headerValue);
                    }
                    else
                    {
                        Logging.Logger.InfoFormat("Ignoring restricted header name {0} with value {1} from DynamicUrl.", headerName, headerValue);
                    }
                }
                else
                {
                    httpWebRequest.Add(headerName, dynamicUrl.Headers[headerName]);
                }
            }
        }

        /// <summary>
        /// "user:pass" becomes a NetworkCredential, with the split limited to two parts so a
        /// password may contain ':'. User info without a colon sets nothing.
        /// </summary>
        private static void UseUserInfoAsCredentials(string userInfo, WebRequest httpRequest)
        {
            if (!String.IsNullOrEmpty(userInfo))
            {
                string[] UserCreds = userInfo.Split(new[] { ':' }, 2);
                if (UserCreds.Length == 2)
                    httpRequest.Credentials = new NetworkCredential(UserCreds[0], UserCreds[1]);
            }
        }

        /// <summary>
        /// If either username or password is set, an explicit credential including Domain is built;
        /// otherwise the process's default credentials are used.
        /// </summary>
        private ICredentials CurrentCredentials(DynamicUrl location)
        {
            ICredentials credentials;
            if (!String.IsNullOrEmpty(location.Username) || !String.IsNullOrEmpty(location.Password))
            {
                credentials = new NetworkCredential(location.Username, location.GetPasswordAsClearText(), location.Domain);
            }
            else
            {
                credentials = CredentialCache.DefaultCredentials;
            }
            return credentials;
        }

        /// <summary>
        /// A null URL gives false, and SQL needs both a connection string and command text. SFTP
        /// URLs and SEARCH requests are always allowed, and any other URL needs a non-empty path.
        /// </summary>
        public static bool CanDownload(DynamicUrl url, IPlayerContext context)
        {
            if (url == null)
            {
                return false;
            }

            if (url.Method == DynamicUrl.RequestMethod.SQL)
            {
                return (!string.IsNullOrEmpty(url.ConnectionString)) && (!string.IsNullOrEmpty(url.CommandText));
            }

            // ignore empty path names
            // in particular HTTP cant handle an empty path = empty SCHEMA ://Host Exception
            // because the http scheme requires the host name port number all the path name  query name etc
            // which acts as a lookup on the server
            if(url.IsSftp(context))
            {
                return true;
            }

            if (url.Method == DynamicUrl.RequestMethod.SEARCH)
            {
                return true;
            }

            return !string.IsNullOrEmpty(url.Path);
        }

        /// <summary>
        /// SQL and any other unlisted method give an empty string.
        /// </summary>
        public string RequestMethodToString(DynamicUrl.RequestMethod m)
        {
            switch (m)
            {
                case DynamicUrl.RequestMethod.GET:
                    return "GET";
                case DynamicUrl.RequestMethod.POST:
                    return "POST";
                case DynamicUrl.RequestMethod.SEARCH:
                    return "SEARCH";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Matching ignores case because the input is lowercased, and "webdav" is an alias for
        /// SEARCH. Unknown names give null, and a null argument throws NullReferenceException from
        /// ToLower.
        /// </summary>
        public static DynamicUrl.RequestMethod? RequestMethodFromString(string method)
        {
            switch (method.ToLower())
            {
                case "get":
                    return DynamicUrl.RequestMethod.GET;
                case "post":
                    return DynamicUrl.RequestMethod.POST;
                case "search":
                case "webdav":
                    return DynamicUrl.RequestMethod.SEARCH;
                case "sql":
                    return DynamicUrl.RequestMethod.SQL;
                default:
                    return null;
            }
        }

        /// <summary>
        /// When provided with a preference path on the local machine for downloaded content, this method
        /// inspects the URL to determine the filename to use.
        /// </summary>
        /// <param name="localDirectory">string</param>
        /// <returns>string</returns>
        public string LocalFileName(string localDirectory, out bool isFromContentDisposition)
        {
            // The Content-Disposition name is preferred; otherwise the DynamicUrl builds a
            // descriptive name. The result is then cleaned, and text/html content gets ".html"
            // unless the name already ends in .htm or .html. That check is case-sensitive, so
            // "report" becomes "report.html" while "A.HTML" becomes "A.HTML.html".
            string fileName = _FileNameFromContentDisposition;

            isFromContentDisposition = !string.IsNullOrWhiteSpace(fileName);

            if (!isFromContentDisposition)
            {
                string pageToken;
                fileName = _dynamicUrl.GetDescriptiveFileName(null, localDirectory, out pageToken);
            }

            if (!string.IsNullOrEmpty(fileName))
            {
                fileName = IO.CleanFileName(fileName);
            }

            if (!string.IsNullOrEmpty(_mimeType) && _mimeType.StartsWith("text/html") && !fileName.EndsWith(".htm") && !fileName.EndsWith(".html"))
            {
                fileName += ".html";
            }

            return fileName;
        }

        /// <summary>
        /// Determines the MIME type (content-type) of the response.
        /// </summary>
        /// <param name="response">The response to check.</param>
        /// <returns>the MIME type or null if it can't be determined.</returns>
        private string MimeTypeFromResponse(HttpResponseMessage response)
        {
            // Returns the Content-Type header. For octet types it replaces this with the type
            // mapped from the Content-Disposition file extension. When nothing is found, it falls
            // back to the type mapped from the request URI's extension. Errors of type
            // NotImplementedException give null before the fallback runs.
            string mimeType = null;
            try
            {
                mimeType = response?.Content?.Headers?.ContentType?.ToString();
                HttpContentHeaders headers = response?.Content?.Headers;
                if (headers != null && mimeType != null && mimeType.Contains("octet"))
                {

                    for (int i = 0; i < headers.Count(); i++)
                    {
                        // Check each value of content-disposition for Filename and extract Extension
                        foreach (KeyValuePair<string, IEnumerable<string>> head in headers)
                        {
                            string key = head.Key;

                            if (string.Equals(key, "Content-Disposition", StringComparison.OrdinalIgnoreCase))
                            {
                                var Location = headers.GetValues(key);
                                if (Location.Any())
                                {
                                    foreach (var val in Location)
                                    {
                                        char[] separator = new char[] { ';' };
                                        // For attachment; filename="Data.CSV" the token is
                                        // uppercased and stripped to DATA.CSV, so ".CSV" is the
                                        // extension looked up. The break only leaves the token
                                        // loop, so a later matching value overwrites an earlier
                                        // one.
                                        String[] tokens = val.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                        foreach (string t in tokens)
                                        {
                                            if (t.ToUpper().Contains("FILENAME="))
                                            {
                                                mimeType = MimeType.GetMimeType(
                                                    System.IO.Path.GetExtension(t.ToUpper().Replace("FILENAME=", "").Replace("\"", "")));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (NotImplementedException ex)
            {
                Logging.Logger.Info($"The response type \"{response.GetType()}\" does not support getting the content type.", ex);
                mimeType = null;
            }

            if (mimeType == null)
            {
                try
                {
                    // Fallback: a request URI ending in feed.xml is looked up as ".xml".
                    mimeType = response?.RequestMessage.RequestUri.AbsoluteUri;
                    mimeType = MimeType.GetMimeType(System.IO.Path.GetExtension(mimeType));
                }
                catch (NotImplementedException ex)
                {
                    Logging.Logger.Info($"The response type \"{response.GetType()}\" does not support getting the mime type from AbsoluteUri.", ex);
                    mimeType = null;
                }
            }

           

            return mimeType;
        }

        /// <summary>
        /// WebRequest counterpart. It starts from an empty string, so only a null ContentType, not
        /// an empty one, reaches the fallback that uses the response URI.
        /// </summary>
        private string MimeTypeFromResponse(WebResponse response)
        {
            string mimeType = string.Empty;
            try
            {
                mimeType = response.ContentType;
                if (mimeType != null && mimeType.Contains("octet"))
                {
                    WebHeaderCollection headers = response.Headers;
                    for(int i=0;i<headers.Count;i++)
                    {
                        // Check each value of content-disposition for Filename and extract Extension
                        String key = headers.GetKey(i);
                        if (string.Equals(key, "Content-Disposition", StringComparison.OrdinalIgnoreCase))
                        {
                            var Location = headers.GetValues(key);
                            if (Location.Any())
                            {
                                foreach (var val in Location)
                                {
                                    char[] separator = new char[] { ';' };
                                    String[] tokens = val.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (string t in tokens)
                                    {
                                        if (t.ToUpper().Contains("FILENAME="))
                                        {
                                            mimeType = MimeType.GetMimeType(
                                                System.IO.Path.GetExtension(t.ToUpper().Replace("FILENAME=", "").Replace("\"", "")));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (NotImplementedException ex)
            {
                Logging.Logger.Info($"The response type \"{response.GetType()}\" does not support getting the content type.", ex);
                mimeType = null;
            }

            if (mimeType == null)
            {
                try
                {
                    mimeType = response.ResponseUri.AbsoluteUri;
                    mimeType = MimeType.GetMimeType(System.IO.Path.GetExtension(mimeType));
                }
                catch (NotImplementedException ex)
                {
                    Logging.Logger.Info($"The response type \"{response.GetType()}\" does not support getting the mime type from AbsoluteUri.", ex);
                    mimeType = null;
                }
            }



            return mimeType;
        }

        /// <summary>
        /// The first alternative captures text after filename= up to a ';'. The second captures the
        /// first double-quoted text. So filename=a.pdf; size=1 gives a.pdf, filename="a.pdf" at the
        /// end gives a.pdf through the quoted form, and filename="a.pdf"; size=1 gives "a.pdf" with
        /// its quotes.
        /// </summary>
        private readonly Regex _contentDispositionFileNameMatcher = new Regex("filename=((?<fname1>[^;]+);)|(\"(?<fname2>[^\"]+)\")", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Returns the matched name, or null when the header is absent, nothing matches, or an
        /// error is logged.
        /// </summary>
        private string FileNameFromContentDisposition(HttpResponseMessage httpResponse)
        {
            string fileName = null;
            try
            {
                string contentDisposition = null;

                lock (_lock)
                {
                    contentDisposition = httpResponse.Content.Headers?.ContentDisposition?.ToString();
                }

                if (!string.IsNullOrEmpty(contentDisposition))
                {
                    Match matcher = _contentDispositionFileNameMatcher.Match(contentDisposition);
                    if (matcher.Success)
                    {
                        if (matcher.Groups["fname1"].Success)
                        {
                            fileName = matcher.Groups["fname1"].Value;
                        }
                        else if (matcher.Groups["fname2"].Success)
                        {
                            fileName = matcher.Groups["fname2"].Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error processing content disposition for \"" + _dynamicUrl.ToUrlString(null) + "\".", ex);
            }

            return fileName;
        }

        /// <summary>
        /// Same extraction, applied to the header of the WebResponse stored in _response; it gives
        /// null when no HTTP response has been stored.
        /// </summary>
        private string FileNameFromContentDisposition()
        {
            string fileName = null;
            try
            {
                string contentDisposition = null;

                lock (_lock)
                {
                    HttpWebResponse httpResponse = _response as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        contentDisposition = httpResponse.GetResponseHeader("content-disposition");
                    }
                }

                if (!string.IsNullOrEmpty(contentDisposition))
                {
                    Match matcher = _contentDispositionFileNameMatcher.Match(contentDisposition);
                    if (matcher.Success)
                    {
                        if (matcher.Groups["fname1"].Success)
                        {
                            fileName = matcher.Groups["fname1"].Value;
                        }
                        else if (matcher.Groups["fname2"].Success)
                        {
                            fileName = matcher.Groups["fname2"].Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error processing content disposition for \"" + _dynamicUrl.ToUrlString(null) + "\".", ex);
            }

            return fileName;
        }
        #endregion

        #region Copied from System.Web
        /// <summary>
        /// Form-style encoding of the UTF-8 bytes: letters, digits and -_.!*'() pass through, a
        /// space becomes '+', and every other byte becomes %xx in lowercase hex. A null input gives
        /// null.
        /// </summary>
        private string UrlEncode(string str)
        {
            if (str == null)
                return null;

            return UrlEncode(str, System.Text.Encoding.UTF8);
        }


        private string UrlEncode(string str, Encoding e)
        {
            if (str == null)
                return null;

            return Encoding.ASCII.GetString(UrlEncodeToBytes(str, e));
        }

        private byte[] UrlEncodeToBytes(string str, Encoding e)
        {
            if (str == null)
                return null;

            byte[] bytes = e.GetBytes(str);
            return UrlEncodeBytesToBytesInternal(bytes, 0, bytes.Length, false);
        }

        /// <summary>
        /// The first pass counts bytes to size the output: each encoded byte grows by two, while a
        /// space stays one byte. "a b/c" has one space and one encoded byte, giving 5+2=7 bytes,
        /// "a+b%2fc". When nothing needs encoding and alwaysCreateReturnValue is false, the input
        /// array itself is returned.
        /// </summary>
        private byte[] UrlEncodeBytesToBytesInternal(byte[] bytes, int offset, int count, bool alwaysCreateReturnValue)
        {
            int cSpaces = 0;
            int cUnsafe = 0;

            // count them first
            for (int i = 0; i < count; i++)
            {
                // Bytes of 0x80 and above map to non-ASCII chars, which fail IsSafe and are
                // percent-encoded.
                char ch = (char)bytes[offset + i];

                if (ch == ' ')
                    cSpaces++;
                else if (!IsSafe(ch))
                    cUnsafe++;
            }

            // nothing to expand?
            if (!alwaysCreateReturnValue && cSpaces == 0 && cUnsafe == 0)
                return bytes;

            // expand not 'safe' characters into %XX, spaces to +s
            byte[] expandedBytes = new byte[count + cUnsafe * 2];
            int pos = 0;

            for (int i = 0; i < count; i++)
            {
                byte b = bytes[offset + i];
                char ch = (char)b;

                if (IsSafe(ch))
                {
                    expandedBytes[pos++] = b;
                }
                else if (ch == ' ')
                {
                    expandedBytes[pos++] = (byte)'+';
                }
                else
                {
                    expandedBytes[pos++] = (byte)'%';
                    expandedBytes[pos++] = (byte)IntToHex((b >> 4) & 0xf);
                    expandedBytes[pos++] = (byte)IntToHex((b) & 0xf);
                }
            }

            return expandedBytes;
        }

        /// <summary>
        /// Maps 0-9 to digits and 10-15 to 'a'-'f', so 0x2f yields '2' and 'f'.
        /// </summary>
        private char IntToHex(int n)
        {
            if (n <= 9)
                return (char)(n + '0');
            else
                return (char)(n - 10 + 'a');
        }

        private bool IsSafe(char ch)
        {
            if (ch >= 'a' && ch <= 'z' || ch >= 'A' && ch <= 'Z' || ch >= '0' && ch <= '9')
                return true;

            switch (ch)
            {
                case '-':
                case '_':
                case '.':
                case '!':
                case '*':
                case '(':
                case ')':
                case '\'':
                    return true;
            }

            return false;
        }
        #endregion

        #region Auto-Generated boilerplate IDisposable code

        /// <summary>
        /// Set by Dispose and read through IsDisposedOrCanceled by every callback to stop the
        /// cycle.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// The public setter can turn the flag back to false, which lets callbacks continue and
        /// lets Dispose run its cleanup again.
        /// </summary>
        public bool IsDisposed
        {
            get 
            {
                lock(_lock) 
                {
                    return _isDisposed; 
                } 
            }
            set 
            { 
                lock(_lock) 
                {
                    _isDisposed = value; 
                } 
            }
        }

        /// <summary>
        /// The finalizer reaches the same cleanup through Dispose(false).
        /// </summary>
        ~DynamicUrlDownloader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Under _lock it cancels pending HttpClient requests, releases the response objects, takes
        /// over the streams and temp path, clears the fields and marks the instance disposed.
        /// Outside the lock it closes the download stream, deletes the file unless RetainTempFile
        /// is set, and closes the live stream. Callers that want to keep the downloaded file must
        /// set RetainTempFile before disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Stream downloadStream;
            string downloadTempPath;
            bool retainTempFile;
            Stream liveStream;
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                _HttpClient?.CancelPendingRequests();

                _HttpResponseMessage?.Dispose();
                _HttpResponseMessage = null;

                _HttpContent?.Dispose();
                _HttpContent = null;

                // The WebResponse is both closed and disposed, which disconnects the network
                // stream for the WebRequest path.
                if (_response != null)
                {
                    // Abort the response - this disconnects the network stream.
                    _response.Close();

                    // From reflecting, HttpWebResponse Close doesn't dispose of the stream
                    // Explicitly dispose of it here.
                    _response.Dispose();

                    _response = null;
                }

                downloadStream = _downloadStream;
                _downloadStream = null;
                downloadTempPath = _downloadTempPath;
                _downloadTempPath = null;

                // Read under the lock so that a concurrent RetainTempFile change cannot land
                // between reading it and deleting the file.
                retainTempFile = _retainTempFile;

                liveStream = _liveStream;
                _liveStream = null;

                _request = null;
                _HttpClient?.Dispose();
                _HttpClient = null;

                _isDisposed = true;
            }

            DisposeDownloadStream(downloadStream, downloadTempPath, retainTempFile);

            if (liveStream != null)
            {
                liveStream.Close();
            }
            liveStream?.Dispose();
        }

        /// <summary>
        /// The stream is closed before deletion so that the file is no longer held open; a failed
        /// delete is logged rather than thrown.
        /// </summary>
        private void DisposeDownloadStream(Stream downloadStream, string downloadTempPath, bool retainTempFile)
        {
            if (downloadStream == null){return;}

            downloadStream.Close();

            // Make sure stream is disposed before deleting the file.
            downloadStream.Dispose();

            if(!retainTempFile && !string.IsNullOrEmpty(downloadTempPath))
            {
                try
                {
                    if (File.Exists(downloadTempPath))
                    {
                        File.Delete(downloadTempPath);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Warn("Unable to delete temporary download file \"" + downloadTempPath + "\".", ex);
                }
            }
        }

        private DynamicUrl _dynamicUrl;

        /// <summary>
        /// Created for each request and released in Dispose after its pending requests are
        /// cancelled.
        /// </summary>
        private HttpClient _HttpClient;

        private HttpResponseMessage _HttpResponseMessage;
        private HttpContent _HttpContent;

        /// <summary>
        /// Cancelled by CancelAsync, which stops a GetAsync call still waiting for headers.
        /// </summary>
        private CancellationTokenSource _CancelToken;


        #endregion
    }
}
