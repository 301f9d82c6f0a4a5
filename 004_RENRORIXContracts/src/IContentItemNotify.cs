using System.Collections.Concurrent;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// What a content item reports back to the script region that created it.
    /// </summary>
    public interface IContentItemNotify
    {
        void NotifyCommand(IScriptEngineCommand cmd);
        void ContentItemNameAdded(IContentItem obj);
        void ContentItemNameRemoved(IContentItem obj);
        void DestroyContentItem(string name);
        void TriggerEvents(ConcurrentBag<IScriptEventData> eventCollection);
        /// <summary>
        /// Null when no major error has been reported.
        /// </summary>
        string[] GetMajorErrors();
        bool HasActiveContentItem();
    }
}
