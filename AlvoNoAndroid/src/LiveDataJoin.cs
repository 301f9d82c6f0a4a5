using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using RENRORIX;
using RENRORIX.Contracts;
using ContentManager.DataModel;
using RENRORIX.RENRORIXDownload;
using ZalvaTro.Download;
using Common.Engine;
using CommonShared;


namespace AlvoNo
{
    /// <summary>
    /// Wraps one joined data set: registers its feed download and its format files, builds a parser
    /// once everything is present, and reports readiness and status codes to the owner.
    /// </summary>
    public class LiveDataJoin : IDisposable
    {
        #region constructor, composition, methods
        private IMCPSystemEventCollection _VarEventCollection = null;

        private JoinedDataSet _JoinedDataSet = null;
        protected bool _NewFormat = false;
        protected DataFormatWrapper _Format = null;
        
        // |DataDirectory|\ldjoindata\metadata\ldjoin\08849042-7700-4ff9-95ea-2a928bceccf2\ldjoin.zip
        // |DataDirectory|\ldjoindata\metadata\ldjoin\08849042-7700-4ff9-95ea-2a928bceccf2\ldjoin.xml
        protected IAssetTicket _DataAssetTicket = null;

        protected List<WaitHandle> _HandleList = new List<WaitHandle>();

        private bool _RegisteredFile = false;

		/// <summary>
		/// Setting a new data set marks the cached format as stale, so the next read of Format
		/// rebuilds it from the new set's format content.
		/// </summary>
		public JoinedDataSet JoinDataSet
		{
			set
			{
                _JoinedDataSet = value;
                _NewFormat = true;
			}
		}

        public Join JoinData
        {
            get
            {
                return _JoinedDataSet?.Join;
            }
        }

        /// <summary>
        /// Rebuilt lazily only after JoinDataSet was set; a format whose content fails to load is
        /// cached as null until the next data set arrives.
        /// </summary>
        public DataFormatWrapper Format
        {
            get
            {
                if (_NewFormat)
                {
                    try
                    {
                        _Format = new DataFormatWrapper(_JoinedDataSet.DataFormat.InnerContent)
                        {
                            DataHelper = DataHelper
                        };
                    }
                    catch (Exception)
                    {
                        _Format = null;
                    }
                    _NewFormat = false;
                }

                // Assume valid until proven otherwise.
                return _Format;
            }
        }

        public IExpandingDataHelper DataHelper { get; set; }

        protected LiveDataParser _DataParser = null;
        #endregion // constructor, composition, methods

        #region properties, enums, indexers, delegates, events and constants

        /// <summary>
        /// Join data is always pulled from a Web Site, so the assembly must return an instance of the ILiveDataReader interface
        /// that knows how to process a Stream generated from downloading a web page.
        /// Any parsing of well defined data formats (CSV, JSON, XML) must be handled inside the ILiveDataReader instance by
        /// using an ILiveDataParser instance.
        /// </summary>
        /// <param name="iresolver"></param>
        public ILiveDataReader GetNewDataReader(ITextResolver iresolver)
        {
            // The parser is created once and kept; it is only rebuilt after ResetEvents, Dispose or
            // RegisterJoinFile clears it. It needs a format, and also a download ticket unless the format does not
            // need a URL.
            if (_DataParser == null)
            {
                if (Format != null)
                {
                    if (_DataAssetTicket != null || !Format.Format.RequiresUrl)
                    {
                        try
                        {
                            _DataParser = new LiveDataParser(iresolver, _DataAssetTicket, Format.Format);
                        }
                        catch (Exception)
                        {
                            // A parser that fails to construct leaves null, so callers must expect
                            // a null reader and may ask again on a later pass.
                            _DataParser = null;
                        }
                    }
                }
            }
            return _DataParser;
        }

        /// <summary>
        /// If DynamicUrl or the DataAsset Url specify a zip file, text file, or an xml file, there needs to be provisions to
        /// parse through that data and provide the means needed to update that data if need be (ie. downloading a new zip file) and then
        /// re-expanding the data.
        /// That said, I really have no idea how that will work, so for this, it will have to suffice to just try to download it (immediately).
        /// </summary>
        public void SetUpdateInterval(int ms)
        {
            // Negative values leave the interval alone. Values under 5000 are raised to 5000, and
            // the interval is only ever shortened: a 60000 ms interval given 2000 becomes 5000,
            // while a 3000 ms interval given 8000 stays 3000.
            if (_JoinedDataSet != null)
            {
                if (ms > -1)
                {
                    if (ms < 5000)
                    {
                        ms = 5000;
                    }

                    if (_JoinedDataSet.UpdateInterval.TotalMilliseconds > ms)
                    {
                        _JoinedDataSet.UpdateInterval = new TimeSpan(0, 0, 0, 0, ms);
                    }
                }
            }
        }

        /// <summary>
        /// Because registering this with the content mgr could potentially wind upwith delayed results, a user of this class needs to check
        /// that an instance has returned something back (even a null) and then needs to call Ready to determine if everything is
        /// downloaded and ready for use.
        /// </summary>
        /// <returns>Zero or more WaitHandles that will need to be checked as to whether or not everything is downloaded.</returns>
        public WaitHandle[] RegisterJoinFile()
        {
            // Any earlier ticket and handle list are dropped first, so calling this again replaces
            // the registration rather than adding to it.
            _HandleList = new List<WaitHandle>();

            DisposeTicket();
            if (_DataParser != null)
            {
                _DataParser.Dispose();
                _DataParser = null;
            }
            _VarEventCollection = new RENRORIXSystemEventCollection();

            // Registering this file with the Content Mgr indicates that after download, the system will unzip the data if it is a zip file.
            // Even if it is not, a downloadfileinfo instance will be used to indicate a potential for error. The client will not be able
            // to use this instance if there was a problem.
            if (DataHelper != null && !DynamicUrl.IsNullOrEmpty(_JoinedDataSet.DynamicUrl))
            {
                _RegisteredFile = true;
                // An interval of zero or less means 60000 ms, and anything under 5000 ms, zero
                // included, is then raised to 5000. A zero interval therefore ends up at 5000, not
                // 60000.
                double upinterval = _JoinedDataSet.UpdateInterval.TotalMilliseconds > 0d ? _JoinedDataSet.UpdateInterval.TotalMilliseconds : 60000d;
                if (_JoinedDataSet.UpdateInterval.TotalMilliseconds < 5000d)
                {
                    upinterval = new TimeSpan(0, 0, 5).TotalMilliseconds;
                }
                // The ticket is filled in by reference. If there is no data helper or no dynamic
                // URL, the ticket stays null and the format handles are the only ones returned.
                DataHelper.ExpandFile(_JoinedDataSet.DynamicUrl, upinterval, ref _DataAssetTicket, _VarEventCollection, false);
            }

            if (_DataAssetTicket != null)
            {
                if (_DataAssetTicket.AssetUpdatEvent.Event != null)
                {
                    _HandleList.Add(_DataAssetTicket.AssetUpdatEvent.Event);
                }
            }

            if (_VarEventCollection.Events.Any())
            {
                foreach (var iev in _VarEventCollection.Events)
                {
                    _HandleList.Add(iev.Event);
                }
            }

            if (Format != null)
            {
                WaitHandle[] testwh = Format.RegisterFiles();
                if (testwh != null && testwh.Any())
                {
                    _HandleList.AddRange(testwh);
                }
            }

            return _HandleList.ToArray();
        }

        /// <summary>
        /// True only when the download ticket holds a non-empty file path or non-empty in-memory
        /// data and any format is ready. Without a ticket, a ready format alone is enough.
        /// </summary>
        public bool ReadyForJoin()
        {
            bool retval = false;
            if (_DataAssetTicket != null)
            {
                // If there is a format we will need to know that it is also ready for parsing. The format instance will use the
                // DataAssetTicket instance to determine whether the file is on disk or in memory.
                if (Format == null || Format.Ready())
                {
                    if (_DataAssetTicket.Storage.Medium == AssetStorageMedium.File)
                    {
                        retval = !String.IsNullOrEmpty(_DataAssetTicket.Storage.Path);
                    }
                    else 
                    {
                        if (_DataAssetTicket.Storage.Medium == AssetStorageMedium.Memory)
                        {
                            retval = !String.IsNullOrEmpty(_DataAssetTicket.Storage.Data);
                        }
                    }
                }
            }
            else
            {
                // If there is a format that doesn't rely on a web url for data, then its ready.
                if (_DataAssetTicket == null && Format != null && Format.Ready())
                {
                    retval = true;
                }
            }

            return retval;
        }

        public void Dispose()
        {
            DisposeTicket();

            if (_DataParser != null)
            {
                _DataParser.Dispose();
                _DataParser = null;
            }
        }

        private void DisposeTicket()
        {
            if (_DataAssetTicket != null)
            {
                _DataAssetTicket.Dispose();
                _DataAssetTicket = null;
            }
        }

        public void ResetEvents()
        {
            // A zero-timeout check: if any handle has signalled, the cached parser is dropped so
            // the next GetNewDataReader parses fresh data. Only manual reset events are reset;
            // other handle types stay as they are.
            if (_HandleList?.Any() == true)
            {
                // If all the handles are signalled, this means is that we are expecting everything to update and for the wait handles to be reset.
                // If it is unsignalled, then we must reset it.
                int tstwait = MiscUtilityFunctions.WaitHandle_WaitAny(_HandleList.ToArray(), 0);
                if (tstwait != WaitHandle.WaitTimeout)
                {
                    if (_DataParser != null)
                    {
                        _DataParser.Dispose();
                        _DataParser = null;
                    }

                    foreach (var ihandle in _HandleList)
                    {
                        ManualResetEvent iresetev = ihandle as ManualResetEvent;
                        if (iresetev != null)
                        {
                            iresetev.Reset();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Status codes are taken in priority order: parser, then a failed download ticket, then
        /// the format. The first non-zero code wins, and 0 means no error.
        /// </summary>
        public int GetStatusCode()
        {
            int retval = 0;
            if (_DataParser != null)
            {
                retval = _DataParser.StatusCode;
            }

            if (retval == 0)
            {
                if (_DataAssetTicket != null)
                {
                    // If we have a failed asset, then that is the hsiorty of this error.
                    if (_DataAssetTicket.Storage.IsError())
                    {
                        retval = _DataAssetTicket.Storage.StatusCode;
                    }
                }
                else
                {
                    // Registered without getting a ticket back reports 10, so a download that
                    // never started is not reported as success.
                    if (_RegisteredFile)
                    {
                        retval = 10;
                    }
                }
            }
            
            if (retval == 0)
            {
                if (Format != null)
                {
                    retval = Format.GetStatusCode();
                }
            }
            return retval;
        }
        #endregion // properties, enums, indexers, delegates, events and constants

        /// <summary>
        /// This is a method that we need to notify all active assets that the items are no longer needed, but the content manager should
        /// not delete these assets once the content panel is destroyed.
        /// </summary>
        public void SignalItemReset()
        {
            _Format?.SignalItemReset();
            _DataAssetTicket?.ItemReset();
        }

        /// <summary>
        /// True if either the download ticket or the format releases its asset when the item is
        /// destroyed.
        /// </summary>
        public bool IsAssetReleasedOnItemDestroy()
        {
            bool retval = false;
            if (_DataAssetTicket != null)
            {
                retval = _DataAssetTicket.IsAssetReleasedOnItemDestroy();
            }
            if (!retval && _Format != null)
            {
                retval = _Format.IsAssetReleasedOnItemDestroy();
            }
            return retval;
        }

    }
}
