/*
 * Keeps one resource addressed by a DynamicUrl loaded through a strategy object, and refreshes it
 * on a timer. Initialize can first load an earlier local copy, found either directly or through a
 * shortcut file, and then CheckTimer either arms a System.Timers.Timer or starts a download at
 * once. Finished downloads pass through Downloader_Completed or Downloader_FatalError. There the
 * bytes may be staged as a PendingLocalCopy, offered to listeners through SetContent, committed
 * into the cache directory and counted as success or failure, and CompleteUpdate then rearms the
 * timer. _lock guards scheduling, statistics, listeners, paths and the staged copy, while
 * _strategyLock guards the strategy and its content. After too many consecutive failures, updates
 * pause for a timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Timers;
using ContentManager.DataModel;
using ContentManager.Util;
using RENRORIX.RENRORIXDownload;
using Timer = System.Timers.Timer;

namespace ZalvaTro.Download.Cache
{
	public class CachedDocument : IDisposable
	{
		/// <summary>
		/// A zero interval means no periodic refresh: CheckTimer only schedules when the interval
		/// is above zero, and SetUpdateIntervalInternal treats zero as "no interval set yet".
		/// </summary>
		public static readonly TimeSpan NeverStale = TimeSpan.Zero;
		
		/// <summary>
		/// Null means the strategy is picked later in EnsureStrategy from the MIME type or the file
		/// extension.
		/// </summary>
		readonly Type _strategyType;
		BaseStrategy _strategy;
		string _localPath;
		/// <summary>
		/// Set when the committed file is an independent copy; Dispose deletes _localPath only when
		/// this is true.
		/// </summary>
		bool _ownsLocalFile;
		Timer _timer;
		/// <summary>
		/// Records what the running timer was armed for; Timer_Elapsed treats FailureTimeoutExpired
		/// as a request to reschedule, not to update.
		/// </summary>
		TimerElapsedReason _elapsedReason = TimerElapsedReason.UpdateIntervalExpired;
		
		readonly List<ICachedDocumentListener> _listeners = new List<ICachedDocumentListener>();
		/// <summary>
		/// Static, so it is shared by every instance; while it is set, CompleteUpdate does not
		/// reschedule.
		/// </summary>
		static bool _ShutDown;
		
		readonly object _lock = new object();
		readonly object _strategyLock = new object();
		
		/// <summary>
		/// MinValue makes the first CheckTimer find the interval already elapsed, so the first
		/// download starts immediately.
		/// </summary>
		DateTime _lastCheckTime = DateTime.MinValue;
		/// <summary>
		/// With the defaults below, after 5 consecutive failed downloads further updates wait 15
		/// minutes, counted from the last failure.
		/// </summary>
		int _consecutiveFailureCount;
		DateTime _lastFailedUpdateTime = DateTime.MinValue;
		bool _lastUpdateSuccessful;
		HttpStatusCode? _lastInterestingStatusCode;
		int _maxAllowedConsecutiveFailures = 5;
		TimeSpan _failureTimeoutDuration = TimeSpan.FromMinutes(15);
		/// <summary>
		/// Starts at NeverStale so that the constructor's first SetUpdateIntervalInternal call
		/// always stores its value.
		/// </summary>
		TimeSpan _updateInterval = NeverStale;
		
		readonly DynamicUrl _dynamicUrl;
		readonly IPlayerContext _context;
		string _mimeType;
		DateTime? _lastModifiedDate;
		bool _wantStoreOnDisk;
		DynamicUrlDownloader _downloader;
		/// <summary>
		/// A downloaded file staged outside the cache. SetContent commits it once listeners accept,
		/// keeps it when they answer Pending, and disposes it when they answer Failure or when a
		/// newer copy replaces it.
		/// </summary>
		PendingLocalCopy _pendingLocalCopy;
		
		/// <summary>
		/// Null or BaseStrategy itself selects auto-detection, and any type not derived from
		/// BaseStrategy throws. Nothing is loaded or scheduled here; Initialize must be called for
		/// that.
		/// </summary>
		public CachedDocument(DynamicUrl url, TimeSpan updateInterval, IPlayerContext context, Type strategyType)
		{
			var baseStrategyType = typeof(BaseStrategy);
			if ( strategyType == null || strategyType == baseStrategyType )
			{
				_strategyType = null;
			}
			else if ( !strategyType.IsSubclassOf(baseStrategyType) )
			{
				throw new ArgumentException("strategyType " + strategyType + " must be subclass of " + baseStrategyType + ".");
			}
			else
			{
				_strategyType = strategyType;
			}
			
			_dynamicUrl = (DynamicUrl)url.Clone();
			SetUpdateIntervalInternal(updateInterval);
			
			_context = context;
		}
		
		/// <summary>
		/// Passes false so the timer and downloader are disposed without unsubscribing handlers;
		/// the strategy is still disposed.
		/// </summary>
		~CachedDocument()
		{
			Dispose(false);
		}
		
		public BaseStrategy Strategy
		{
			get
			{
				lock ( _strategyLock )
				{
					return _strategy;
				}
			}
		}

		public int Version
		{
			get
			{
				lock ( _strategyLock )
				{
					// Reports 0 while no strategy exists yet.
					return _strategy == null ? 0 : _strategy.Version;
				}
			}
		}

		public string LocalPath
		{
			get
			{
				lock ( _lock )
				{
					return _localPath;
				}
			}
		}

		/// <summary>
		/// Forgets the local path and disposes any staged copy, which deletes its temp source file,
		/// but does not delete the file at _localPath.
		/// </summary>
		internal void ClearFromDisk()
		{
			lock ( _lock )
			{
				DiscardPendingLocalCopy();
				_localPath = null;
			}
		}

		public static bool ShutDown
		{
			get { return _ShutDown; }
			set { _ShutDown = value; }
		}

		/// <summary>
		/// Loading from disk does not stamp _lastCheckTime, so the following CheckTimer still finds
		/// the interval elapsed and starts a download when the interval is positive.
		/// </summary>
		public void Initialize()
		{
			if ( CanStoreOnDisk )
			{
				CheckForLocalCopy();
			}
			
			CheckTimer();
		}
		
		/// <summary>
		/// Looks in the cache directory for the descriptive file name, and otherwise for a shortcut
		/// file with that name plus the link extension, which records a MIME type and a target
		/// name. A relative target resolves against the cache directory. Every error is logged,
		/// never thrown.
		/// </summary>
		void CheckForLocalCopy()
		{
			// First, check if we have a usable local copy from a previous run.
			string originalName = string.Empty;
			var basePath = _dynamicUrl.GetDescriptiveFileName(_context, ContentCache.LocalCopyDirectory, out originalName);
			if ( string.IsNullOrEmpty(basePath) )
			{
				Logging.Logger.Error("GetDescriptiveFileName yielded empty for URL \"" + _dynamicUrl + "\".");
				return;
			}
			
			string localPath = Path.Combine(ContentCache.LocalCopyDirectory, basePath);
			string filePath = null;
			
			string previousMimeType = null;
			
			// A direct file wins; previousMimeType stays null, so EnsureStrategy falls back to the
			// file extension.
			if ( File.Exists(localPath) )
			{
				filePath = localPath;
			}
			else
			{
				string shortcutPath = localPath + CachedDocumentLink.DefaultExtension;

				try
				{
					if ( File.Exists(shortcutPath) )
					{
						var link = new CachedDocumentLink(shortcutPath);
						previousMimeType = link.MimeType;
						string target = link.Target;
						
						if ( string.IsNullOrEmpty(target) )
						{
							// Thrown only to reach the catch below, which logs a warning and
							// leaves filePath null, so nothing is loaded.
							throw new Exception("Shortcut \"" + shortcutPath + "\" yielded an empty file name.");
						}
						
						if ( !Path.IsPathRooted(target) )
						{
							target = Path.Combine(ContentCache.LocalCopyDirectory, target);
						}
						
						filePath = target;
					}
				}
				catch ( Exception ex )
				{
					Logging.Logger.Warn("CachedDocument: Error loading shortcut \"" + shortcutPath + "\" for location \"" + localPath + "\".", ex);
				}
			}
			
			if ( !string.IsNullOrEmpty(filePath) )
			{
				try
				{
					object content = null;
					var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					try
					{
						lock ( _strategyLock )
						{
							EnsureStrategy(previousMimeType, filePath);
							// The strategy is created and loaded under one lock hold, so no other
							// thread sees a strategy without content from this load.
							content = _strategy.LoadFromStream(stream);
						}
					}
					finally
					{
						// A strategy may return the stream itself as its content; in that case the
						// stream must stay open, and ownership passes with the content.
						if ( stream != content )
						{
							stream.Dispose();
						}
					}
					
					SetContent(content);
					// The file's last write time serves as the last-modified date, because Commit
					// sets it from the server date; this lets the next download send
					// If-Modified-Since. The result of SetContent is not checked here.
					UpdateStatistics(true, previousMimeType, false, File.GetLastWriteTimeUtc(filePath));
					lock ( _lock )
					{
						_localPath = filePath;
					}
				}
				catch ( Exception ex )
				{
					Logging.Logger.Error("CachedDocument: Error loading from local file at \"" + filePath + "\".", ex);
				}
			}
		}
		
		public bool LastUpdateSuccessful
		{
			get
			{
				lock ( _lock )
				{
					return _lastUpdateSuccessful;
				}
			}
		}
		
		protected bool IsGone
		{
			get
			{
				lock ( _lock )
				{
					// After a 410 response, RetrieveAsync, UpdateAsync, CheckTimer and
					// Timer_Elapsed all stop, so no later download can replace this stored code.
					return _lastInterestingStatusCode != null && _lastInterestingStatusCode.Value == HttpStatusCode.Gone;
				}
			}
		}

		internal TimeSpan UpdateInterval
		{
			get
			{
				lock ( _lock )
				{
					return _updateInterval;
				}
			}
			// Reschedules only when the stored value actually changed; because
			// SetUpdateIntervalInternal only shortens the interval, a longer value leaves the
			// timer as it is.
			set
			{
				lock ( _lock )
				{
					var oldValue = _updateInterval;
					SetUpdateIntervalInternal(value);
					if ( oldValue != _updateInterval )
					{
						CheckTimer();
					}
				}
			}
		}
		
		/// <summary>
		/// Negative values throw. A value is kept only when no interval is set yet, or when it is
		/// nonzero and shorter. Example: with 10 minutes stored, 5 minutes gives 5, while 20
		/// minutes or zero keep 10.
		/// </summary>
		void SetUpdateIntervalInternal(TimeSpan value)
		{
			if ( value < TimeSpan.Zero )
			{
				throw new ArgumentException("Update interval can't be less than zero.");
			}
			
			lock ( _lock )
			{
				if ( _updateInterval == NeverStale || (value != NeverStale && value < _updateInterval) )
				{
					_updateInterval = value;
				}
			}
		}
		
		/// <summary>
		/// Acts only when the interval is positive, the resource is not Gone and no download is
		/// running. A pending failure timeout takes priority over the interval. Example: with a
		/// 10-minute interval and the last check 4 minutes ago, the timer is set to 6 minutes. If 5
		/// failures occurred and the last was 3 minutes ago, it is set to 12 minutes with reason
		/// FailureTimeoutExpired. If neither time remains, the download starts now.
		/// </summary>
		void CheckTimer()
		{
			lock ( _lock )
			{
				if ( IsDisposed )
				{
					return;
				}
				
				if ( _updateInterval > TimeSpan.Zero && !IsGone && !IsRetrieving )
				{
					var now = DateTime.UtcNow;
					var remainingFromLast = (_lastCheckTime + _updateInterval) - now;
					
					var remainingFromProblem = RemainingFailureTimeoutDuration(now);

					if ( remainingFromProblem != null || remainingFromLast > TimeSpan.Zero )
					{
						TimeSpan remaining = (remainingFromProblem != null) ? remainingFromProblem.Value : remainingFromLast;
						
						double intervalMs = remaining.TotalMilliseconds;
						
						bool createdTimer;
						
						if ( _timer == null )
						{
							_timer = new Timer
							{
								AutoReset = true
							};
							_timer.Elapsed += Timer_Elapsed;
							
							createdTimer = true;
						}
						else
						{
							// An existing timer is only rescheduled to a shorter interval, or when
							// a failure timeout has started. Otherwise it keeps its interval and
							// its reason. AutoReset makes it fire repeatedly, and Timer_Elapsed
							// re-evaluates each time.
							createdTimer = intervalMs < _timer.Interval
							               || (remainingFromProblem != null && _elapsedReason != TimerElapsedReason.FailureTimeoutExpired);
						}
						
						if ( createdTimer )
						{
							// System.Timers.Timer rejects intervals above Int32.MaxValue
							// milliseconds, so long intervals are capped just below that limit.
							const double maxInterval = 2.1474836469e+09; // 24.8 days
							intervalMs = Math.Min(intervalMs, maxInterval);
							_timer.Interval = intervalMs;
							// The reason is stored together with the interval, so Timer_Elapsed
							// knows whether this tick is a due update or the end of a failure
							// timeout.
							_elapsedReason = (remainingFromProblem != null) ? TimerElapsedReason.FailureTimeoutExpired : TimerElapsedReason.UpdateIntervalExpired;
						}
						
						_timer.Start();
					}
					else
					{
						// The timer is dropped before the download so that no tick arrives during
						// retrieval; CompleteUpdate calls CheckTimer afterwards, which creates a
						// fresh timer.
						DisposeTimer(true);
						UpdateAsync();
					}
				}
				else
				{
					DisposeTimer(true);
				}
			}
		}
		
		/// <summary>
		/// Callers pass false from the finalizer, so the Elapsed handler is not removed there, but
		/// the timer is still stopped and disposed.
		/// </summary>
		void DisposeTimer(bool disposing)
		{
			lock ( _lock )
			{
				if ( _timer != null )
				{
					_timer.Enabled = false;
					if ( disposing )
					{
						_timer.Elapsed -= Timer_Elapsed;
					}
					_timer.Dispose();
					_timer = null;
				}
			}
		}

		public DynamicUrl DynamicUrl
		{
			get { return _dynamicUrl; }
		}

		public IPlayerContext Context
		{
			get { return _context; }
		}
		
		public bool HasContent
		{
			get
			{
				// Only the reference is taken under the lock, so the strategy's HasContent check
				// runs without _strategyLock held.
				BaseStrategy strategy = null;
				lock ( _strategyLock )
				{
					strategy = _strategy;
				}
				
				return (strategy != null && strategy.HasContent(this));
			}
		}

		/// <summary>
		/// Listeners vote first through NotifyChanging. Failure drops the staged copy and keeps the
		/// old content. Pending with a staged copy keeps that copy, leaves the content unchanged
		/// and returns true, so UpdateFromPendingLocalCopy can apply it later. Otherwise the staged
		/// file is committed first, and only if that succeeds is the content swapped and
		/// NotifyChanged raised. Returns false when disposed, rejected or when the commit failed.
		/// </summary>
		bool SetContent(object newValue)
		{
			if ( IsDisposed )
			{
				return false;
			}

			object oldValue;
			lock ( _strategyLock )
			{
				// Callers must already have run EnsureStrategy; this check is only a Debug.Assert.
				RequireStrategy();
				oldValue = _strategy.Content;
			}
			
			var changingResult = CachedDocumentChangingResult.Success;
			NotifyChanging(oldValue, newValue, ref changingResult);
			
			if ( changingResult == CachedDocumentChangingResult.Failure )
			{
				DiscardPendingLocalCopy();
				return false;
			}
			
			lock ( _lock )
			{
				// Pending without a staged copy falls through to the normal commit and swap below.
				if ( changingResult == CachedDocumentChangingResult.Pending && _pendingLocalCopy != null )
				{
					if ( Logging.IsDebugEnabled )
					{
						Logging.Logger.Debug("CachedDocument: Retaining pending local copy at " + _pendingLocalCopy.SourcePath);
					}
					
					return true;
				}
			}
			
			if ( !CommitPendingLocalCopy() )
			{
				return false;
			}
			
			lock ( _strategyLock )
			{
				_strategy.Content = newValue;
			}

			NotifyChanged(newValue);
			return true;
		}
		
		/// <summary>
		/// An existing strategy is kept. Otherwise the configured type is used, or the content type
		/// is derived from the MIME type, falling back to the file extension when the MIME type
		/// gives none. When no type is found, FileStrategy is used with a warning. Activator needs
		/// a public parameterless constructor on the chosen type.
		/// </summary>
		void EnsureStrategy(string mimeType, string path)
		{
			lock ( _strategyLock )
			{
				if ( _strategy != null )
				{
					return;
				}
				
				var strategyType = _strategyType;
				if ( strategyType == null )
				{
					Type contentType = ContentDescriptor.TypeFromMimeType(mimeType);
					if ( contentType == null && !string.IsNullOrEmpty(path) )
					{
						contentType = ContentDescriptor.TypeFromFileExtension(Path.GetExtension(path));
					}
					
					if ( contentType == typeof(EventListContent) )
					{
						strategyType = typeof(LiveDataStrategy);
					}
					else if ( contentType == typeof(ImageContent) )
					{
						strategyType = typeof(ImageStrategy);
					}
					else if ( contentType == typeof(TextContent) )
					{
						strategyType = typeof(TextStrategy);
					}
					else if ( contentType == typeof(SyndicatedContent) )
					{
						strategyType = typeof(XmlStrategy);
					}
					else if ( contentType == typeof(VideoContent)
					          || contentType == typeof(DocumentContent)
					          || contentType == typeof(ImageContent)
					          || contentType == typeof(HtmlContent) )
					{
						strategyType = typeof(FileStrategy);
					}
				}
				
				// FileStrategy could have been detected above.
				if ( strategyType == null )
				{
					Logging.Logger.Warn("Strategy could not be determined from mimeType \"" + mimeType + "\" or path \"" + path + "\". Using file strategy as default.");
					strategyType = typeof(FileStrategy);
				}
				
				_strategy = (BaseStrategy)Activator.CreateInstance(strategyType);
			}
		}
		
		void RequireStrategy()
		{
			lock ( _strategyLock )
			{
				Debug.Assert(_strategy != null, "No strategy.");
			}
		}
		
		/// <summary>
		/// The result is passed by ref to each listener in turn, and once any listener sets Failure
		/// the rest are skipped. A listener that throws is logged and leaves the result unchanged.
		/// </summary>
		void NotifyChanging(object current, object proposed, ref CachedDocumentChangingResult result)
		{
			foreach ( var listener in Listeners() )
			{
				if ( result == CachedDocumentChangingResult.Failure )
				{
					break;
				}
				
				try
				{
					listener.CachedDocumentChanging(this, current, proposed, ref result);
				}
				catch ( Exception ex )
				{
					Logging.Logger.Error("listener.CachedDocumentChanging raised an error. Ignoring.", ex);
				}
			}
		}
		
		void NotifyChanged(object content)
		{
			foreach ( var listener in Listeners() )
			{
				try
				{
					listener.CachedDocumentChanged(this, content);
				}
				catch ( Exception ex )
				{
					Logging.Logger.Error("listener.CachedDocumentChanged raised an error. Ignoring.", ex);
				}
			}
		}
		
		void NotifyError(Exception error)
		{
			foreach ( var listener in Listeners() )
			{
				try
				{
					listener.CachedDocumentError(this, error);
				}
				catch ( Exception ex )
				{
					Logging.Logger.Error("listener.CachedDocumentError raised an error. Ignoring.", ex);
				}
			}
		}
		
		/// <summary>
		/// Returns null unless the last update failed and the failure count reached the maximum;
		/// then it returns the time left from the last failure. Example: 5 failures, last one 6
		/// minutes ago, 15-minute timeout gives 9 minutes. Returns null again once the time has
		/// passed.
		/// </summary>
		TimeSpan? RemainingFailureTimeoutDuration(DateTime now)
		{
			lock ( _lock )
			{
				TimeSpan? result = null;
				if ( !_lastUpdateSuccessful && _consecutiveFailureCount >= _maxAllowedConsecutiveFailures )
				{
					var remaining = _lastFailedUpdateTime + _failureTimeoutDuration - now;
					if ( remaining > TimeSpan.Zero )
					{
						result = remaining;
					}
				}
				
				return result;
			}
		}
		
		bool IsInFailureTimeout(DateTime now)
		{
			return RemainingFailureTimeoutDuration(now) != null;
		}

		public string MimeType
		{
			get
			{
				lock ( _lock )
				{
					return _mimeType;
				}
			}
		}
		
		public TimeSpan? Age
		{
			get
			{
				lock ( _lock )
				{
					// Measured from the server's last-modified date, not from the download time,
					// and null until such a date is known.
					return _lastModifiedDate.HasValue ? DateTime.UtcNow - _lastModifiedDate.Value : (TimeSpan?)null;
				}
			}
		}

		internal string DynamicUrlPath
		{
			get
			{
				// Null when the URL does not resolve to a file in this context.
				if ( !_dynamicUrl.IsFile(_context) )
				{
					return null;
				}
				
				return _dynamicUrl.FindFile(_context);
			}
		}

		protected virtual bool CanStoreOnDisk
		{
			get
			{
				// Never for IsContent URLs; otherwise allowed when WantStoreOnDisk is true, or
				// when the URL caches data and its deployment behaviour is not Always.
				return _dynamicUrl != null 
				       && !_dynamicUrl.IsContent
				       && (WantStoreOnDisk || (_dynamicUrl.CacheData && _dynamicUrl.DeploymentBehavior != DeploymentBehavior.Always));
			}
		}
		
		protected internal virtual bool WantStoreOnDisk
		{
			get
			{
				if ( _dynamicUrl.IsContent )
				{
					// File is provided by media gallery, so we trust the cache that's already been set up.
					return false;
				}
				
				// A non-null preference from the strategy overrides the flag stored by the setter.
				lock ( _strategyLock )
				{
					if ( _strategy != null )
					{
						var strategyWant = _strategy.WantStoreOnDisk;
						if ( strategyWant != null )
						{
							return strategyWant.Value;
						}
					}
				}
				
				lock ( _lock )
				{
					return _wantStoreOnDisk;
				}
			}
			set
			{
				lock ( _lock )
				{
					if ( value == _wantStoreOnDisk )
					{
						return;
					}
					
					_wantStoreOnDisk = value;
				}
			}
		}
		
		/// <summary>
		/// Null and duplicate listeners are ignored.
		/// </summary>
		public void AddListener(ICachedDocumentListener listener)
		{
			if ( listener == null )
			{
				return;
			}
			
			lock ( _lock )
			{
				if ( !_listeners.Contains(listener) )
				{
					_listeners.Add(listener);
				}
			}
		}
		
		public void RemoveListener(ICachedDocumentListener listener)
		{
			if ( listener != null )
			{
				lock ( _lock )
				{
					_listeners.Remove(listener);
				}
			}
		}
		
		protected ICachedDocumentListener[] Listeners()
		{
			lock ( _lock )
			{
				// Returns a snapshot so notifications run without holding _lock, and listeners may
				// add or remove listeners inside their callbacks.
				return _listeners.ToArray();
			}
		}

		/// <summary>
		/// Allows at most one downloader at a time. If-Modified-Since uses the staged copy's date
		/// when one exists, because that copy is the newest download; otherwise it uses the last
		/// committed date. UpdateAsync calls this while holding _lock.
		/// </summary>
		protected virtual void RetrieveAsync()
		{
			lock ( _lock )
			{
				if ( IsGone || _downloader != null )
				{
					return;
				}
				
				_downloader = new DynamicUrlDownloader(_dynamicUrl, _context, _updateInterval)
				{
					IfModifiedSince = (_pendingLocalCopy != null ? _pendingLocalCopy.LastModifiedDate : _lastModifiedDate)
				};
				
				_downloader.Completed += Downloader_Completed;
				_downloader.FatalError += Downloader_FatalError;
				_downloader.ExecuteAsyncCore();
			}
		}
		
		void Downloader_FatalError(object sender, DynamicUrlDownloaderErrorEventArgs e)
		{
			if ( !IsDisposed )
			{
				UpdateStatisticsAndNotify(false, e.Error, e.MimeType, e.LastModifiedDate);
			}
			
			// Always runs, even after disposal, so _downloader is cleared and the downloader is
			// disposed.
			CompleteUpdate(false);
		}
		
		/// <summary>
		/// Every non-null status code counts as success and leaves the content as it is, with
		/// mimeType and lastModifiedDate null so the stored values stay. Otherwise the reader or
		/// stream is processed, and SetContent decides success. Exceptions are captured and logged
		/// through UpdateStatisticsAndNotify.
		/// </summary>
		void Downloader_Completed(object sender, DynamicUrlDownloaderCompletedEventArgs e)
		{
			bool success = false;
			
			if ( !IsDisposed )
			{
				Exception error = null;
				string mimeType = null;
				DateTime? lastModifiedDate = null;
				
				lock ( _lock )
				{
					_lastInterestingStatusCode = e.InterestingStatusCode;
				}
				
				// Not modified, simulate success
				if ( e.InterestingStatusCode != null )
				{
					if ( e.InterestingStatusCode == HttpStatusCode.NotModified )
					{
						if ( Logging.IsDebugEnabled )
						{
							Logging.Logger.Debug("The data at " + _dynamicUrl + " hasn't changed (received 304 response code). Keeping existing cached document.");
						}
					}
					success = true;
				}
				else
				{
					try
					{
						var downloader = (DynamicUrlDownloader)sender;
						var content = (e.Reader != null) ? ProcessDownloadedReader(e) : ProcessDownloadedStream(downloader, e);
						mimeType = e.MimeType;
						lastModifiedDate = e.LastModifiedDate;
						success = SetContent(content);
					}
					catch ( Exception ex )
					{
						error = ex;
					}
				}
				
				UpdateStatisticsAndNotify(success, error, mimeType, lastModifiedDate);
			}
			
			CompleteUpdate(success);
		}
		
		/// <summary>
		/// Stamps the check time, logs any error together with the failure text, and raises
		/// NotifyError on every failure, including one with a null error, such as content rejected
		/// by listeners.
		/// </summary>
		protected void UpdateStatisticsAndNotify(bool success, Exception error, string mimeType, DateTime? lastModifiedDate)
		{
			if ( IsDisposed )
			{
				return;
			}
			
			var failureText = UpdateStatistics(success, mimeType, true, lastModifiedDate);
			
			if ( error != null )
			{
				var errorMessage = "CachedDocument: Error downloading or processing content from \"" + _dynamicUrl + "\".";
				if ( !string.IsNullOrEmpty(failureText) )
				{
					errorMessage += " " + failureText;
				}
				
				Logging.Logger.Error(errorMessage, error);
			}
			
			if ( !success )
			{
				NotifyError(error);
			}
		}
		
		/// <summary>
		/// _downloader is cleared under the lock before CheckTimer runs, so IsRetrieving is false
		/// and a new schedule can be set. During ShutDown no new schedule is set.
		/// </summary>
		void CompleteUpdate(bool success)
		{
			DynamicUrlDownloader downloader;
			
			lock ( _lock )
			{
				downloader = _downloader;
				_downloader = null;
			}
			
			DisposeDownloader(downloader, true);
			
			if ( !_ShutDown )
			{
				CheckTimer();
			}
		}

		/// <summary>
		/// Reader-based results never go to disk.
		/// </summary>
		object ProcessDownloadedReader(DynamicUrlDownloaderCompletedEventArgs e)
		{
			EnsureStrategy(e.MimeType, null);
			
			lock ( _strategyLock )
			{
				return _strategy.LoadFromReader(e.Reader);
			}
		}
		
		/// <summary>
		/// Computes two names: the descriptive name, used for the shortcut, and the downloader's
		/// local file name, which may come from Content-Disposition. When storing is wanted, the
		/// file is staged first. The downloaded stream is rewound and read when allowed and
		/// seekable; otherwise the staged file is opened, and as a last resort e.Stream is read.
		/// </summary>
		object ProcessDownloadedStream(DynamicUrlDownloader downloader, DynamicUrlDownloaderCompletedEventArgs e)
		{
			string originalName = string.Empty;
			string rawBasePath = downloader.DynamicUrl.GetDescriptiveFileName(_context, ContentCache.LocalCopyDirectory, out originalName);
			bool isFileNameFromContentDisposition;
			var localPath = downloader.LocalFileName(ContentCache.LocalCopyDirectory, out isFileNameFromContentDisposition);
			
			EnsureStrategy(e.MimeType, localPath);
			
			Stream localCopyToRead;
			
			if ( WantStoreOnDisk )
			{
				var localCopy = StoreOnDisk(downloader, e, rawBasePath, localPath, isFileNameFromContentDisposition);
				
				if ( CanStoreOnDisk && e.Stream.CanSeek )
				{
					try
					{
						e.Stream.Seek(0, SeekOrigin.Begin);
						localCopyToRead = e.Stream;
					}
					catch ( Exception ex )
					{
						Logging.Logger.Warn("CachedDocument: Error rewinding downloaded stream. Using cached file.", ex);
						localCopyToRead = null;
					}
				}
				else
				{
					localCopyToRead = null;
				}
				
				if ( localCopyToRead == null )
				{
					if ( localCopy != null )
					{
						try
						{
							localCopyToRead = localCopy.Open();
						}
						catch ( Exception ex )
						{
							Logging.Logger.Warn("CachedDocument: Error opening pending local copy. Attempting to use downloaded stream instead.", ex);
							localCopyToRead = null;
						}
					}
					
					if ( localCopyToRead == null )
					{
						localCopyToRead = e.Stream;
					}
				}
			}
			else
			{
				localCopyToRead = e.Stream;
			}
			
			object result = null;
			try
			{
				lock ( _strategyLock )
				{
					result = _strategy.LoadFromStream(localCopyToRead);
				}
				
				return result;
			}
			finally
			{
				// Disposes only a stream this method opened, and never one that became the
				// content; e.Stream is left to its downloader.
				if ( localCopyToRead != e.Stream && localCopyToRead != result )
				{
					localCopyToRead.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Applies a staged copy that SetContent kept after a Pending vote.
		/// </summary>
		internal void UpdateFromPendingLocalCopy()
		{
			UpdateFromPendingLocalCopyInternal(true);
		}
		
		/// <summary>
		/// Loads the staged copy under the locks, then calls SetContent outside them, and
		/// SetContent commits the copy. On success it records statistics with a fresh check time
		/// and reschedules only when checkTimer is true.
		/// </summary>
		void UpdateFromPendingLocalCopyInternal(bool checkTimer)
		{
			object newContent = null;
			
			string mimeType = null;
			DateTime? lastModifiedDate = null;
			Stream stream = null;
			bool success;
			
			string sourcePath = string.Empty;
			
			try
			{
				lock ( _lock )
				{
					if ( _pendingLocalCopy == null )
					{
						return;
					}
					
					sourcePath = _pendingLocalCopy.SourcePath;
					mimeType = _pendingLocalCopy.MimeType;
					lastModifiedDate = _pendingLocalCopy.LastModifiedDate;
					// Opened while still under _lock, so the staged copy cannot be replaced and
					// deleted between reading its fields and opening its file.
					stream = _pendingLocalCopy.Open();
				}
				
				lock ( _strategyLock )
				{
					EnsureStrategy(mimeType, sourcePath);
					newContent = _strategy.LoadFromStream(stream);
				}

				success = true;
			}
			catch ( Exception ex )
			{
				Logging.Logger.Error("CachedDocument: Error opening pending local copy at " + sourcePath + ".", ex);
				success = false;
			}
			finally
			{
				if ( stream != null && stream != newContent )
				{
					stream.Dispose();
				}
			}

			// Don't set content while locked, that may deadlock.
			if ( success )
			{
				if ( Logging.IsDebugEnabled )
				{
					Logging.Logger.Debug("CachedDocument: Setting content from pending local copy.");
				}
				if ( SetContent(newContent) )
				{
					UpdateStatistics(true, mimeType, true, lastModifiedDate);
					if ( checkTimer )
					{
						CheckTimer();
					}
				}
			}
		}
		
		protected virtual bool IsRetrieving
		{
			get
			{
				lock ( _lock )
				{
					return _downloader != null;
				}
			}
		}

		/// <summary>
		/// Returns a failure message, or null on success. Success resets the failure count and
		/// keeps only the non-null MIME type and date. Failure increments the count but moves
		/// _lastFailedUpdateTime only for real download attempts. Example: the fifth download
		/// failure adds the note about the 15-minute pause.
		/// </summary>
		string UpdateStatistics(bool wasSuccessful, string mimeType, bool updateLastCheckTime, DateTime? lastModifiedDate)
		{
			var now = DateTime.UtcNow;
			
			string failureText;
			
			lock ( _lock )
			{
				_lastUpdateSuccessful = wasSuccessful;
				
				if ( updateLastCheckTime )
				{
					_lastCheckTime = now;
				}
				
				if ( wasSuccessful )
				{
					_consecutiveFailureCount = 0;
					if ( mimeType != null )
					{
						_mimeType = mimeType;
					}
					if ( lastModifiedDate != null )
					{
						_lastModifiedDate = lastModifiedDate.Value;
					}
					failureText = null;
				}
				else
				{
					if ( updateLastCheckTime )
					{
						_lastFailedUpdateTime = now;
					}
					
					++_consecutiveFailureCount;
					
					failureText = "Failed to update dynamic content at " + _lastFailedUpdateTime + ". Failure count number " + _consecutiveFailureCount + ".";
					
					if ( IsInFailureTimeout(now) )
					{
						failureText += " Exceeded maximum allowable consecutive failures. Updates for this document have been disabled for " + TimeUtil.FriendlyTimeSpan(_failureTimeoutDuration) + ".";
					}
				}
			}
			
			return failureText;
		}
		
		/// <summary>
		/// Runs on a thread-pool thread. A failure-timeout tick only reschedules through
		/// CheckTimer. Otherwise any kept staged copy is applied without rescheduling, and a
		/// download starts unless a strategy exists and reports NewVersionDetected as false.
		/// Because AutoReset is set, an early return still leaves further ticks coming.
		/// </summary>
		void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock ( _lock )
			{
				if ( IsDisposed )
				{
					return;
				}

				if ( IsGone || IsRetrieving )
				{
					DisposeTimer(true);
					return;
				}

				if ( _elapsedReason == TimerElapsedReason.FailureTimeoutExpired )
				{
					CheckTimer();
					return;
				}
				
				_lastCheckTime = DateTime.UtcNow;
			}
			
			UpdateFromPendingLocalCopyInternal(false);
			
			lock ( _lock )
			{
				if ( IsDisposed )
				{
					return;
				}
				
				// Stamped again after applying the staged copy, so the next interval counts from
				// now.
				_lastCheckTime = DateTime.UtcNow;
			}
			
			lock ( _strategyLock )
			{
				if ( _strategy != null && _strategy.NewVersionDetected == false )
				{
					return;
				}
			}
			
			UpdateAsync();
		}
		
		/// <summary>
		/// Does nothing while the document is disposed, Gone or already downloading. Stamping
		/// _lastCheckTime before the request makes the next interval count from the request's
		/// start.
		/// </summary>
		public void UpdateAsync()
		{
			lock ( _lock )
			{
				if ( IsDisposed || IsGone || IsRetrieving )
				{
					return;
				}
				
				_lastCheckTime = DateTime.UtcNow;
				
				RetrieveAsync();
			}
		}
		
		/// <summary>
		/// Returns null when the copy is invalid or could not be created; a valid copy replaces,
		/// and so disposes, any earlier staged copy.
		/// </summary>
		PendingLocalCopy StoreOnDisk(DynamicUrlDownloader downloader, DynamicUrlDownloaderCompletedEventArgs e, string rawFileName, string localFileName, bool isFromContentDisposition)
		{
			try
			{
				var pending = new PendingLocalCopy(downloader, e, rawFileName, localFileName, isFromContentDisposition, CanStoreOnDisk);
				if ( pending.IsValid )
				{
					RegisterPendingLocalCopy(pending);
					return pending;
				}
			}
			catch ( Exception ex )
			{
				var errorText = "CachedDocument: Error creating pending local copy for location \"" + downloader.DynamicUrl + "\"";
				if ( !string.IsNullOrEmpty(e.TempPath) )
				{
					errorText += " using temporary file \"" + e.TempPath + "\"";
				}
				
				Logging.Logger.Error(errorText, ex);
			}
			
			return null;
		}
		
		void DiscardPendingLocalCopy()
		{
			RegisterPendingLocalCopy(null);
		}
		
		/// <summary>
		/// Disposing the previous copy deletes its temp source file; passing null only clears it.
		/// </summary>
		void RegisterPendingLocalCopy(PendingLocalCopy pending)
		{
			lock ( _lock )
			{
				if ( _pendingLocalCopy != null )
				{
					_pendingLocalCopy.Dispose();
				}
				
				_pendingLocalCopy = pending;
			}
		}
		
		/// <summary>
		/// Takes the copy out under the lock and commits outside it. On success it records the path
		/// and whether the file belongs to this document. On failure the copy is put back unless a
		/// newer one arrived meanwhile, in which case the failed copy is disposed. A committed copy
		/// is disposed as well.
		/// </summary>
		bool CommitPendingLocalCopy()
		{
			bool success = true;
			
			PendingLocalCopy pendingLocalCopy;
			lock ( _lock )
			{
				pendingLocalCopy = _pendingLocalCopy;
				_pendingLocalCopy = null;
			}
			
			if ( pendingLocalCopy == null )
			{
				return true;
			}
			
			try
			{
				string newLocalPath;
				bool isTemp;
				pendingLocalCopy.Commit(out newLocalPath, out isTemp);
				
				lock ( _lock )
				{
					_localPath = newLocalPath;
					_ownsLocalFile = isTemp;
				}
				
				success = true;
			}
			catch ( Exception ex )
			{
				Logging.Logger.Error("Error committing pending local copy \"" + pendingLocalCopy.SourcePath + "\".", ex);
				
				// Fail over and keep pending copy to try again
				lock ( _lock )
				{
					if ( _pendingLocalCopy == null )
					{
						_pendingLocalCopy = pendingLocalCopy;
						pendingLocalCopy = null;
					}
				}
				
				success = false;
			}
			finally
			{
				if ( pendingLocalCopy != null )
				{
					pendingLocalCopy.Dispose();
				}
			}
			
			return success;
		}

		public virtual bool IsDisposed
		{
			get
			{
				lock ( _lock )
				{
					return _isDisposed;
				}
			}
		}
		bool _isDisposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Under _lock it stops the timer, drops listeners, deletes an owned file, discards the
		/// staged copy and detaches the downloader. The downloader and strategy are disposed
		/// outside the lock, and Disposed is raised once. Later calls return at once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			bool raiseDisposed = false;

			DynamicUrlDownloader downloader;
			BaseStrategy strategy;

			lock (_lock)
			{
				if (_isDisposed)
				{
					return;
				}

				DisposeTimer(disposing);
				_listeners.Clear();
				
				if ( _ownsLocalFile && !string.IsNullOrWhiteSpace(_localPath) && File.Exists(_localPath) )
				{
					try
					{
						File.Delete(_localPath);
					}
					catch ( Exception ex )
					{
						Logging.Logger.Error("Error while deleting temporary file \"" + _localPath + "\".", ex);
					}
				}
				
				DiscardPendingLocalCopy();
				
				downloader = _downloader;
				_downloader = null;
				
				_isDisposed = true;
				raiseDisposed = true;
			}

			lock ( _strategyLock )
			{
				strategy = _strategy;
				_strategy = null;
			}
			
			DisposeDownloader(downloader, disposing);
			
			if ( strategy != null )
			{
				strategy.Dispose();
			}

			if ( raiseDisposed )
			{
				OnDisposed(EventArgs.Empty);
			}
		}

		void DisposeDownloader(DynamicUrlDownloader downloader, bool disposing)
		{
			if ( downloader != null )
			{
				if ( disposing )
				{
					downloader.Completed -= Downloader_Completed;
					downloader.FatalError -= Downloader_FatalError;
				}
				downloader.Dispose();
			}
		}

		public event EventHandler Disposed;

		void OnDisposed(EventArgs e)
		{
			var handler = Disposed;
			if ( handler != null )
			{
				handler(this, e);
			}
		}
		
		enum TimerElapsedReason
		{
			FailureTimeoutExpired,
			UpdateIntervalExpired,
		}
		
		/// <summary>
		/// One downloaded file staged until commit. It is valid only when storing in the cache is
		/// allowed or the name came from Content-Disposition. The source is either the downloader's
		/// temp file, the download's own FileStream file (copied on commit) or a new random temp
		/// file filled from the stream.
		/// </summary>
		class PendingLocalCopy : IDisposable
		{
			readonly bool _isValid;
			readonly string _sourcePath;
			readonly bool _isTempFile;
			readonly string _rawFileName;
			readonly string _localFileName;
			readonly bool _isFromContentDisposition;
			readonly bool _independentFileRequired;
			readonly string _mimeType;
			readonly DateTime? _lastModifiedDate;
			
			bool _isDisposed;

			public PendingLocalCopy(DynamicUrlDownloader downloader, DynamicUrlDownloaderCompletedEventArgs e, string rawFileName, string localFileName, bool isFromContentDisposition, bool canStoreOnDisk)
			{
				_rawFileName = rawFileName;
				_localFileName = localFileName;
				_isFromContentDisposition = isFromContentDisposition;
				
				_isValid = canStoreOnDisk || _isFromContentDisposition;
				
				if ( !_isValid )
				{
					return;
				}
				
				// True when only the Content-Disposition name allows storing. The file is then
				// committed beside its temp source, marked as owned so CachedDocument deletes it
				// on dispose, and no shortcut is written.
				_independentFileRequired = !canStoreOnDisk && _isFromContentDisposition;
				
				_mimeType = e.MimeType;
				_lastModifiedDate = e.LastModifiedDate;
				
				if ( !string.IsNullOrEmpty(e.TempPath) )
				{
					_sourcePath = e.TempPath;
					_isTempFile = true;
					e.Stream.Close();
					// The downloader is told to keep the temp file, because this copy now owns it
					// and deletes it in Dispose.
					downloader.RetainTempFile = true;
				}
				else if ( e.Stream is FileStream )
				{
					_sourcePath = ((FileStream)e.Stream).Name;
					_isTempFile = false;
					e.Stream.Close();
				}
				else
				{
					_sourcePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
					_isTempFile = true;
					using ( var tempStream = new FileStream(_sourcePath, FileMode.Create) )
					{
						e.Stream.CopyTo(tempStream);
					}
				}
			}
			
			public bool IsValid
			{
				get { return _isValid; }
			}
			
			public string SourcePath
			{
				get { return _sourcePath; }
			}
			
			public string MimeType
			{
				get { return _mimeType; }
			}
			
			public DateTime? LastModifiedDate
			{
				get { return _lastModifiedDate; }
			}
			
			public Stream Open()
			{
				return new FileStream(_sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
			
			/// <summary>
			/// The target is the cache directory plus the local name. A temp source is moved there
			/// and a non-temp source is copied over any existing file. Example for an independent
			/// file: source d/r.tmp with local name a.pdf gives d/r.pdf.
			/// </summary>
			public void Commit(out string localPath, out bool isTemp)
			{
				if ( !_isValid )
				{
					throw new InvalidOperationException("Attempted to commit an invalid pending local copy.");
				}
				
				localPath = Path.Combine(ContentCache.LocalCopyDirectory, _localFileName);
				isTemp = false;
				
				if ( _isTempFile )
				{
					if ( _independentFileRequired )
					{
						// Content Disposition file name and fileData file name differ, and server doesn't
						// provide timestamps we can use to compare the files. We have to use their
						// actual file names. To avoid collision, we add a random keyword to the filename.
						var dir = System.IO.Path.GetDirectoryName(_sourcePath);
						var keyword = System.IO.Path.GetFileNameWithoutExtension(_sourcePath);
						var ext = System.IO.Path.GetExtension(_localFileName);
						localPath = System.IO.Path.Combine(dir, keyword + ext);
						isTemp = true;
					}
					
					if ( Logging.IsDebugEnabled )
					{
						Logging.Logger.Debug("CachedDocument: Committing pending local copy: Move " + _sourcePath + " => " + localPath);
					}

					IO.MoveFile(_sourcePath, localPath, true, true, 0);
				}
				else
				{
					if ( Logging.IsDebugEnabled )
					{
						Logging.Logger.Debug("CachedDocument: Committing pending local copy: Copy " + _sourcePath + " => " + localPath);
					}
					File.Copy(_sourcePath, localPath, true);
				}

				if ( _lastModifiedDate != null )
				{
					// CheckForLocalCopy reads this time back as the last-modified date on a later
					// run.
					File.SetLastWriteTimeUtc(localPath, _lastModifiedDate.Value);
				}
				
				// When the descriptive name differs from the local name, ignoring case, a link
				// under the descriptive name stores the MIME type and the bare file name, which
				// CheckForLocalCopy resolves against the cache directory. When the names match, a
				// stale link is removed. Errors only log a warning and do not fail the commit.
				if ( !_independentFileRequired )
				{
					// Create or update shortcut
					var shortcutPath = System.IO.Path.Combine(ContentCache.LocalCopyDirectory, _rawFileName + CachedDocumentLink.DefaultExtension);
					
					try
					{
						if ( !string.Equals(_rawFileName, _localFileName, StringComparison.OrdinalIgnoreCase) )
						{
							var link = new CachedDocumentLink
							{
								MimeType = _mimeType,
								Target = System.IO.Path.GetFileName(localPath)
							};
							
							link.Save(shortcutPath);
						}
						else
						{
							if ( File.Exists(shortcutPath) )
							{
								File.Delete(shortcutPath);
							}
						}
					}
					catch ( Exception ex )
					{
						Logging.Logger.Warn("CachedDocument: Error while managing shortcut \"" + shortcutPath + "\" for location \"" + localPath + "\".", ex);
					}
				}
			}

			~PendingLocalCopy()
			{
				Dispose(false);
			}
			
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			
			/// <summary>
			/// Invalid copies hold no file. Temp sources are deleted and other source files are
			/// left in place; this also runs from the finalizer.
			/// </summary>
			void Dispose(bool disposing)
			{
				if ( _isDisposed )
				{
					return;
				}

				_isDisposed = true;

				if ( !_isValid )
				{
					// Not initialized
					return;
				}

				if ( _isTempFile )
				{
					try
					{
						File.Delete(_sourcePath);
					}
					catch ( Exception ex )
					{
						Logging.Logger.Warn("CachedDocument: Error deleting temporary file \"" + _sourcePath + "\".", ex);
					}
				}
			}
		}
	}

}
