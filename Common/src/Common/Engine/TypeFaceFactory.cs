/*
 * Keeps a process-wide cache of Android typefaces keyed by upper-cased font name, with all access
 * guarded by one lock. AddFontFile loads a font file once per name, optionally keeping an asset
 * ticket. TryGet looks a name up and reloads from the ticket's storage path when that path differs
 * from the last one used. Get wraps TryGet and falls back to a DEFAULT entry, creating it from the
 * system default typeface the first time it is needed. The dictionary is created lazily by
 * whichever of TryGet or AddFontFile runs first.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

using Android.Graphics;

using RENRORIX.Contracts;

namespace Common.Engine
{
	public class TypeFaceFactory
	{
		/// <summary>
		/// Non-negative codes mean success and negative ones failure, but TryGet returns
		/// ErrorTicketIsNull together with a usable typeface for entries without a ticket, so check
		/// the typeface, not only the sign.
		/// </summary>
		public enum ErrorCodes
		{
			SuccessFontUpdated = 1,
			Success = 0,
			ErrorFileAlreadyExists = -1,
			ErrorFileNotFound = -2,
			ErrorLoadingTypeface = -3,
			ErrorAddingToDictionary = -4,
			ErrorFontNotFound = -5,
			ErrorTicketIsNull = -6,
			ErrorUnknownError = -255

		}

		/// <summary>
		/// Entries without a ticket, which covers file-path fonts and DEFAULT, can be returned but
		/// are never reloaded.
		/// </summary>
		public struct TypeFaceData
		{
			public IAssetTicket FontFileTicket;
			public string LastKnownFontFileName;
			public Typeface LoadedTypeface;
		}
		private static object _lock = new Object();
		private static ConcurrentDictionary<string, TypeFaceData> _Cache;
		public const string DEFAULT_KEY = "DEFAULT";



		/// <summary>
		/// Returns the named typeface or, if that name is not cached, the DEFAULT one. When neither
		/// exists, a system default typeface is cached under DEFAULT and returned, but the code
		/// stays ErrorFontNotFound, so a non-null typeface can come back with an error code. TryGet
		/// runs first and creates the dictionary that the TryAdd below relies on.
		/// </summary>
		public static ErrorCodes Get(string fontName, out Typeface typeface)
		{
			typeface = null;
			ErrorCodes ec = ErrorCodes.Success;
			ec = TryGet(fontName, out typeface);
			if (typeface == null)
			{
				ec = TypeFaceFactory.TryGet(DEFAULT_KEY, out typeface);
				if (ec == ErrorCodes.ErrorFontNotFound)
				{
					lock (_lock)
					{
						try
						{
							TypeFaceData tfd = new TypeFaceData() { FontFileTicket = null, LastKnownFontFileName = null, LoadedTypeface = Typeface.Create(Typeface.Default, TypefaceStyle.Normal) };
							_Cache.TryAdd(DEFAULT_KEY, tfd);
							typeface = tfd.LoadedTypeface;
						}
						catch (Exception )
						{
							ec = ErrorCodes.ErrorUnknownError;
						}
					}
				}
			}
			return ec;
		}
		/// <summary>
		/// The name must not be null, because ToUpper runs outside any try. A cached entry always
		/// yields its typeface, even when the code reports a missing ticket or file.
		/// </summary>
		public static ErrorCodes TryGet(string name, out Typeface typeface)
		{
			typeface = null;
			ErrorCodes ec = ErrorCodes.Success;
			lock (_lock)
			{
				if (_Cache == null)
				{
					_Cache = new ConcurrentDictionary<string, TypeFaceData>();
				}
				name = name.ToUpper();
				TypeFaceData tfd;
				if (_Cache.TryGetValue(name, out tfd))
				{
					try
					{

						if (tfd.FontFileTicket != null)
						{
							if (tfd.FontFileTicket.Storage != null)
							{
								string fileName = tfd.FontFileTicket.Storage.Path;
								// The font is reloaded only when the ticket's storage path differs
								// from the last one seen; the same path returns Success without
								// touching the file.
								if (fileName != tfd.LastKnownFontFileName)
								{
									if (File.Exists(fileName))
									{
										try
										{
											tfd.LastKnownFontFileName = fileName;
											var tempface = Typeface.CreateFromFile(fileName);
											// If CreateFromFile returns null, the previous
											// typeface is kept but the code still reports
											// SuccessFontUpdated.
											if (tempface != null)
											{
												tfd.LoadedTypeface = tempface;
											}
											ec = ErrorCodes.SuccessFontUpdated;
										}
										catch (Exception )
										{
											ec = ErrorCodes.ErrorUnknownError;
										}
									}
									else
									{
										ec = ErrorCodes.ErrorFileNotFound;
									}
								}
								else
								{

									ec = ErrorCodes.Success;
								}
							}
							else
							{
								ec = ErrorCodes.ErrorTicketIsNull;
							}
						}
						else
						{
							ec = ErrorCodes.ErrorTicketIsNull;
						}
						typeface = tfd.LoadedTypeface;
					}
					catch (Exception ex)
					{
						ec = ErrorCodes.ErrorUnknownError;
					}
				}
				else
				{
					ec = ErrorCodes.ErrorFontNotFound;
				}
			}
			return ec;
		}
		/// <summary>
		/// Adds a font only if its name is not cached yet; a duplicate returns
		/// ErrorFileAlreadyExists with typeFace null and leaves the existing entry unchanged. Any
		/// exception, including one raised while loading the font, is reported as
		/// ErrorAddingToDictionary.
		/// </summary>
		public static ErrorCodes AddFontFile(string fontName, IAssetTicket fontTicket, out Typeface typeFace)
		{
			typeFace = null;
			ErrorCodes ec = ErrorCodes.Success;
			lock (_lock)
			{
				if (_Cache == null)
				{
					_Cache = new ConcurrentDictionary<string, TypeFaceData>();
				}
				fontName = fontName.ToUpper();
				TypeFaceData tfd;
				if (!_Cache.TryGetValue(fontName, out tfd))
				{
					try
					{
						// The ticket is stored with the entry, so TryGet can reload the font when
						// the ticket's storage path changes.
						if (fontTicket != null && fontTicket.Storage != null)
						{
							string fileName = fontTicket.Storage.Path;
							if (System.IO.File.Exists(fileName))
							{
								tfd.FontFileTicket = fontTicket;
								tfd.LastKnownFontFileName = fileName;
								tfd.LoadedTypeface = Android.Graphics.Typeface.CreateFromFile(fileName);
								if (tfd.LoadedTypeface != null)
								{
									if (!_Cache.TryAdd(fontName, tfd))
									{
										ec = ErrorCodes.ErrorAddingToDictionary;
									}
									else
									{
										typeFace = tfd.LoadedTypeface;
										ec = ErrorCodes.Success;
									}
								}
								else
								{
									ec = ErrorCodes.ErrorLoadingTypeface;
								}
							}
							else
							{
								ec = ErrorCodes.ErrorFileNotFound;
							}
						}
						else
						{
							ec = ErrorCodes.ErrorTicketIsNull;
						}
					}
					catch (Exception)
					{
						ec = ErrorCodes.ErrorAddingToDictionary;
					}
				}
				else
				{
					ec = ErrorCodes.ErrorFileAlreadyExists;
				}
			}
			return ec;
		}
		/// <summary>
		/// Works like the ticket overload but stores no ticket, so TryGet later answers
		/// ErrorTicketIsNull for this name while still returning its typeface.
		/// </summary>
		public static ErrorCodes AddFontFile(string fontName, string fileName, out Typeface typeFace)
		{
			typeFace = null;
			ErrorCodes ec = ErrorCodes.Success;
			lock (_lock)
			{
				if (_Cache == null)
				{
					_Cache = new ConcurrentDictionary<string, TypeFaceData>();
				}
				fontName = fontName.ToUpper();
				TypeFaceData tfd;
				if (!_Cache.TryGetValue(fontName, out tfd))
				{
					try
					{
						if (System.IO.File.Exists(fileName))
						{
							tfd.LastKnownFontFileName = fileName;
							tfd.LoadedTypeface = Android.Graphics.Typeface.CreateFromFile(fileName);
							if (tfd.LoadedTypeface != null)
							{
								if (!_Cache.TryAdd(fontName, tfd))
								{
									ec = ErrorCodes.ErrorAddingToDictionary;
								}
								else
								{
									typeFace = tfd.LoadedTypeface;
									ec = ErrorCodes.Success;
								}
							}
							else
							{
								ec = ErrorCodes.ErrorLoadingTypeface;
							}

						}
						else
						{
							ec = ErrorCodes.ErrorFileNotFound;
						}
					}
					catch (Exception)
					{
						ec = ErrorCodes.ErrorAddingToDictionary;
					}
				}
				else
				{
					ec = ErrorCodes.ErrorFileAlreadyExists;
				}

			}
			return ec;
		}
	}
}
