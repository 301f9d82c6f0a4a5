/*
 * Binds one resolved URL, update interval and player context to the shared ContentCache, and hands
 * callers the matching CachedDocument. Retrieve gets or creates the document, registers a
 * listener, and starts an asynchronous update when the document has no content yet. The once-only
 * methods call back at once if content already exists. Otherwise they park the callback until this
 * object, acting as the document's listener, receives CachedDocumentChanged or
 * CachedDocumentError, then detach and fire it a single time. RetrieveOnceSync builds a blocking
 * wait on top of this through _lock, _syncComplete and _syncResult.
 */
using System;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Cache
{
	public class CachedDocumentRequest : ICachedDocumentListener
	{
		public delegate void RetrieveOnceCallback(CachedDocument cachedDoc, Exception error);
		protected readonly DynamicUrl _resolvedLocation; // Never null.
		protected readonly IPlayerContext _context;   // Never null.
		protected readonly TimeSpan _updateInterval;

		readonly Object _lock = new Object();
		/// <summary>
		/// Holds at most one pending callback; a second RetrieveOnceAsync call made before any
		/// notification replaces the first.
		/// </summary>
		RetrieveOnceCallback _retrieveOnceCallback;

		bool _syncComplete;
		Object _syncResult; // Either a CachedDocument or an Exception.

		public CachedDocumentRequest(DynamicUrl url, TimeSpan updateInterval, IPlayerContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			if (context.Channel == null)
			{
				throw new ArgumentNullException("context.Channel");
			}

			_resolvedLocation = url.GetResolved(context); // Keep original path parsing results.
			_updateInterval = updateInterval;
			_context = context;
		}

		public DynamicUrl DynamicUrl
		{
			get { return _resolvedLocation; }
		}

		/// <summary>Retrieves the cached document asynchronously, but only calls back once.</summary>
		/// <param name="callback">A <see cref="RetrieveOnceCallback"/> function that is called with the result.</param>
		public void RetrieveOnceAsync<T>(RetrieveOnceCallback callback) where T : BaseStrategy
		{
			RetrieveOnceAsync<T>(callback, false);
		}

		public void RetrieveAnyOnceAsync(RetrieveOnceCallback callback)
		{
			// Passing BaseStrategy makes the cache lookup match a document of any strategy type
			// for this URL and channel.
			RetrieveOnceAsync<BaseStrategy>(callback, true);
		}

		private void RetrieveOnceAsync<T>(RetrieveOnceCallback callback, bool getAnyStrategy) where T : BaseStrategy
		{
			if (callback == null) throw new ArgumentNullException("callback");

			lock (_lock)
			{
				bool created;
				// The out flag holds the document's HasContent value, not whether the document was
				// newly made.
				var doc = Retrieve<T>(this, getAnyStrategy, out created);
				if (created)
				{
					// Content is already present, so the listener that Retrieve added is removed
					// before the immediate callback.
					doc.RemoveListener(this);
					callback(doc, null);
				}
				else
				{
					_retrieveOnceCallback = callback;
				}
			}
		}

		/// <summary>
		///   Retrieves a local local copy of the <see cref="CachedDocumentRequest.DynamicUrl" />.
		/// </summary>
		/// <returns>A <see cref="CachedDocument" />, or possibly null if still being created.</returns>
		public virtual CachedDocument Retrieve<T>(ICachedDocumentListener listener, out bool canUse) where T : BaseStrategy
		{
			return Retrieve<T>(listener, false, out canUse);
		}

		private CachedDocument Retrieve<T>(ICachedDocumentListener listener, bool getAnyStrategy, out bool canUse) where T : BaseStrategy
		{
			bool created;
			var doc = ContentCache.GetOrCreate<T>(_resolvedLocation, _updateInterval, _context, getAnyStrategy, out created);
			if (listener != null) doc.AddListener(listener);

			canUse = doc.HasContent;
			if (!canUse)
			{
				doc.UpdateAsync();
			}
			return doc;
		}

		/// <summary>Retrieves the cached document synchronously.</summary>
		/// <returns>The <see cref="CachedDocument"/>.</returns>
		public CachedDocument RetrieveOnceSync<T>() where T : BaseStrategy
		{
			return RetrieveOnceSync<T>(TimeSpan.FromSeconds(60));
		}

		/// <summary>Retrieves the cached document synchronously.</summary>
		/// <returns>The <see cref="CachedDocument"/>.</returns>
		public CachedDocument RetrieveOnceSync<T>(TimeSpan timeout) where T : BaseStrategy
		{
			// Reset before starting. If content exists, the callback runs on this thread inside
			// RetrieveOnceAsync, because the lock is re-entrant, and sets _syncComplete before the
			// wait loop is reached.
			lock (_lock) _syncComplete = false;
			RetrieveOnceAsync<T>(RetrieveOnceSyncCallback);

			Object result;

			lock (_lock)
			{
				while (!_syncComplete)
				{
					// Wait releases _lock until RetrieveOnceSyncCallback pulses or the timeout
					// passes; if the result is still incomplete on waking, an exception is thrown,
					// so the default 60 seconds is a single bounded wait.
					System.Threading.Monitor.Wait(_lock, timeout);
					if (!_syncComplete)
						throw new Exception("RetrieveOnceSync timed out.");
				}

				result = _syncResult;
				_syncResult = null;
			}

			var exception = result as Exception;
			if (exception != null) throw exception;

			return (CachedDocument)result;
		}

		void RetrieveOnceSyncCallback(CachedDocument cachedDoc, Exception error)
		{
			lock (_lock)
			{
				_syncComplete = true;
				_syncResult = error == null ? (Object)cachedDoc : error;

				System.Threading.Monitor.Pulse(_lock);
			}
		}

		public virtual void CachedDocumentChanging(CachedDocument doc, Object currentContent, Object proposedContent, ref CachedDocumentChangingResult result)
		{
		}

		public virtual void CachedDocumentChanged(CachedDocument doc, Object content)
		{
			RetrieveOnceCallback callback;

			lock (_lock)
			{
				// Null means the callback has already fired or none is pending, so later change
				// notifications are ignored.
				if (_retrieveOnceCallback == null) return;
				doc.RemoveListener(this);
				callback = _retrieveOnceCallback;
				_retrieveOnceCallback = null;
			}

			// Invoked outside the lock so the callback can call back into this object without
			// _lock being held.
			if (callback != null) callback(doc, null);
		}

		public virtual void CachedDocumentError(CachedDocument doc, Exception error)
		{
			RetrieveOnceCallback callback;

			lock (_lock)
			{
				if (_retrieveOnceCallback == null) return;

				doc.RemoveListener(this);
				callback = _retrieveOnceCallback;
				_retrieveOnceCallback = null;
			}

			if (callback != null) callback(doc, error);
		}
	}
}
