/*
 * Holds a DataFormat that is either parsed from XML on first use or passed in ready-made.
 * Initialization runs once; for an XML format with a stylesheet, it records the stylesheet URL
 * with its database fields zeroed. RegisterFiles asks DataHelper to expand that URL into an asset
 * ticket and gathers the wait handles a caller can block on. Once a ticket exists, Format points
 * the stylesheet at the ticket's storage path. Ready, HaveNewerFileHandles and GetStatusCode
 * report on the ticket, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ContentManager.DataModel;
using Common.Engine;
using CommonShared;
using log4net;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;

namespace AlvoNo
{
	public class DataFormatWrapper : IDisposable
	{
		#region Public Members
		public IPlayerContext Context { get; set; }
		public IExpandingDataHelper DataHelper { get; set; }
		#endregion

		#region Protected Members
		protected IAssetTicket _DataAssetTicket;
		protected DynamicUrl _OriginalUrl;
		#endregion

		#region Private Members
		private readonly string _XmlFormat;
		private bool _FormatSetFromXML;
		private WaitHandle[] _HandleList;
		private bool _Initialized;
		private DataFormat _DataFormat;
		private bool _RegisteredFile;
		private IMCPSystemEventCollection _VarEventCollection;

		#endregion

		#region Public Properties

		public WaitHandle[] HandleList
		{
			get
			{
				return _HandleList;
			}
		}

		#endregion

		#region Constructor

		public DataFormatWrapper(string xmlData)
		{
			_XmlFormat = xmlData;
			_FormatSetFromXML = true;
		}

		public DataFormatWrapper(DataFormat newFormat, string lastknownxmlData)
		{
			_DataFormat = newFormat;
			_XmlFormat = lastknownxmlData;
			_FormatSetFromXML = false;
		}

		#endregion

		#region Initialization/Cleanup

		/// <summary>
		/// The flag is set before parsing, so a parse that throws is not retried; any exception
		/// leaves _DataFormat null and Format then returns null.
		/// </summary>
		private void Initialize()
		{
			if (_Initialized)
			{
				return;
			}
			_Initialized = true;

			try
			{
				if (_FormatSetFromXML)
				{
					if (!string.IsNullOrEmpty(_XmlFormat))
					{
						_DataFormat = ZalvatroXmlAttributeParsingHelper<DataFormat>.DeserializeXmlToClass("DataFormat", _XmlFormat, Logging.Logger);
					}
					else
					{
						_DataFormat = null;
					}
				}

				if (_DataFormat != null)
				{
					FindOriginalUrls();
				}
			}
			catch (Exception)
			{
				_DataFormat = null;
			}
		}
		#endregion

		#region Data Access
		/// <summary>
		/// Each read calls Initialize and, while a ticket exists, overwrites the XML format's
		/// stylesheet with the ticket's storage path, so callers get the expanded file location
		/// rather than the URL captured by FindOriginalUrls.
		/// </summary>
		public DataFormat Format
		{
			get
			{
				Initialize();

				if (_DataAssetTicket != null)
				{
					var xmlFormat = _DataFormat as XmlDataFormat;
					if (xmlFormat != null)
					{
						xmlFormat.Stylesheet = new DynamicUrl(_DataAssetTicket.Storage.Path);
					}
				}

				return _DataFormat;
			}
		}

		/// <summary>
		/// Any previous ticket is disposed first, so each call starts a fresh expansion. The result
		/// is null rather than an empty array when there is nothing to wait on.
		/// </summary>
		public WaitHandle[] RegisterFiles()
		{
			Initialize();

			if (_DataAssetTicket != null)
			{
				_DataAssetTicket.Dispose();
				_DataAssetTicket = null;
			}

			if (_DataFormat is XmlDataFormat)
			{
				RegisterXmlFiles();
			}

			var waitHandles = new List<WaitHandle>();

			if (_DataAssetTicket != null)
			{
				waitHandles.Add(_DataAssetTicket.AssetUpdatEvent.Event);
			}

			if (_VarEventCollection?.Events != null && _VarEventCollection.Events.Any())
			{
				foreach (var ev in _VarEventCollection.Events)
				{
					waitHandles.Add(ev.Event);
				}
			}

			_HandleList = waitHandles.Any() ? waitHandles.ToArray() : null;

			return _HandleList;
		}

		public bool NeedFiles()
		{
			return _DataAssetTicket != null;
		}

		/// <summary>
		/// Polls the update event with a zero timeout and resets it when it is set, so each update
		/// is reported as true only once.
		/// </summary>
		public bool HaveNewerFileHandles()
		{
			Initialize();

			bool isUpdated = false;

			if (NeedFiles())
			{
				isUpdated = _DataAssetTicket.AssetUpdatEvent.Event.WaitOne(0);

				if (isUpdated)
				{
					_DataAssetTicket.AssetUpdatEvent.Event.Reset();
				}
			}

			return isUpdated;
		}

		/// <summary>
		/// True when no ticket is held, or when the ticket's storage already has a path.
		/// </summary>
		public bool Ready()
		{
			Initialize();
			return !NeedFiles() || (_DataAssetTicket != null && !string.IsNullOrEmpty(_DataAssetTicket.Storage.Path));
		}
		#endregion

		#region Utility Methods
		private void RegisterXmlFiles()
		{
			// A new event collection is created on every registration, replacing the one whose
			// handles RegisterFiles collected earlier.
			_VarEventCollection = new RENRORIXSystemEventCollection();
			if (DataHelper != null && _OriginalUrl != null)
			{
				_RegisteredFile = true;
				// 24 hours, passed to ExpandFile as 86,400,000 milliseconds.
				var expireDuration = new TimeSpan(24, 0, 0);
				// The ticket is passed by ref so the helper can assign it; RegisterFiles reads it
				// right afterwards to collect its update event.
				DataHelper.ExpandFile(_OriginalUrl, expireDuration.TotalMilliseconds, ref _DataAssetTicket, _VarEventCollection, false);
			}
		}

		/// <summary>
		/// Only an XML format with a non-empty stylesheet yields a URL; DatabaseId, RowVersion and
		/// RowToken are zeroed on the stored URL.
		/// </summary>
		private void FindOriginalUrls()
		{
			var xmlFormat = _DataFormat as XmlDataFormat;
			if (xmlFormat?.Stylesheet != null && !DynamicUrl.IsNullOrEmpty(xmlFormat.Stylesheet))
			{
				_OriginalUrl = xmlFormat.Stylesheet;
				_OriginalUrl.DatabaseId = 0;
				_OriginalUrl.RowVersion = 0;
				_OriginalUrl.RowToken = 0;
			}
		}

		#endregion

		#region Cleanup Methods
		public void Dispose()
		{
			DisposeTicket();
			_HandleList = null;
		}

		private void DisposeTicket()
		{
			if (_DataAssetTicket != null)
			{
				_DataAssetTicket.Dispose();
				_DataAssetTicket = null;
			}
		}
		#endregion

		#region Other Methods

		/// <summary>
		/// Returns 0 for no error. Returns 10 when registration ran but no ticket was produced.
		/// Otherwise returns the storage's own status code when the storage reports an error.
		/// </summary>
		public int GetStatusCode()
		{
			int ret = 0;
			if (_DataAssetTicket == null)
			{
				if (_RegisteredFile)
				{
					ret = 10;
				}
			}
			else
			{
				if (_DataAssetTicket.Storage.IsError())
				{
					ret = _DataAssetTicket.Storage.StatusCode;
				}
			}
			return ret;
		}

		public void SignalItemReset()
		{
			_DataAssetTicket?.ItemReset();
		}

		public bool IsAssetReleasedOnItemDestroy()
		{
			return _DataAssetTicket?.IsAssetReleasedOnItemDestroy() ?? false;
		}

		#endregion
	}
}
