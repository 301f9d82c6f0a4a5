using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using ContentManager.DataModel;
using ContentManager.Util;
using RENRORIX.RENRORIXDownload;

namespace AlvoNo.Channels
{
    /// <summary>
    /// This class is responsible to read an activation file and determine,
    /// if a channel is activate or not.
    /// </summary>
    public class ChannelActivation : IDisposable
    {
        /// <summary>
        /// Initializes this ChannelActivation.
        /// </summary>
        /// <param name="channel">The channel to build this ChannelActivation for.</param>
        /// <param name="time">An object that provides access to the device's current time.</param>
        public void Initialize(Channel channel, TimeSource time)
        {
            // Initialize must run before Update; CreateAssetUrl needs ActivationData and
            // DataHelper set, and the ticket it fills is dereferenced unchecked in
            // ReadTicketAsync.
            _Channel = channel;

            ActivationData = new DynamicActivationData(channel, ContentManager.Util.TimeSource.Time);

            CreateAssetUrl();

            Initialized = true;
        }

        private bool CreateAssetUrl()
        {
            RENRORIX.Contracts.IMCPSystemEventCollection eventWaitHandles = new Common.Engine.RENRORIXSystemEventCollection();

            return DataHelper.ExpandFile(ActivationData.Url, ActivationUrlUpdateInterval, ref _ActivationAsetTicket, eventWaitHandles, false);
        }

        public delegate void ChannelActivatedDelegate();

        public delegate void ChannelDeactivatedDelegate();

        /// <summary>Is called after this ChannelActivation has checked, if the channel is activated.</summary>
        public ChannelActivatedDelegate OnChannelActivated = null;
        /// <summary>Is called after this ChannelActivation has checked, if the channel is deactivated.</summary>
        public ChannelDeactivatedDelegate OnChannelDeactivated = null;

        private Channel _Channel;
        protected RENRORIX.Contracts.IAssetTicket _ActivationAsetTicket;
        public RENRORIX.RENRORIXDownload.IExpandingDataHelper DataHelper { get; set; }

        /// <summary>
        /// The dynamic activation, that determines, if this channel should be activated or still deactivated.
        /// </summary>
        private DynamicActivationData _ActivationData;

        /// <summary>Gets or sets the interval to check for updates of dynamic activation url.</summary>
        public int ActivationUrlUpdateInterval { get; set; } = 60000; // 1 min.

        private readonly object _SyncRoot = new object();
        private ManualResetEvent _ReadFileBusyEvent = new ManualResetEvent(true);
        private bool _Disposed = false;
        private bool Disposed
        {
            get
            {
                lock (_SyncRoot)
                    return _Disposed;
            }
            set
            {
                lock (_SyncRoot)
                    _Disposed = value;
            }
        }

        private bool _ForceReadTicket = true;
        private bool ForceReadTicket
        {
            get
            {
                lock (_SyncRoot)
                    return _ForceReadTicket;
            }
            set
            {
                lock (_SyncRoot)
                    _ForceReadTicket = value;
            }
        }

        /// <summary>Gets the dynamic activation data, that determines, if this channel should be activated or still deactivated.</summary>
        public DynamicActivationData ActivationData
        {
            get => _ActivationData;
            set { _ActivationData = value;}
        }

        #region Update

        /// <summary>
        /// Gets a value that indicates, if this ChannelActivation is initialized.
        /// When it is not initialized, this Update method will return immediately.
        /// </summary>
        public bool Initialized { get; set; }

        /// <summary>
        /// Over time, downloads the file, and evaluates it and determines,
        /// if the channel is active or inactive.
        /// </summary>
        public void Update()
        {
            if (Disposed)
                return;

            // WaitOne(0) only polls the update event, so Update never blocks the caller; the first
            // call reads the file regardless because ForceReadTicket starts true.
            if (ForceReadTicket || _ActivationAsetTicket?.AssetUpdatEvent?.Event.WaitOne(0) == true)
                ReadTicketAsync();
        }

        /// <summary>Forces to reload the activation file, even if it wasn't updated since the last time.</summary>
        public virtual void SignalTicketOfItemReset()
        {
            _ActivationAsetTicket?.ItemReset();
        }

        protected void ReadTicketAsync()
        {
            // A reset busy event means a read task is still running; returning here keeps at most
            // one ReadFile in flight per instance.
            if (Disposed || !_ReadFileBusyEvent.WaitOne(0))
                return;

            // Clearing the flag and resetting the update event before starting the read means an
            // update signalled during the read is seen by a later Update call.
            ForceReadTicket = false;

            _ActivationAsetTicket.AssetUpdatEvent?.Event.Reset();

            // Only a file already held in local storage is read; otherwise the busy event stays
            // set and the next signalled update tries again.
            if (!string.IsNullOrEmpty(_ActivationAsetTicket.Storage.Path)
                && _ActivationAsetTicket.Storage.Medium == RENRORIX.Contracts.AssetStorageMedium.LocalStorage)
            {
                // Reset before Task.Run so a concurrent ReadTicketAsync sees the busy state before
                // the task starts.
                _ReadFileBusyEvent.Reset();

                Task.Run(new Action(() => { ReadFile(_ActivationAsetTicket.Storage.Path); }));
            }
        }

        private void ReadFile(string filename)
        {
            if (Disposed)
                return;

            try
            {
                if (string.IsNullOrEmpty(filename)
                    || !File.Exists(filename))
                    return;

                // The file is copied into memory so the file handle is released before parsing,
                // which can take longer or throw.
                using (MemoryStream file = new MemoryStream())
                {
                    using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        fs.CopyTo(file);

                        fs.Flush(true);
                        fs.Close();
                    }

                    // CopyTo leaves the memory stream at its end; rewinding lets the reader or
                    // XmlDocument start at the first byte.
                    file.Position = 0;

                    EvaluateActivationFile(file);
                }
            }
            finally
            {
                // Runs on every path, including early returns and exceptions, so a failed read
                // never blocks all later reads; null-conditional because Dispose may have nulled
                // the event.
                _ReadFileBusyEvent?.Set();
            }
        }

        /// <summary>Reads the actication file and determines, whether the channel is activated or deactivated.</summary>
        /// <param name="file">The downloaded activation file.</param>
        private void EvaluateActivationFile(Stream file)
        {
            if (Disposed)
                return;

            string val;

            try
            {
                // Without an XPath the whole file text is the value; with one, only the InnerText
                // of the first matching node is used.
                if (string.IsNullOrEmpty(_ActivationData.XPath))
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        val = sr.ReadToEnd();
                    }
                }
                else
                {
                    XmlDocument actFile = new XmlDocument();
                    actFile.Load(file);

                    XmlNamespaceManager namespaceManager = new XmlNamespaceManager(actFile.NameTable);
                    try
                    {
                        // No prefixes are added to the namespace manager, so an XPath using a
                        // prefix fails and lands in the catch below.
                        val = actFile.SelectSingleNode(_ActivationData.XPath, namespaceManager)?.InnerText;
                    }
                    catch (Exception e)
                    {
                        Logging.Logger?.Warn("Dynamic activation processing for channel failed. Check your XPath syntax.", e);
                        val = null;
                    }
                }

                // A missing node, a failed XPath or whitespace-only text all become an empty
                // string, so comparison never sees null.
                val = val?.Trim() ?? string.Empty;

                DynamicActivationData newData = new DynamicActivationData(_Channel, ContentManager.Util.TimeSource.Time);
                newData.ReturnedValue = val;

                // Listeners fire only when the evaluated data differs from the current data, not
                // on every read of an unchanged file.
                if (!ActivationData.Equals(newData))
                {
                    ActivationData.ReturnedValue = val;

                    if (ActivationData.IsActive())
                        OnChannelActivated?.Invoke();
                    else
                        OnChannelDeactivated?.Invoke();
                }
            }
            catch (Exception e)
            {
                // Any parse or evaluation error is logged and leaves ActivationData and the
                // activation state unchanged.
                Logging.Logger?.Error(e);
            }
        }

        #endregion

        #region IDisposable Member

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                // Set first so running or queued reads return early at their Disposed checks.
                Disposed = true;

                if (disposing)
                {
                    OnChannelActivated = null;
                    OnChannelDeactivated = null;

                    this._ActivationAsetTicket?.Dispose();
                    this._ActivationAsetTicket = null;

                    _ReadFileBusyEvent?.Dispose();
                    _ReadFileBusyEvent = null;
                }
            }
        }

        #endregion
    }
}
