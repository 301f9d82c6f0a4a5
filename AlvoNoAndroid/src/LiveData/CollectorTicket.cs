using System;
using System.IO;
using System.Xml;

namespace AlvoNo.LiveData
{
    using ContentManager.DataModel;
    using RENRORIX.Contracts;
    using RENRORIX.RENRORIXDownload;
    using static Logging;

    /// <summary>
    /// Wraps an asset ticket whose storage holds event list content. Storage and update events are
    /// redirected to a shared data collector.
    /// </summary>
    public class CollectorTicket : IAssetTicket, IDisposable
    {
        /// <summary>
        /// Kept so reset, release and dispose calls still reach the wrapped ticket.
        /// </summary>
        protected IAssetTicket OriginalTicket = null;
        protected IServiceProvider LocalServiceProvider = null;
        protected IExpandingDataHelper DataHelper = null;

        protected LiveDataCollector _Collector = null;
        protected CollectorTicketEvent TicketEvent;
        protected CollectorStorage InternalStorage;

        public CollectorTicket(IExpandingDataHelper dataHelper, IServiceProvider localProvider)
        {
            DataHelper = dataHelper;
            LocalServiceProvider = localProvider;
        }

        public void SetupTicket(IAssetTicket ticket, string parentName)
        {
            // set up original ticket
            OriginalTicket = ticket;

            // set up the collector if there is a ticket storage.
            SetUpRedirectingContentTicket(OriginalTicket, parentName);
        }

        /// <summary>
        /// Set up the ticket storage if of a kind that uses a collector.
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="parentName"></param>
        private void SetUpRedirectingContentTicket(IAssetTicket ticket, string parentName)
        {
            // test if it is a ticket for a redirector
            if (IsCollectorRedirectTicket(ticket))
            {
                try
                {
                    // retrieve the event list upd content
                    EventListContent content = null;
                    // EventListContent storage carries XML text that is deserialized here.
                    // LayoutContent storage carries the object itself.
                    if ( ticket.Storage.Medium == AssetStorageMedium.EventListContent )
                    {
                        // Is a serialized version artificially send for teaser support.
                        content = GetEventListContent( ticket.Storage.Data );
                    }
                    else
                    {
                        // Is the object itself
                        content = ticket.Storage.ObjectData as EventListContent;
                    }

                    if (content != null)
                    {
                        // Must Make sure we aren't using the same name as the that of another instance being used, by mixing names.
                        ReleaseCollector();
                        // The parent name is appended, so two parents showing the same content get
                        // different collectors.
                        _Collector = CollectorFactory.CaptureDataCollector(String.Format("{0}_{1}", content.Name, parentName), LocalServiceProvider, DataHelper);
                        if (_Collector == null)
                        {
                            // Without a collector, TicketEvent and Storage stay null.
                            return;
                        }
                        TicketEvent = new CollectorTicketEvent(_Collector);
                        InternalStorage = new CollectorStorage(_Collector);

                        // setup the collector
                        if (content.Layout != null)
                        {
                            _Collector.SetVisualLayout<EventListLayout>(content.Layout.InnerContent);
                        }
                        if (content.DataFormat != null)
                        {
                            _Collector.SetDataFormat(content.DataFormat.InnerContent);
                        }
                        if (content.JoinText != null)
                        {
                            _Collector.SetJoins(content.JoinText.InnerContent);
                        }

                        // Parameters are reset before the data file is set, so the parsing thread
                        // starts with a clean configuration.
                        _Collector.ResetExternalParameters();
                        _Collector.SetDataFile(content.DynamicUrl, content.UpdateInterval.TotalMilliseconds);
                        _Collector.StartParsingThread();
                        _Collector.ComponentUpdate();
                    }
                }
                catch ( Exception ex)
                {
                    // Failures are only logged; the ticket then has no redirected storage.
                    Logger.Debug("Excption redirecting EventListContent",ex);
                }
            }
        }

        /// <summary>
        /// Makes certain assumptions about a ticket.
        /// 
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        public static bool IsCollectorRedirectTicket(IAssetTicket ticket)
        {
            // Null-safe: a null ticket or null storage is not a redirect ticket.
            return ticket?.Storage != null && (ticket.Storage.Medium == AssetStorageMedium.EventListContent || ticket.Storage.Medium == AssetStorageMedium.LayoutContent) ;
        }

        /// <summary>
        /// Deserialize the actual EventListContent stored in Data.
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        EventListContent GetEventListContent(string xmlData)
        {
            EventListContent evt = null;
            try
            {
                using (XmlTextReader reader = new XmlTextReader(new StringReader(xmlData)))
                {
                    // The serializer is built for the Content base type, so XML for any other
                    // content type yields null.
                    evt = CommonShared.SerializerBuilder.GetSerializer(typeof(Content), "Content").Deserialize(reader) as EventListContent;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Excption deserializing EventListContent", ex);
            }
            return evt;
        }

        #region IAssetTicket Members

        /// <summary>
        /// This will be the upd reporter for the collecting mechanism.
        /// </summary>
        public IMCPSystemEvent AssetUpdatEvent
        {
            get
            {
                // Null until a collector has been captured.
                return TicketEvent;
            }
        }

        public IAssetStorage Storage
        {
            get
            {
                return InternalStorage;
            }
        }

        public bool IsObserverOnly { get; set; }

        /// <summary>
        /// Has no setter, so this is always null.
        /// </summary>
        public string OriginalUrl { get; }

        public bool IsAssetReleasedOnItemDestroy()
        {
            return OriginalTicket?.IsAssetReleasedOnItemDestroy() ?? false;
        }

        public void ItemReset()
        {
            OriginalTicket?.ItemReset();
        }

        #endregion
        #region IDisposable

        public void Dispose()
        {
            ((IDisposable)OriginalTicket)?.Dispose();
            OriginalTicket = null;
            ReleaseCollector();
        }

        /// <summary>
        /// Release all references to a collector.
        /// </summary>
        private void ReleaseCollector()
        {
            if (_Collector != null)
            {
                CollectorFactory.ReleaseDataCollector(_Collector, null);
                _Collector = null;
            }
        }

        #endregion
    }
}
