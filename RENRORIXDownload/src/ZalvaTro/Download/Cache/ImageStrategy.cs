/*
 * Converts one stream into several images, one per variant string that each registered converter
 * reports, and keeps them in a per-instance dictionary. Converters live in a process-wide list
 * under its own lock, which is snapshotted on each load. Each result replaces its variant's entry,
 * and displaced images are disposed afterward. A successful TryLockConvertedImage leaves the
 * dictionary's monitor held until an UnlockConvertedImage overload is called. Dispose empties the
 * dictionary and disposes its IDisposable images.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ZalvaTro.Download.Cache
{
	public class ImageStrategy : BaseStrategy
	{
		private static readonly List<ICachedImageConverter> _converters = 
			new List<ICachedImageConverter>();
		private readonly Dictionary<string, object> _convertedImages = 
			new Dictionary<string, object>();
		private bool _isDisposed;

		public ImageStrategy() {}

		~ImageStrategy()
		{
			Dispose(false);
		}

		public static void RegisterConverter(ICachedImageConverter converter)
		{
			lock (_converters) {
				// At most one converter per runtime type is kept, so a second instance of an
				// already registered class is silently dropped.
				if (!_converters.Exists(c => c.GetType() == converter.GetType()))
					_converters.Add(converter);
			}
		}

		public static void UnregisterConverter(ICachedImageConverter converter)
		{
			lock (_converters) {
				_converters.Remove(converter);
			}
		}

		private IEnumerable<ICachedImageConverter> ConvertersCopy
		{
			get {
				ICachedImageConverter[] convertersCopy;

				lock (_converters) {
					// Loads iterate this snapshot without holding the list lock, so a registration
					// made during a load applies from the next load.
					convertersCopy = _converters.ToArray();
				}

				return convertersCopy;
			}
		}

		public override object LoadFromStream(Stream stream)
		{
			var disposalQueue = new List<object>();

			foreach (ICachedImageConverter converter in ConvertersCopy)			{
				string variant;

				object converted = converter.Convert(stream, out variant);

				lock (_convertedImages)	{
					object oldImage = SetConvertedImage(variant, converted);

					//  Ignore identical images
					if (oldImage == converted)
						continue;

					if (oldImage != null)
						disposalQueue.Add(oldImage);
				}
			}

			// Disposal runs after the dictionary lock is released, so a slow Dispose does not
			// block readers.
			foreach (object image in disposalQueue)
			{
				var disposable = image as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}

			return _convertedImages;
		}

		/// <summary>
		/// Aquires a lock on the image, and obtains it.
		/// </summary>
		public bool TryLockConvertedImage(string key, out object convertedImage)
		{
			if (IsDisposed) throw new ObjectDisposedException("CachedImage");

			// On success the caller keeps holding the monitor, which the same thread can reenter.
			bool locked = Monitor.TryEnter(_convertedImages, TimeSpan.FromSeconds(10));

			if (locked) {
				locked = _convertedImages.TryGetValue(key, out convertedImage);
				// A missing key releases the lock here, so callers unlock only after a true
				// result.
				if (!locked) {
					convertedImage = null;
					UnlockConvertedImage();
				}
			}
			else {
				convertedImage = null;
			}

			return locked;
		}

		/// <summary>
		/// Sets the converted image to the given object and returns the previous
		/// image. Requires an extant lock to have been obtained beforehand.
		/// </summary>
		private object SetConvertedImage(string key, object newImage)
		{
			object oldImage;

			//  No converted image for this variant yet
			if (!_convertedImages.TryGetValue(key, out oldImage))
				oldImage = null;

			_convertedImages[key] = newImage;

			return oldImage;
		}

		/// <summary>
		/// The previous image is returned without being disposed; the caller decides its fate.
		/// </summary>
		public object UnlockConvertedImage(string key, object newImage)
		{
			object oldImage = SetConvertedImage(key, newImage);
			UnlockConvertedImage();

			return oldImage;
		}

		public void UnlockConvertedImage()
		{
			Monitor.Exit(_convertedImages);
		}

		public bool IsDisposed
		{
			get {
				lock (_convertedImages) {
					return _isDisposed;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			IEnumerable<object> images;

			lock (_convertedImages)	{
				// A repeated Dispose returns here, so images are disposed only once.
				if (_isDisposed) return;
				_isDisposed = true;

				images = _convertedImages.Values.ToArray();
				_convertedImages.Clear();
			}

			foreach (object image in images)
			{
				var disposable = image as IDisposable;
				if (disposable != null) disposable.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
