using System.Collections.Concurrent;
using RENRORIX.Contracts;

namespace RENRORIX.ContentItem
{
    /// <summary>
    /// Base for interactive items; marks them as UI items and keeps the event name they raise.
    /// </summary>
    public abstract class UIContentItem : ScreenContentItem
    {
        /// <summary>
        /// Value for event
        /// </summary>
        public string EventName;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="gameScreen"></param>
        /// <param name="parent"></param>
        /// <param name="notify"></param>
        /// <param name="mgr"></param>
        protected UIContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            ContentItemCategory = ContentItemCategories.UI_ContentItem;
        }

        /// <summary>
        /// pulls data from attributelist
        /// </summary>
        /// <param name="attributelist"></param>
        /// <returns></returns>
        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            IScriptAttribute item;

            // EVENTNAME is optional; when absent, EventName keeps its previous value, and base
            // parsing runs either way.
            if (attributelist.TryGetValue("EVENTNAME", out item))
            {
                this.EventName = item.Value;
            }

            return base.Initialize(attributelist);
        }
    }
}
