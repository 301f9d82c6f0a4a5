/*
 * Keeps two tables that map upper-cased script tags to content item types, one for graphical items
 * and one for the rest, and builds instances of those types by reflection. GetInstance creates the
 * shared depot on first use and fills it with the default tags before returning it.
 * RegisterContentItem and UnregisterContentItem edit the tables. CreateContentItem looks a tag up
 * in the graphical table first, then in the other one, and passes the same four constructor
 * arguments either way. CreateContentItem also takes its logger from the game screen's engine, so
 * duplicate registrations are logged only after that call or after SetLogger.
 */
using System;
using System.Collections.Generic;
using RENRORIX.Contracts;

namespace RENRORIX.ContentItem
{
    internal class ContentItemDepot : IContentItemDepot
    {

        /// <summary>
        /// Shared depot; null until the first GetInstance call creates and fills it.
        /// </summary>
        protected static ContentItemDepot DepotInstance;
        /// <summary>
        /// Keys are tags upper-cased on both registration and lookup, so "Ticker" and "TICKER"
        /// reach the same entry. The two tables are checked separately, so one tag can sit in both,
        /// and then CreateContentItem uses the graphical one.
        /// </summary>
        protected Dictionary<string, Type> _GraphicalContentItemList;
        protected Dictionary<string, Type> _OtherContentItemList;
        /// <summary>
        /// Null until SetLogger or CreateContentItem sets it; while null, duplicate registrations
        /// are dropped without a message.
        /// </summary>
        private log4net.ILog _Log;

        private ContentItemDepot() 
        {
            _GraphicalContentItemList = new Dictionary<string, Type>();
            _OtherContentItemList = new Dictionary<string, Type>();
        }

        /// <summary>
        /// Gets singleton instance
        /// </summary>
        /// <returns></returns>
        public static ContentItemDepot GetInstance()
        {
            // The first call builds the depot and registers the defaults; later calls return that
            // same object.
            if (DepotInstance == null)
            {
                DepotInstance = new ContentItemDepot();
                DepotInstance.RegisterDefaultContentItems();
            }
            return DepotInstance;
        }

        /// <summary>
        /// Registers a content item along with its script tag
        /// </summary>
        /// <param name="scriptTag"></param>
        /// <param name="contentItemType"></param>
        /// <param name="constructor"></param>
        public void RegisterContentItem(string scriptTag, Type contentItemType, ContentItemConstructorType constructor)
        {
            // A null or empty tag, or a null type, is ignored without logging.
            if (string.IsNullOrEmpty(scriptTag) || contentItemType == null)
            {
                return;
            }
            try
            {
                if (constructor == ContentItemConstructorType.GRAPHICAL)
                {
                    // Dictionary.Add throws ArgumentException when the upper-cased tag is already
                    // present; the type registered first stays in place.
                    _GraphicalContentItemList.Add(scriptTag.ToUpper(), contentItemType);
                }
                else
                {
                    _OtherContentItemList.Add(scriptTag.ToUpper(), contentItemType);
                }
            }
            catch (ArgumentException exception)
            {
                // Duplicates are reported only when a logger has been set.
                if (_Log != null)
                {
                    string errorString = string.Format("ContentItem name:, {0} is already registered.\n", scriptTag);
                    _Log.Error(errorString, exception);
                }
            }
        }

        /// <summary>
        /// Removes a registered content item
        /// </summary>
        /// <param name="scriptTag"></param>
        public void UnregisterContentItem(string scriptTag)
        {
            // Removes the tag from both tables; a tag that is absent is skipped without error.
            _GraphicalContentItemList.Remove(scriptTag.ToUpper());
            _OtherContentItemList.Remove(scriptTag.ToUpper());
        }

        /// <summary>
        /// create and return a content item with the associated script tag
        /// </summary>
        /// <param name="scriptTag"></param>
        /// <param name="gameScreen"></param>
        /// <param name="notify"></param>
        /// <returns></returns>
        public IContentItem CreateContentItem(string scriptTag, IGameScreen gameScreen, IContentItemNotify notify, IContentItem parentPanel, IMCPContentMgr contentMgr)
        {
            // Replaces the logger on every call, so gameScreen and its Engine must not be null.
            _Log = gameScreen.Engine.DebugLogger;
            Type contentItemType;
            IContentItem contentItem = null;
            // The graphical table wins when a tag is in both; the method returns null when neither
            // table has the tag.
            if (_GraphicalContentItemList.TryGetValue(scriptTag.ToUpper(), out contentItemType))
            {
                // The registered type needs a public constructor that accepts these four arguments
                // in this order, or Activator.CreateInstance throws.
                object[] parms = new object[] { gameScreen, parentPanel, notify, contentMgr };
                contentItem = (IContentItem)Activator.CreateInstance(contentItemType, parms);
            }
            else if (_OtherContentItemList.TryGetValue(scriptTag.ToUpper(), out contentItemType))
            {
                object[] parms = new object[] { gameScreen, parentPanel, notify, contentMgr };
                contentItem = (IContentItem)Activator.CreateInstance(contentItemType, parms);
            }
            return contentItem;
        }


        //register default content items
        protected void RegisterDefaultContentItems()
        {
            RegisterContentItem("TICKER", typeof(TickerContentItem), ContentItemConstructorType.GRAPHICAL);
            RegisterContentItem("IMAGE", typeof(ImageContentItem), ContentItemConstructorType.GRAPHICAL);
            RegisterContentItem("MOVIE", typeof(MovieContentItem), ContentItemConstructorType.GRAPHICAL);
            // "STREAMINGVIDEO" is a second tag for MovieContentItem, so both tags build the same
            // type.
            RegisterContentItem("STREAMINGVIDEO", typeof(MovieContentItem), ContentItemConstructorType.GRAPHICAL);
            RegisterContentItem("LIVEVIDEO", typeof(LiveVideoContentItem), ContentItemConstructorType.GRAPHICAL);
            RegisterContentItem("PANEL", typeof(PanelContentItem), ContentItemConstructorType.GRAPHICAL);
            RegisterContentItem("PLAYLISTITEM", typeof(PlaylistItem), ContentItemConstructorType.GRAPHICAL);
            RegisterContentItem("TEMPLATEITEM", typeof(TemplateItem), ContentItemConstructorType.GRAPHICAL);
            RegisterContentItem("REGIONITEM", typeof(RegionItem), ContentItemConstructorType.GRAPHICAL);
            RegisterContentItem("ODOMETER", typeof(OdometerContentItem), ContentItemConstructorType.GRAPHICAL);
            RegisterContentItem("TEXT", typeof(TextContentItem), ContentItemConstructorType.GRAPHICAL);
            // The three event and data receiver items go into the non-graphical table; creating
            // them still uses the same four arguments.
            RegisterContentItem("EVENTSENDER", typeof(EventSenderContentItem), ContentItemConstructorType.OTHER);
            RegisterContentItem("EVENTRECEIVER", typeof(EventReceiverItem), ContentItemConstructorType.OTHER);
            RegisterContentItem("MULTICASTDATARECEIVER", typeof(MulticastDataReceiverItem), ContentItemConstructorType.OTHER);
            RegisterContentItem("SCREENSHOT", typeof(ScreenShotItem), ContentItemConstructorType.GRAPHICAL);
            // "TEXTWINDOW" and "TEXT" both build TextContentItem.
            RegisterContentItem("TEXTWINDOW", typeof(TextContentItem), ContentItemConstructorType.GRAPHICAL);
        }

        /// <summary>
        /// Setting the log object for messages
        /// </summary>
        /// <param name="log"></param>
        public void SetLogger(log4net.ILog log)
        {
            // The next CreateContentItem call replaces this logger with the engine's debug logger.
            _Log = log;

        }
    }
}
